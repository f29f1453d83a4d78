namespace NationalInstruments.Tdms.Internal
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Owns the native TDMS file handle, so the runtime calls ReleaseHandle once when the handle is
    /// disposed or finalized, and only if it is nonzero.
    /// </summary>
    internal class TdmsFileHandle : SafeHandle
    {
        /// <summary>
        /// Key into ResourceLocks for the lock taken while the file is closed.
        /// </summary>
        private string fileName;

        private TdmsFileHandle() : base(IntPtr.Zero, true)
        {
        }

        internal TdmsFileHandle(nint handle) : this()
        {
            SetHandle(handle);
        }

        internal string GetFileName()
        {
            return this.fileName;
        }

        internal void SetFileName(string value)
        {
            this.fileName = value;
        }

        public override bool IsInvalid
        {
            get
            {
                return (this.handle == IntPtr.Zero);
            }
        }

        protected override bool ReleaseHandle()
        {
            int m = 0;
            // Closing under the per-name lock serializes it with other code locking the same file
            // name, and the finally releases that lock object even if the native close throws.
            lock (ResourceLocks.GetLockObject(this.GetFileName()))
            {
                try
                {
                    HandleRef p = new HandleRef(this, this.handle);
                    m = TdmsNativeMethods.TDMS_CloseFile(p);
                    this.handle = IntPtr.Zero;
                }
                finally
                {
                    ResourceLocks.ReleaseLockObject(this.GetFileName());
                }
            }
            // A native status of zero or more counts as success; a negative one makes the release
            // report failure.
            if (m >= 0)
            {
                return true;
            }
            return false;
        }
    }
}
