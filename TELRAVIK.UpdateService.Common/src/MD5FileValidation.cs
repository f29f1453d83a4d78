using Chilkat;
using System;
using System.IO;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Validates files using the MD5 algorithm.
    /// </summary>
    public class MD5FileValidation : IFileValidation
    {
        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether the file is currently being validated.
        /// </summary>
        /// <value><c>true</c> if validating; otherwise, <c>false</c>.</value>
        public bool Validating { get; private set; }

        /// <summary>
        /// Gets the total size of the file being validated.
        /// </summary>
        /// <value>Total number of bytes.</value>
        public long TotalSize { get; private set; }

        /// <summary>
        /// Gets the validated size of the file while it is being validated.
        /// </summary>
        /// <value>The validated size.</value>
        public long ValidatedSize { get; private set; }

        /// <summary>
        /// Gets a value indicating if the validation has been canceled.
        /// </summary>
        /// <value><c>true</c> if canceled; otherwise, <c>false</c>.</value>
        public bool Canceled { get; private set; }
        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Calculates the MD5 checksum of the file.
        /// </summary>
        /// <param name="file">The file path to validate.</param>
        /// <returns>The checksum of the file if it was successfully calculated; otherwise null.</returns>
        public string CalculateChecksum(string file)
        {
            // The read buffer is capped at 1 MiB; smaller files get a buffer of exactly their
            // size.
            const int MaxBuffer = 1048576;
            int bufferSize = 0;
            byte[] buffer = null;

            // Canceled is reset here, so a Cancel made before this call has no effect.
            Canceled = false;

            try
            {
                Validating = true;

                if (!File.Exists(file))
                {
                    return null;
                }

                using (var crypt = new Crypt2())
                {
                    crypt.UnlockComponent("CHILKAT_UNLOCK_CODE");
                    crypt.HashAlgorithm = "md5";
                    crypt.EncodingMode = "Hex";

                    using (var fs = File.OpenRead(file))
                    {
                        TotalSize = fs.Length;
                        // Example: a 300-byte file uses a 300-byte buffer, and a 5 MiB file is
                        // read in five 1 MiB chunks. For an empty file the loop never runs and the
                        // hash of empty input is returned.
                        bufferSize = TotalSize < MaxBuffer ? (int)TotalSize : MaxBuffer;
                        buffer = new byte[bufferSize];

                        int readSize = bufferSize;
                        ValidatedSize = 0;

                        crypt.HashBeginBytes(new byte[0]);
                        while (readSize > 0)
                        {
                            readSize = fs.Read(buffer, 0, bufferSize);
                            // HashMoreBytes takes the whole array. A short read is copied to an
                            // exact-size array so stale bytes past readSize are not hashed.
                            if (readSize == bufferSize)
                            {
                                crypt.HashMoreBytes(buffer);
                            }
                            else if (readSize > 0 && readSize < bufferSize)
                            {
                                byte[] sizedBuffer = new byte[readSize];
                                Array.ConstrainedCopy(buffer, 0, sizedBuffer, 0, readSize);
                                crypt.HashMoreBytes(sizedBuffer);
                            }

                            ValidatedSize += readSize;

                            // Cancellation is checked once per chunk. A canceled run returns null,
                            // the same as a missing file.
                            if (Canceled)
                            {
                                return null;
                            }
                        }

                        return crypt.HashFinalENC();
                    }
                }
            }
            finally
            {
                // Validating is cleared on every exit path, including exceptions.
                Validating = false;
            }

        }

        /// <summary>
        /// Determines if the file is valid by validating the MD5 checksum.
        /// </summary>
        /// <param name="file">The file path to validate.</param>
        /// <param name="checksum">The checksum to validate the file against.</param>
        /// <returns>True if the file is valid, false otherwise.</returns>
        public bool Validate(string file, string checksum)
        {
            string calculatedChecksum = CalculateChecksum(file);
            if (string.IsNullOrEmpty(calculatedChecksum)) // The calculation failed or was canceled (return null in the case of cancelled);
            {
                return false;
            }

            return AreChecksumsEqual(calculatedChecksum, checksum);
        }

        /// <summary>
        /// Determines if two checksums are equal, first replacing any dashes and converting the case of the strings.
        /// </summary>
        /// <param name="checksum1">The first checksum.</param>
        /// <param name="checksum2">The second checksum.</param>
        /// <returns><c>true</c> if the checksums are equal; otherwise, <c>false</c>.</returns>
        private static bool AreChecksumsEqual(string checksum1, string checksum2)
        {
            // Dashes and letter case are ignored, so "AB-CD" equals "abcd".
            return checksum1.Replace("-", string.Empty).ToUpperInvariant() == checksum2.Replace("-", string.Empty).ToUpperInvariant();
        }

        /// <summary>
        /// Cancels a calculation.
        /// </summary>
        public void Cancel()
        {
            Canceled = true;
        }

        #endregion Public Methods
    }
}
