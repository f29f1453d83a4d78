/*
 * Collects runtime settings and file-system locations for the update service, reading them on
 * demand from two optional stores: a registry wrapper and an INI-style config object. Each getter
 * checks that its store is present and otherwise falls back to a fixed default, so a Context built
 * with a null registry or without a Config still answers every query. Most values are reread on
 * each access, and only the current executable path is cached. Setters write only to the config
 * store. Many paths are derived in chains, for example the public app-data folder feeds the config
 * file, the default installer cache and the crash log.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

namespace TELRAVIK.UpdateService.Common
{
    public class Context : IContext
    {
        string updateServiceExe;

        /// <summary>
        /// Statistics is not assigned here and stays null until a caller sets it. The registry may
        /// be null, and every registry-backed getter checks for that.
        /// </summary>
        public Context( IRegistryUtils regUtils )
        {
            this.Report = null;
            this.Logger = null;
            Config = null;
            Registry = regUtils;
            ShowHiddenUpdates = false;
            SaveWork = false;
        }

        public IReport Report { get; set; }

        public ILogger Logger { get; set; }

        public IUpdateStatistics Statistics { get; set; }

        public IRegistryUtils Registry { get; set; }

        public IUpdateConfig Config { get; set; }

        public AstVersion UpdateServiceVersionShort
        {
            get
            {
                return this.UpdateServiceVersionLong.ShortVersion;
            }
        }

        public AstVersion UpdateServiceVersionLong
        {
            get
            {
                // Uses the version of the assembly that contains this class, not the entry
                // executable, converted through AstVersion's cast.
                return (AstVersion)Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        public bool IsInternalTesting
        {
            get
            {
                if (this.Registry == null)
                {
                    return false;
                }

                return this.Registry.GetRegistryKeyAsBool(false, "InternalTesting", false);
            }
        }

        public IEnumerable<string> StatusQueryList
        {
            get
            {
                string queryList = string.Empty;
                if (this.Registry != null)
                {
                    // Missing registry or value yields an empty string, and splitting an empty
                    // string returns one empty element rather than an empty sequence.
                    queryList = this.Registry.GetRegistryKey(false, "QueryForStatus", string.Empty);
                }

                const char incorrectSeparatorChar = '<';
                const char incorrectSeparatorChar2 = '>';
                const char correctSeparatorChar = ',';
                StringBuilder builder = new StringBuilder();
                // Drops every '<' and '>' and then splits on commas without trimming. For example,
                // "<a>,<b>" becomes "a,b" and then {"a","b"}.
                foreach (var ch in queryList)
                {
                    switch (ch)
                    {
                        case incorrectSeparatorChar:
                        case incorrectSeparatorChar2:
                        // Inside the switch this continues the foreach loop, skipping the Append
                        // for bracket characters.
                        continue;
                    }

                    builder.Append(ch);
                }

                return builder.ToString().Split(correctSeparatorChar);
            }
        }

        public bool NoSsp
        {
            get
            {
                bool noSsp = false;
                if (this.Registry != null)
                {
                    noSsp = this.Registry.GetRegistryKeyAsBool(false, "NoSSP", false);
                }

                // A registry value of true wins and the config is never read. Only when the
                // registry says false, or is absent, does the config decide.
                if ((noSsp) || (this.Config == null))
                {
                    return noSsp;
                }
                else
                {
                    noSsp = this.Config.GetBool("Options", "NoSSP", false, false);
                    return noSsp;
                }
            }

            set
            {
                if (this.Config != null)
                {
                    // Writes only to the config, so it cannot turn the setting off while the
                    // registry value is true.
                    this.Config.SetObject("Options", "NoSSP", value);
                }
            }
        }

        public DateTime? SessionSavedTimeStamp
        {
            get
            {
                DateTime binaryStamp = DateTime.MinValue;
                if (this.Config != null)
                {
                    var stringStamp = this.Config.GetString("Startup", "SessionSavedTimeStamp", string.Empty, false);
                    // Never returns null. A missing Config or an empty value gives
                    // DateTime.MinValue. The stored text is the Int64 from DateTime.ToBinary, so a
                    // non-numeric value makes Convert.ToInt64 throw.
                    binaryStamp = string.IsNullOrEmpty(stringStamp) ? DateTime.MinValue : DateTime.FromBinary(System.Convert.ToInt64(stringStamp, CultureInfo.InvariantCulture));
                }

                return binaryStamp;
            }

            set
            {
                if (this.Config != null)
                {
                    // Assigning null removes the key instead of storing an empty value.
                    if (value == null)
                    {
                        this.Config.RemoveObject("Startup", "SessionSavedTimeStamp");
                        return;
                    }

                    string stringStamp = value.Value.ToBinary().ToString(CultureInfo.InvariantCulture);
                    this.Config.SetObject("Startup", "SessionSavedTimeStamp", stringStamp);
                }
            }
        }

        public IEnumerable<string> SessionSaved
        {
            get
            {
                if (this.Config != null)
                {
                    // Returns null when there is no Config, and an empty array when the value is
                    // empty. Empty segments such as in "a||b" are dropped.
                    var saved = this.Config.GetString("Startup", "SessionSaved", string.Empty, false).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    return saved;
                }

                return null;
            }

            set
            {
                if (this.Config != null)
                {
                    if (value == null)
                    {
                        this.Config.RemoveObject("Startup", "SessionSaved");
                        return;
                    }

                    // Items are joined with '|', so an item containing '|' comes back from the
                    // getter as several items.
                    string stringSave = string.Join("|", value);
                    this.Config.SetObject("Startup", "SessionSaved", stringSave);
                }
            }
        }

        public bool DisableUS20CustomExecuteFix
        {
            get
            {
                if (this.Registry == null)
                {
                    return false;
                }

                return this.Registry.GetRegistryKeyAsBool(false, "DisableUS20CustomExecuteFix", false);
            }
        }

        public bool UseOldQuery
        {
            get
            {
                if (this.Registry == null)
                {
                    return false;
                }

                return this.Registry.GetRegistryKeyAsBool(false, "UseOldQuery", false);
            }
        }

        /// <summary>Returns the temp file dir from the registry, if any, else the download dir from config, else the registered installer cache dir or the system temp path.</summary>
        public string UpdateTempFileDir
        {
            get
            {
                string dir = string.Empty;
                if (this.Registry != null)
                {
                    // When Registry is null and the config value is empty, neither fallback runs
                    // and the result is an empty string.
                    dir = this.Registry.GetRegistryKey(true, "UpdateTempFileDir", string.Empty);
                }

                if (string.IsNullOrEmpty(dir) && this.Config != null)
                {
                    dir = this.Config.GetString("Options", "UpdateDownloadDir", string.Empty, false);
                }

                if (string.IsNullOrEmpty(dir) && this.Registry != null)
                {
                    dir = this.Registry.GetRegistryKey(true, "InstallerCacheDir", Path.GetTempPath());
                }

                return dir;
            }

            set
            {
                if (this.Config != null)
                {
                    // Writes the same config key that InstallerCacheDir reads, so setting either
                    // one changes both.
                    this.Config.SetObject("Options", "UpdateDownloadDir", value);
                }
            }
        }

        public string UpdateServicePath
        {
            get
            {
                // Directory of the assembly containing this class, not necessarily the directory
                // of the running executable.
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }
        
        public string MetaSuiteExe
        {
            get
            {
                string defaultValue = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "National Instruments", "Shared", "MIF", "MetaSuite", "setup.exe");
                if (this.Registry == null)
                {
                    return defaultValue;
                }
                // A registry value overrides the fixed folder path under Program Files (x86).
                return this.Registry.GetRegistryKey(true, RegistryUtils.USRegKey.MetaSuiteKey, "SetupExePath", defaultValue);
            }
        }

        public string MetaSuiteBuilderExe
        {
            get
            {
                string pathDefaultValue = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                    "National Instruments",
                    "Shared",
                    "MIF",
                    "MetaSuite");
                string exeNameDefaultValue = "MetaSuiteBuilder.exe";

                string metaSuitePath = pathDefaultValue;
                string metaSuiteBuilder = exeNameDefaultValue;
                if (this.Registry != null)
                {
                    // Folder and file name are looked up separately, each with its own default, so
                    // either one can be overridden alone.
                    metaSuitePath = this.Registry.GetRegistryKey(true, RegistryUtils.USRegKey.MetaSuiteKey, "Path", pathDefaultValue);
                    metaSuiteBuilder = this.Registry.GetRegistryKey(true, RegistryUtils.USRegKey.MetaSuiteKey, "MetaSuiteBuilderExeName", exeNameDefaultValue);
                }

                return Path.Combine(metaSuitePath, metaSuiteBuilder);
            }
        }

        public string MetaSuiteNifcivExe
        {
            get
            {
                string pathDefaultValue = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                    "National Instruments",
                    "Shared",
                    "MIF",
                    "MetaSuite");

                string metaSuitePath = pathDefaultValue;
                if (this.Registry != null)
                {
                    metaSuitePath = this.Registry.GetRegistryKey(true, RegistryUtils.USRegKey.MetaSuiteKey, "Path", pathDefaultValue);
                }

                return Path.Combine(metaSuitePath, "NIFCIV.exe");
            }
        }

        public string NiPkgExe
        {
            get
            {
                // With a null Registry, the null-conditional calls yield null, which fails every
                // emptiness check and ends in an empty string.
                var fullPath = this.Registry?.GetRegistryKey(true, RegistryUtils.USRegKey.NiPkgKey, "GUIExecutableFullPath", string.Empty);
                if (!string.IsNullOrEmpty(fullPath))
                {
                    return fullPath;
                }

                var path = this.Registry?.GetRegistryKey(true, RegistryUtils.USRegKey.NiPkgKey, "Path", string.Empty);
                var exeName = this.Registry?.GetRegistryKey(true, RegistryUtils.USRegKey.NiPkgKey, "GUIExecutableName", string.Empty);
                // The folder-and-name fallback is used only when both parts are present, and
                // otherwise the result is empty.
                if (!string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(exeName))
                {
                    return Path.Combine(path, exeName);
                }

                return string.Empty;
            }
        }

        public string EulaDepotInstalledPath
        {
            get
            {
                string defaultValue = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "National Instruments", "Shared", "MDF", "Legal");
                if (this.Registry == null)
                {
                    return defaultValue;
                }
                return this.Registry.GetRegistryKey(true, RegistryUtils.USRegKey.EulaDepotKey, "LegalDir", defaultValue);
            }
        }
        public string NIPubAppDataDir
        {
            get
            {
                string defaultValue = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "National Instruments");
                if (this.Registry == null)
                {
                    return defaultValue;
                }
                return this.Registry.GetRegistryKey(true, RegistryUtils.USRegKey.InstallerKey, "NIPUBAPPDATADIR", defaultValue);
            }
        }

        public string NIUserAppDataDir
        {
            get
            {
                // Per-user location with no registry override, unlike the shared public app-data
                // folder.
                string defaultValue = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "National Instruments");
                return defaultValue;
            }
        }

        public string RegisteredUpdateServiceExe
        {
            get
            {
                // Falls back to the running executable's path when the registry has no registered
                // path.
                string defaultValue = this.CurrentUpdateServiceExe;
                if (this.Registry == null)
                {
                    return defaultValue;
                }

                return this.Registry.GetRegistryKey(true, "UpdateServiceExe", defaultValue);
            }
        }

        public string CurrentUpdateServiceExe
        {
            get
            {
                // Caches the entry assembly's location on first success. When there is no managed
                // entry assembly, it returns empty without caching, so later calls try again.
                // Setting null also forces a fresh lookup.
                if (this.updateServiceExe == null)
                {
                    if (Assembly.GetEntryAssembly() == null)
                    {
                        return string.Empty;
                    }

                    this.updateServiceExe = Assembly.GetEntryAssembly().Location;
                }

                return this.updateServiceExe;
            }

            set
            {
                this.updateServiceExe = value;
            }
        }

        public string DefaultInstallerCacheDir
        {
            get
            {
                return Path.Combine(this.UpdateServiceAppDataFolder, "Installers");
            }
        }

        public string InstallerCacheDir
        {
            get
            {
                // A non-empty download-dir setting in the config replaces the default cache folder
                // under the public app-data tree.
                var cacheDirFromConfig = this.Config?.GetString("Options", "UpdateDownloadDir", string.Empty, false);
                if (!string.IsNullOrEmpty(cacheDirFromConfig))
                {
                    return cacheDirFromConfig;
                }

                return DefaultInstallerCacheDir;
            }

            set
            {
                this.Config?.SetObject("Options", "UpdateDownloadDir", value);
            }
        }

        public string InProgressDir
        {
            get
            {
                return Path.Combine(this.InstallerCacheDir, "InProgress");
            }
        }

        public bool IsReportingToPipelineEnabled
        {
            get
            {
                if (this.Registry == null)
                {
                    return false;
                }

                // Defaults to true when the registry is available but the value is missing.
                // Without a registry it is always false.
                return this.Registry.GetRegistryKeyAsBool(false, "PipelineReporting", true);
            }
        }

        public bool IsReportingToFileEnabled
        {
            get
            {
                if (this.Registry == null)
                {
                    return false;
                }

                return this.Registry.GetRegistryKeyAsBool(false, "FileReporting", false);
            }
        }

        public string ReportFile
        {
            get
            {
                // Default is a fixed relative path under the user's Documents folder, joined with
                // backslashes.
                string defaultValue = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "National Instruments\\Update Service\\NIUpdateServiceReport.log");
                if (this.Registry == null)
                {
                    return defaultValue;
                }

                return this.Registry.GetRegistryKey(false, "ReportFilePath", defaultValue);
            }
        }

        public string LogFile
        {
            get
            {
                if (this.Registry == null)
                {
                    return string.Empty;
                }

                return this.Registry.GetRegistryKey(false, "Log", string.Empty);
            }
        }

        public string ConfigFile
        {
            get
            {
                return Path.Combine(this.UpdateServiceAppDataFolder, "config.ini");
            }
        }
        public string PluginCatalogCacheFolder
        {
            get
            {
                // Per-user folder that holds all catalog cache files built by GetCatalogCachePath.
                return Path.Combine(UpdateServiceUserDataFolder, "pluginCache");
            }
        }

        public string SavedStateFileName
        {
            get
            {
                return Path.Combine(UpdateServiceUserDataFolder, "NIUpdateServiceState.xml");
            }
        }

        public string UpdateServiceAppDataFolder
        {
            get
            {
                return Path.Combine(this.NIPubAppDataDir, "Update Service");
            }
        }

        public string UpdateServiceUserDataFolder
        {
            get
            {
                return Path.Combine(this.NIUserAppDataDir, "Update Service");
            }
        }

        public string LaunchConditionsFolder
        {
            get
            {
                return Path.Combine(this.UpdateServiceAppDataFolder, "LaunchConditions");
            }
        }

        public string CrashLogFileName
        {
            get
            {
                return Path.Combine(this.UpdateServiceAppDataFolder, "errorlog.log");
            }
        }

        public string UpdateSchemaFile
        {
            get
            {
                // Resolved from the application domain's base directory rather than from this
                // assembly's location.
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NiUpdate.xsd");
            }
        }

        public bool AllowInformationalUpdates
        {
            get
            {
                if (this.Config == null)
                {
                    return true;
                }

                // Defaults to true both without a Config and when the key is absent.
                return this.Config.GetBool("Options", "AllowInformationalUpdates", true, false);
            }
        }

        public string NotificationCacheFileName
        {
            get
            {
                return Path.Combine(this.PluginCatalogCacheFolder, "NIUpdateServiceCache-Notification.xml");
            }
        }

        public bool ShowHiddenUpdates { get; set; }
        public bool SaveWork { get; set; }

        public string GetCatalogCachePath(string fileName)
        {
            return Path.Combine(this.PluginCatalogCacheFolder, fileName);
        }

        public string GetCatalogCachePath(string method, int index)
        {
            // Invariant formatting keeps the index free of culture-specific digits. For example,
            // method "Get" and index 2 give NIUpdateServiceCacheGet-2.xml inside the catalog cache
            // folder.
            return Path.Combine(this.PluginCatalogCacheFolder, string.Format(CultureInfo.InvariantCulture, "NIUpdateServiceCache{0}-{1}.xml", method, index));
        }

        public AstVersion InstalledNilmVersion
        {
            get
            {
                string versionString = this.Registry?.GetRegistryKey(true, RegistryUtils.USRegKey.LicenseManagerCurrent, "Version", string.Empty);
                // A missing Registry, a missing value or an unparsable string all give
                // AstVersion.MinValue, so callers can compare instead of null-checking.
                if (string.IsNullOrEmpty(versionString) || !AstVersion.TryParse(versionString, out AstVersion version))
                {
                    return AstVersion.MinValue;
                }

                return version;
            }
        }
    }
}
