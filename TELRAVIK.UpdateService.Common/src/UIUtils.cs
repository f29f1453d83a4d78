using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Small helpers for the user interface and its worker threads.
    /// </summary>
    public static class UIUtils
    {
        public static void ThreadSleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        /// <summary>
        /// Brings the window to the foreground; does nothing where user32 is not available.
        /// </summary>
        public static void BringToFront(IntPtr windowHandle)
        {
            try
            {
                SetForegroundWindow(windowHandle);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
        }

        /// <summary>
        /// The shield icon shown on actions that need elevation, as a 16x16 image.
        /// </summary>
        public static Image CreateShieldIcon()
        {
            return new Icon(SystemIcons.Shield, 16, 16).ToBitmap();
        }

        public static bool IsLeft(this MouseButtons buttons)
        {
            return (buttons & MouseButtons.Left) == MouseButtons.Left;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr windowHandle);
    }
}
