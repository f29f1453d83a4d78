using System.Diagnostics;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Restarts the computer after an installation that needs it.
    /// </summary>
    public static class Reboot
    {
        public static void InitiateReboot()
        {
            Process.Start(new ProcessStartInfo("shutdown.exe", "/r /t 0") { UseShellExecute = false, CreateNoWindow = true });
        }
    }
}
