// Stand-in for the Chilkat .NET library's Crypt2 class (commercial, not served by any registry):
// only the incremental hashing that MD5FileValidation calls, done with System.Security.Cryptography.
// UnlockComponent always refuses (there is no key); hashing works without it.
using System;
using System.Security.Cryptography;

namespace Chilkat
{
    public class Crypt2 : IDisposable
    {
        private HashAlgorithm hash;

        public string HashAlgorithm { get; set; } = "sha1";

        /// <summary>"Hex" (upper case) or "Base64".</summary>
        public string EncodingMode { get; set; } = "base64";

        public bool UnlockComponent(string unlockCode)
        {
            return false;
        }

        public void HashBeginBytes(byte[] data)
        {
            hash?.Dispose();
            hash = System.Security.Cryptography.HashAlgorithm.Create(HashAlgorithm.ToUpperInvariant());
            HashMoreBytes(data);
        }

        public void HashMoreBytes(byte[] data)
        {
            hash.TransformBlock(data, 0, data.Length, null, 0);
        }

        public string HashFinalENC()
        {
            hash.TransformFinalBlock(new byte[0], 0, 0);
            byte[] digest = hash.Hash;
            return EncodingMode.Equals("Hex", StringComparison.OrdinalIgnoreCase)
                ? BitConverter.ToString(digest).Replace("-", string.Empty)
                : Convert.ToBase64String(digest);
        }

        public void Dispose()
        {
            hash?.Dispose();
        }
    }
}
