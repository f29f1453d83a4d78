namespace NationalInstruments.Tdms.Internal
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Paths as lock names, and release of the UTF-8 buffers that TdmsDataConverter allocates.
    /// </summary>
    internal static class Utf8Memory
    {
        /// <summary>
        /// The absolute form of the path, so that spellings of one file share a lock name.
        /// </summary>
        internal static string GetCanonicalPath(string path)
        {
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// Frees each buffer made by TdmsDataConverter.StringArrayToUtf8EncodedIntPtrArray.
        /// </summary>
        internal static void FreeStringArray(IntPtr[] strings)
        {
            foreach (IntPtr pointer in strings)
            {
                Marshal.FreeHGlobal(pointer);
            }
        }

        internal static void CleanupMemoryArray(IntPtr[] strings)
        {
            FreeStringArray(strings);
        }
    }
}
