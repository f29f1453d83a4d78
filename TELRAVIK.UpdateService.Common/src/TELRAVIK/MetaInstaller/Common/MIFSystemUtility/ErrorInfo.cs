namespace TELRAVIK.MetaInstaller.Common.MIFSystemUtility
{
    using System;

    /// <summary>
    /// ErrorInfo wraps the natives calls to the unmanaged MIFSystemUtility API.
    /// </summary>
    public static class ErrorInfo
    {
        /// <summary>Gets a short description of the last error that occurred.</summary>
        /// <value> A <c>string</c> with the error message.</value>
        /// <remarks> This method returns an empty string when no previous error occurred. </remarks>
        public static string Message 
        {
            // Each read asks the native library again, so the text always reflects the most recent
            // native failure, not the one current when this class was first used.
            get
            {
                // PtrToStringUni returns null rather than an empty string if the native side hands
                // back a null pointer.
                return MIFSysMarshal.CharPtrToString(SafeNativeMethods.MIFSystemUtility_GetErrorMessage());
            }
        }

        /// <summary>Gets a long description of the last error that occurred.</summary>
        /// <value> A <c>string</c> with more detailed information about the last error. </value>
        /// <remarks> This method returns an empty string when no previous error occurred. </remarks>
        public static string Details
        {
            get
            {
                // The pointer is read as UTF-16 and copied; ownership of the native buffer stays
                // with the library.
                return MIFSysMarshal.CharPtrToString(SafeNativeMethods.MIFSystemUtility_GetErrorDetails());
            }
        }

        /// <summary>
        /// This skips the security stack walk on every call into the library, which matters for
        /// properties read often.
        /// </summary>
        [System.Security.SuppressUnmanagedCodeSecurity]
        private static class SafeNativeMethods
        {
            private const string MIFSystemDllName = "MIFSystemUtility.dll";

            /// <summary>
            /// ExactSpelling stops the runtime from also probing for A or W suffixed entry points.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "MIFSystemUtility_GetErrorMessage", ExactSpelling = true)]
            public static extern IntPtr MIFSystemUtility_GetErrorMessage();

            /// <summary>
            /// Declared as IntPtr so the marshaller does not try to free the returned native
            /// buffer, as it would for a string return.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "MIFSystemUtility_GetErrorDetails", ExactSpelling = true)]
            public static extern IntPtr MIFSystemUtility_GetErrorDetails();
        }
    }
}
