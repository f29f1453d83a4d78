using System.Diagnostics;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Restarts the computer after an install that needs it.
    /// </summary>
    public static class Reboot
    {
        public static void InitiateReboot()
        {
            using (Process.Start(new ProcessStartInfo("shutdown", "/r /t 0") { UseShellExecute = false, CreateNoWindow = true }))
            {
            }
        }
    }
}
