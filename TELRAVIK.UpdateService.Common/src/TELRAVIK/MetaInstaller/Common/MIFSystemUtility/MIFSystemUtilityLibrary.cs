using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace TELRAVIK.MetaInstaller.Common.MIFSystemUtility
{
    /// <summary>
    /// Provides a method to determine if the installer was generated as unicode or ansi.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "MIF", Justification = "Prefer to keep MIF as all-caps.")]
    public class MIFSystemUtilityLibrary : IDisposable
    {
        /// <summary>
        /// -1 means the native library has not been asked yet. The answer is cached in a static
        /// field, so it is shared by every instance for the life of the process.
        /// </summary>
        private static int isUnicode = -1;

        /// <summary>
        /// Gets the result value returned when the native utility library was opened.
        /// </summary>
        public int OpenResult { get; private set; }

        public MIFSystemUtilityLibrary()
        {
            // The open result is stored rather than thrown on, so construction never fails because
            // of it.
            OpenResult = SafeNativeMethods.MIFSystemUtility_Open(-1);
        }

        ~MIFSystemUtilityLibrary()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit dispose the finalizer is not needed, so Close is not called a
            // second time from the finalizer thread.
            GC.SuppressFinalize(this);
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Implements IDispose")]
        private void Dispose(bool disposing)
        {
            // No matter what call the close.  If the MIFSystemUtility is already closed then close should no-op.
            SafeNativeMethods.MIFSystemUtility_Close();
        }

        /// <summary>
        /// Gets a value indicating whether the installer class that the objects are created from are unicode or ansi.
        /// </summary>
        /// <returns>Returns true if the objects were created from a unicode installer class.</returns>
        public static bool IsUnicode()
        {
            // A negative native answer leaves the cache unset, so the native library is asked
            // again on the next call.
            if (isUnicode < 0)
            {
                isUnicode = SafeNativeMethods.MIFSystemUtility_IsUnicode();
            }

            // Zero and any negative value both report ANSI.
            return (isUnicode > 0);
        }

        private static class SafeNativeMethods
        {
            private const string MIFSystemDllName = "MIFSystemUtility.dll";

            [DllImport(MIFSystemDllName, EntryPoint = "MIFSystemUtility_Open", ExactSpelling = true)]
            public static extern int MIFSystemUtility_Open(int isUnicode);

            [DllImport(MIFSystemDllName, EntryPoint = "MIFSystemUtility_Close", ExactSpelling = true)]
            public static extern void MIFSystemUtility_Close();

            [DllImport(MIFSystemDllName, EntryPoint = "MIFSystemUtility_IsUnicode", ExactSpelling = true)]
            public static extern int MIFSystemUtility_IsUnicode();
        }
    }
}
