/*
 * Shared literals for the command-line tool: process exit codes, the default VSIX timeout and its
 * seconds-to-milliseconds factor, the registry value name for the 14.0 instance, the pieces
 * VsixInstaller joins into VSIXInstaller.exe arguments, and phrases the option loggers print.
 */
namespace NationalInstruments.VisualStudio.Utility
{
    internal static class Constants
    {
        public const int ExitSuccess = 0;
        /// <summary>
        /// Failure is negative so callers can detect it with result &lt; 0.
        /// </summary>
        public const int ExitFailure = -1;

        public const string ApplicationAlias = "fentevio";

        public const int DefaultTimeoutInSeconds = 60;
        public const int SecondsToMilliseconds = 1000;

        public const string VS2015InstanceVersion = "14.0";

        public const string VSIXUnattended = "/quiet";
        public const string VSIXAppIdInstallPathFlag = "/appIdInstallPath:";
        public const string VSIXAppIdName = "/appIdName:VS";
        public const string VSIXAppIdSku = "/skuName:";
        public const string VSIXAppIdVersion = "/skuVersion:";
        /// <summary>
        /// Appended directly to an instance path with no separator added, so it must begin with a
        /// backslash.
        /// </summary>
        public const string SubPathVSIXInstaller = "\\Common7\\IDE\\VSIXInstaller.exe";

        public const string MessageInstallingToPrep = "Installing to";
        public const string MessageUninstallingFromPrep = "Uninstalling from";
    }
}
