/*
 * Declares the state that every part of the update service shares. This covers replaceable
 * services (report, logger, statistics, registry, config), fixed versions, file and folder
 * locations, a few settable session and folder values, and two ways to build a catalog cache path.
 * Any holder of the context can replace the members that have a setter.
 */
using System;
using System.Collections.Generic;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Settings and locations shared by every part of the update service (see Context).
    /// </summary>
    public interface IContext
    {
        IReport Report { get; set; }

        ILogger Logger { get; set; }

        IUpdateStatistics Statistics { get; set; }

        IRegistryUtils Registry { get; set; }

        /// <summary>
        /// AstIniFile is one IUpdateConfig; it keeps settings in an INI file.
        /// </summary>
        IUpdateConfig Config { get; set; }

        AstVersion UpdateServiceVersionShort { get; }

        AstVersion UpdateServiceVersionLong { get; }

        bool IsInternalTesting { get; }

        IEnumerable<string> StatusQueryList { get; }

        bool NoSsp { get; set; }

        /// <summary>
        /// Nullable, so a missing time stamp can be told apart from a stored one.
        /// </summary>
        DateTime? SessionSavedTimeStamp { get; set; }

        IEnumerable<string> SessionSaved { get; set; }

        bool DisableUS20CustomExecuteFix { get; }

        bool UseOldQuery { get; }

        string UpdateTempFileDir { get; set; }

        string UpdateServicePath { get; }

        string MetaSuiteExe { get; }

        string MetaSuiteBuilderExe { get; }

        string MetaSuiteNifcivExe { get; }

        string NiPkgExe { get; }

        string EulaDepotInstalledPath { get; }

        string NIPubAppDataDir { get; }

        string NIUserAppDataDir { get; }

        string RegisteredUpdateServiceExe { get; }

        string CurrentUpdateServiceExe { get; set; }

        string DefaultInstallerCacheDir { get; }

        string InstallerCacheDir { get; set; }

        string InProgressDir { get; }

        bool IsReportingToPipelineEnabled { get; }

        bool IsReportingToFileEnabled { get; }

        string ReportFile { get; }

        string LogFile { get; }

        string ConfigFile { get; }

        string PluginCatalogCacheFolder { get; }

        string SavedStateFileName { get; }

        string UpdateServiceAppDataFolder { get; }

        string UpdateServiceUserDataFolder { get; }

        string LaunchConditionsFolder { get; }

        string CrashLogFileName { get; }

        string UpdateSchemaFile { get; }

        bool AllowInformationalUpdates { get; }

        string NotificationCacheFileName { get; }

        bool ShowHiddenUpdates { get; set; }

        bool SaveWork { get; set; }

        /// <summary>
        /// Two overloads: one builds the path from a file name, the other from a method name and an
        /// index.
        /// </summary>
        string GetCatalogCachePath(string fileName);

        string GetCatalogCachePath(string method, int index);

        AstVersion InstalledNilmVersion { get; }
    }
}
