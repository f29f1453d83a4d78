using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using TELRAVIK.UpdateService.Common.Win32;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// This class holds static utility methods for interacting with the OS.
    /// </summary>
    public static class OSUtils
    {
        /// <summary>
        /// While set, this test hook replaces the real elevation, OS and IE-version lookups; it is
        /// process-wide static state.
        /// </summary>
        internal static OSUtils.OverrideOS overrideOS;

        /// <summary>
        /// The list of supported operating systems.
        /// </summary>
        public enum OSList
        {
            /// <summary>
            /// The OS is not supported.
            /// </summary>
            Unsupported = 0,

            /// <summary>
            /// OS was identified as Windows 2K, which is not supported
            /// </summary>
            Win2K = 1,

            /// <summary>
            /// OS was identified as Windows XP
            /// </summary>
            XP = 2,

            /// <summary>
            /// OS was identified as Windows Vista
            /// </summary>
            Vista = 3,

            /// <summary>
            /// OS was identified as Windows 7
            /// </summary>
            Win7 = 4,

            /// <summary>
            /// OS was identified as Windows 8
            /// </summary>
            Win8 = 5,

            /// <summary>
            /// OS was identified as Windows 8.1
            /// </summary>
            Win81 = 6,

            /// <summary>
            /// OS was identified as Windows 10.
            /// </summary>
            Win10 = 7,
        }

        /// <summary>
        /// Registers itself on construction and unregisters on dispose; any delegate left null
        /// falls back to the real check.
        /// </summary>
        public class OverrideOS : AstDisposable
        {
            public delegate OSList GetCurrentOSOverride();

            public delegate string GetIEVersionStringOverride();

            public delegate bool IsElevatedOverride();

            public OverrideOS.IsElevatedOverride IsElevated { get; set; }

            public OverrideOS.GetCurrentOSOverride GetCurrentOS { get; set; }

            public OverrideOS.GetIEVersionStringOverride GetIEVersionString { get; set; }

            public OverrideOS(OverrideOS.IsElevatedOverride isElevated, OverrideOS.GetCurrentOSOverride getCurrentOS, OverrideOS.GetIEVersionStringOverride getIEVersionString)
            {
                OSUtils.overrideOS = this;
                this.IsElevated = isElevated;
                this.GetCurrentOS = getCurrentOS;
                this.GetIEVersionString = getIEVersionString;
            }

            protected override void DisposeResources()
            {
                // Only clears the hook if it is still the registered one, so disposing an older
                // override keeps a newer one in place.
                if(OSUtils.overrideOS == this)
                {
                    OSUtils.overrideOS = null;
                }

                base.DisposeResources();
            }
        }

        /// <summary>
        /// Checks if the current process is Elevated.
        /// </summary>
        /// <returns>true if calling process is elevated.</returns>
        public static bool IsElevated()
        {
            if (OSUtils.overrideOS != null && OSUtils.overrideOS.IsElevated != null)
            {
                return OSUtils.overrideOS.IsElevated();
            }

            // Checks membership of the Administrators role for the current token; with UAC on, a
            // filtered token is not counted as a member.
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Checks if the User Account Control (UAC) is enabled.
        /// </summary>
        /// <param name="regUtils">The registry utils.</param>
        /// <returns>true if UAC enabled</returns>
        public static bool IsUacEnabled(IRegistryUtils regUtils)
        {
            if (regUtils == null)
            {
                // Without registry access, UAC is reported as off.
                return false;
            }

            // EnableLUA is read only on Vista or later; on earlier systems the result is false
            // without touching the registry.
            return OSUtils.IsVistaOrLater() && regUtils.GetRegistryKeyAsBool(true, RegistryUtils.USRegKey.UacEnabled, "EnableLUA", false);
        }

        /// <summary>
        /// Determines if the OS is one of the supported OSs.
        /// </summary>
        /// <returns>Returns true if executing on Windows8 or Later</returns>
        public static bool IsWin8OrLater()
        {
            // Relies on the OSList values rising with release order; a new member must keep that
            // order.
            return OSUtils.CurrentOS >= OSList.Win8;
        }

        /// <summary>
        /// Determines if the OS is one of the supported OSs.
        /// </summary>
        /// <returns>Returns true if executing on Vista or Later</returns>
        public static bool IsVistaOrLater()
        {
            return OSUtils.CurrentOS >= OSList.Vista;
        }

        /// <summary>
        /// Determines if the OS is Windows XP or Earlier.
        /// </summary>
        /// <returns>Returns true if executing on XP or Earlier</returns>
        public static bool IsXPOrEarlier()
        {
            return !OSUtils.IsVistaOrLater();
        }

        /// <summary>
        /// Determines if the OS is Windows Server 2003 R2.
        /// </summary>
        /// <returns>Returns true if executing Windows Server 2003 R2.</returns>
        public static bool IsServer2003R2()
        {
            // Version 5.2 is also reported by other Windows releases, so this checks only the
            // major and minor numbers.
            return Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 2;
        }

        /// <summary>
        /// Returns on which OS the driver is currently running.
        /// </summary>
        public static OSList CurrentOS
        {
            get
            {
                if(OSUtils.overrideOS != null && OSUtils.overrideOS.GetCurrentOS != null)
                {
                    return OSUtils.overrideOS.GetCurrentOS();
                }

                // Processes without a compatibility manifest can be given 6.2 by Windows 8.1 and
                // later, so this may report Win8 there.
                if (Environment.OSVersion.Version.Major == 10)
                {
                    return OSList.Win10;
                }

                if (Environment.OSVersion.Version.Major == 6)
                {
                    // Minors above 3 for major 6 also map to Win81.
                    if (Environment.OSVersion.Version.Minor >= 3)
                    {
                        return OSList.Win81;
                    }

                    if (Environment.OSVersion.Version.Minor >= 2)
                    {
                        return OSList.Win8;
                    }

                    if (Environment.OSVersion.Version.Minor == 1)
                    {
                        return OSList.Win7;
                    }

                    return OSList.Vista;
                }

                if (Environment.OSVersion.Version.Major == 5)
                {
                    if (Environment.OSVersion.Version.Minor >= 1)
                    {
                        return OSList.XP;
                    }

                    return OSList.Win2K;
                }

                // Majors other than 5, 6 and 10 return Unsupported.
                return OSList.Unsupported;
            }
        }

        /// <summary>
        /// Check to see if a given update is compatible with the installed version of Internet Explorer - including any chained updates
        /// </summary>
        /// <param name="update">The update to check for IE compatability</param>
        /// <param name="includeChained">A boolean indicating whether to check chained updates</param>
        /// <param name="regUtils">The registry utility set to use</param>
        /// <param name="report">The report to use in case there is an error</param>
        /// <returns>True if the update is compatible, False otherwise</returns>
        public static bool UpdateCompatibleWithInternetExplorer(
            Update update,
            bool includeChained,
            IRegistryUtils regUtils,
            IReport report)
        {
            if (update == null)
            {
                return false;
            }

            bool result = true;

            // Downloads of 4 GiB (2^32) or more need IE8+, and downloads of 2 GiB (2^31) or more
            // need IE7+; a 3 GiB update therefore needs only IE7.
            if (update.DownloadSize >= 4294967296ul && !OSUtils.IsIE8OrLaterInstalled(regUtils, report)
                || update.DownloadSize >= 2147483648ul && !OSUtils.IsIE7OrLaterInstalled(regUtils, report))
            {
                result = false;
            }

            if (result && includeChained)
            {
                // ChainedUpdatesRecursive already covers every level, so each chained update is
                // checked with includeChained false to avoid repeated walks.
                foreach (Update chainedUpdate in update.ChainedUpdatesRecursive)
                {
                    if (!OSUtils.UpdateCompatibleWithInternetExplorer(chainedUpdate, false, regUtils, report))
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checks if IE7 or later is installed.
        /// </summary>
        /// <param name="regUtils">The registry utils.</param>
        /// <param name="report">The report.</param>
        /// <returns>true if installed; otherwise, false.</returns>
        public static bool IsIE7OrLaterInstalled(IRegistryUtils regUtils, IReport report)
        {
            return OSUtils.IEVersionOrLaterInstalled(regUtils, report, 7);
        }

        /// <summary>
        /// Checks if IE8 or later is installed.
        /// </summary>
        /// <param name="regUtils">The registry utils.</param>
        /// <param name="report">The report.</param>
        /// <returns>true if installed; otherwise, false.</returns>
        public static bool IsIE8OrLaterInstalled(IRegistryUtils regUtils, IReport report)
        {
            return OSUtils.IEVersionOrLaterInstalled(regUtils, report, 8);
        }

        /// <summary>Gets the IE version string from the registry.</summary>
        /// <param name="regUtils">The registry utils.</param>
        /// <returns>A IE version string (may be empty)</returns>
        public static string GetIEVersionString(IRegistryUtils regUtils)
        {
            if(OSUtils.overrideOS != null && OSUtils.overrideOS.GetIEVersionString != null)
            {
                return OSUtils.overrideOS.GetIEVersionString();
            }

            if (regUtils == null)
            {
                return string.Empty;
            }

            // Returns an empty string when the key is missing; callers treat empty as not
            // installed.
            return regUtils.GetRegistryKey(true, RegistryUtils.USRegKey.InternetExplorer, "Version", string.Empty);
        }

        /// <summary>
        /// Thin wrapper around the Windows GetDiskFreeSpaceEx API function
        /// </summary>
        /// <param name="directory">The path to the directory of interest</param>
        /// <param name="report">The report to use in case there is an error</param>
        /// <returns>The number of bytes free in the directory</returns>
        public static ulong GetFreeSpace(string directory, IReport report)
        {
            ulong freeSpaceSize = 0;
            ulong lpTotalNumberOfBytes, lpTotalNumberOfFreeBytes;
            var directoryInfo = new DirectoryInfo(directory);
            // For a directory that does not exist yet, its drive root is queried instead.
            if (!NativeMethods.GetDiskFreeSpaceEx(
                directoryInfo.Exists ? directory : directoryInfo.Root.FullName,
                out freeSpaceSize,
                out lpTotalNumberOfBytes,
                out lpTotalNumberOfFreeBytes))
            {
                int errorCode = Marshal.GetLastWin32Error();
                Record.ReportError(report, ErrorCode.OSUtils_GetFreeSpaceError, "OSUtils.GetFreeSpace", false, null, "GetDiskFreeSpaceEx returned error code {0}", errorCode);
                // On failure 0 is returned, so space checks fail instead of passing.
                freeSpaceSize = 0;
            }

            return freeSpaceSize;
        }

        /// <summary>
        /// Verifies that there is enough disk space available for downloads to be placed
        /// </summary>
        /// <param name="directory">The directory we want to use to download information to</param>
        /// <param name="sizeOfDownloads">the size of the downloads</param>
        /// <param name="report">The report to use in case there is an error</param>
        /// <returns>True if there's enough disk space available, false otherwise</returns>
        public static bool HaveEnoughDiskSpace(string directory, ulong sizeOfDownloads, IReport report)
        {
            // We'll do an initial quick check to see if we have 2x the available space as we need for downloads
            return GetFreeSpace(directory, report) > sizeOfDownloads * 2;
        }

        /// <summary>
        /// Check to see if a given update is compatible with the file system being used to persist files - including any chained updates
        /// </summary>
        /// <param name="update">The update to check for file system compatability</param>
        /// <param name="includeChained">A boolean indicating whether to check chained updates</param>
        /// <param name="context">The context containing the temp file directory for the check</param>
        /// <returns>True if the update is compatible, False otherwise</returns>
        public static bool UpdateCompatibleWithFileSystem(
            Update update,
            bool includeChained,
            IContext context)
        {
            RefUtils.Validate(context, "context");

            if (update == null)
            {
                return false;
            }

            // Relative temp paths are resolved against the current directory before the drive root
            // is taken.
            string currentUpdateDrive = Path.GetPathRoot(Path.GetFullPath(context.UpdateTempFileDir));
            // Only a FAT32 volume rejects updates of 4 GiB or more; a missing drive is assumed
            // compatible.
            bool result = (update.DownloadSize < 4294967296ul || !Directory.Exists(currentUpdateDrive)
                || !new DriveInfo(currentUpdateDrive).DriveFormat.Equals("FAT32"));

            if (result && includeChained)
            {
                foreach (Update chainedUpdate in update.ChainedUpdatesRecursive)
                {
                    if (!OSUtils.UpdateCompatibleWithFileSystem(chainedUpdate, false, context))
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Check to see if a list of updates are compatible with the file system being used to persist files - including any chained updates
        /// </summary>
        /// <param name="updateList">The list of updates to check for file system compatability</param>
        /// <param name="includeChained">A boolean indicating whether to check chained updates</param>
        /// <param name="context">The context containing the temp file directory for the check</param>
        /// <returns>True if the updates are compatible, False otherwise</returns>
        public static bool UpdateCompatibleWithFileSystem(
            System.Collections.Generic.IEnumerable<Update> updateList,
            bool includeChained,
            IContext context)
        {
            // A null list counts as compatible.
            if (updateList == null)
            {
                return true;
            }

            foreach (Update update in updateList)
            {
                if (!OSUtils.UpdateCompatibleWithFileSystem(update, includeChained, context))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Check to see if a list of updates are compatible with the file system being used to persist files - including any chained updates
        /// </summary>
        /// <param name="updateList">The list of updates to check for file system compatability</param>
        /// <param name="includeChained">A boolean indicating whether to check chained updates</param>
        /// <param name="context">The context containing the temp file directory for the check</param>
        /// <param name="failingUpdateNames">An array with the names of all updates that failed the check</param>
        /// <returns>True if the updates are compatible, False otherwise</returns>
        public static bool UpdateCompatibleWithFileSystem(
            System.Collections.Generic.IEnumerable<Update> updateList,
            bool includeChained,
            IContext context,
            ref string[] failingUpdateNames)
        {
            System.Collections.Generic.List<string> failingUpdates = new System.Collections.Generic.List<string>();

            // With a null list the ref array is left unchanged and true is returned.
            if (updateList != null)
            {
                foreach (Update update in updateList)
                {
                    if (!OSUtils.UpdateCompatibleWithFileSystem(update, includeChained, context))
                    {
                        // Every failing update is collected, rather than stopping at the first
                        // one.
                        failingUpdates.Add(update.DisplayName);
                    }
                }

                failingUpdateNames = failingUpdates.ToArray();
            }

            return failingUpdates.Count == 0;
        }

        [SuppressMessage(
            "Microsoft.Design", 
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "The exception will be logged and reported.")]
        private static bool IEVersionOrLaterInstalled(IRegistryUtils regUtils, IReport report, int majorVersion)
        {
            try
            {
                string ieVersion = OSUtils.GetIEVersionString(regUtils);
                if (!string.IsNullOrEmpty(ieVersion))
                {
                    AstVersion version = new AstVersion(ieVersion);

                    // Only the major number matters; a version of 11.0.9600 meets both the IE7 and
                    // IE8 checks.
                    return version.Major >= majorVersion;
                }
            }
            catch (Exception ex)
            {
                Record.ReportError(
                    report,
                    ErrorCode.OSUtils_IEVersionError,
                    "OSUtils.IEVersionOrLaterInstalled",
                    false,
                    ex,
                    "An exception occurred while checking the IE version");
            }

            // Reached when the version is empty or cannot be parsed, so an unknown IE counts as
            // too old.
            return false;
        }
    }
}
