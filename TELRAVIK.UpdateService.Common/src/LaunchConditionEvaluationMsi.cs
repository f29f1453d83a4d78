using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// This class manages the path and version for the launch condition MSI.
    /// </summary>
    public class LaunchConditionEvaluationMsi
    {
        #region Private Members

        /// <summary>
        /// Both the read path and the cached path use this file name; only the directory differs.
        /// </summary>
        private static string MsiFileName = "niMetaUtils.msm";

        private IContext context;

        #endregion Private Members

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="LaunchConditionEvaluationMsi"/> class.
        /// </summary>
        /// <param name="context">Context in which the instance executes in the UpdateService.</param>
        public LaunchConditionEvaluationMsi(IContext context)
        {
            RefUtils.Validate(context, nameof(context));
            this.context = context;
        }

        #endregion Construction

        #region Public Properties

        /// <summary>
        /// Gets the path to the msi file to install the initial launch conditions version.
        /// </summary>
        /// <value>The path.</value>
        public string MsiPath
        {
            get
            {
                return Path.Combine(ReadPath, MsiFileName);
            }
        }

        /// <summary>
        /// Gets the cached path to the msi file that was successfulling installed the latest initial launch conditions.
        /// </summary>
        /// <value>The cached path.</value>
        public string CachedMsiPath
        {
            get
            {
                return Path.Combine(WritePath, MsiFileName);
            }
        }

        /// <summary>
        /// The configured directory wins only when the config version is strictly newer than the
        /// registry version and the configured path is non-empty. The config version counts only
        /// while the cached MSI exists. Otherwise the registry directory is used. With neither
        /// source, this is empty and MsiPath becomes the bare file name.
        /// </summary>
        private string ReadPath
        {
            get
            {
                var regVersion = GetVersionFromRegistry();
                if (GetVersionFromConfig() > regVersion)
                {
                    if (context.Config != null)
                    {
                        string path = context.Config.GetString("Options", "LaunchConditionsDir", string.Empty, false);
                        if (!string.IsNullOrEmpty(path))
                        {
                            return path;
                        }
                    }
                }

                if (context.Registry != null)
                {
                    return context.Registry.GetRegistryKey(true, RegistryUtils.USRegKey.UpdateService,
                                                           "LaunchConditionsDir", null) ?? string.Empty;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the installation path for writes to cache the successfull installation of the initial launch condititions..
        /// </summary>
        /// <value>The cached path.</value>
        public string WritePath
        {
            get
            {
                // Reading this has a side effect. When the config holds no directory, the
                // context's default folder is written to the config, so later reads find it there.
                // ReadPath can trigger this too, through IsCachedMsiPathValid.
                string path = string.Empty;
                if (context.Config != null)
                {
                    path = context.Config.GetString("Options", "LaunchConditionsDir", string.Empty, false);
                }

                if (string.IsNullOrEmpty(path))
                {
                    path = context.LaunchConditionsFolder;
                    if (context.Config != null)
                    {
                        context.Config.SetObject("Options", "LaunchConditionsDir", path);
                    }
                }

                return path;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the path to the init launch condtitions version is valid.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Always return false if there is an exception checking the path. The exception will be logged and reported.")]
        public bool IsCachedMsiPathValid
        {
            get
            {
                try
                {
                    if (File.Exists(CachedMsiPath))
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    // Any exception while checking the file is reported but not rethrown, and the
                    // property returns false.
                    Record.ReportError(context.Report, ErrorCode.LaunchConditionMsi_PathError, "LaunchConditionEvaluationMsi.IsCachedMsiPathValid", false, null, "An exception was thrown when attempting to detect if the cached MSI path is valid.");
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets the version of the initial launch condition MSI package.
        /// </summary>
        /// <value>The version.</value>
        public AstVersion Version
        {
            get
            {
                // The higher of the two versions wins. The config version is empty unless the
                // cached MSI file exists.
                var regVersion = GetVersionFromRegistry();
                var configVersion = GetVersionFromConfig();
                return regVersion > configVersion ? regVersion : configVersion;
            }

            set
            {
                if (context.Config != null)
                {
                    // Null removes the stored value instead of writing an empty string. Without a
                    // config the setter does nothing, and the registry version is never changed
                    // here.
                    if (value != null)
                    {
                        context.Config.SetObject("Options", "LaunchConditionsVersion", value.ToString());
                    }
                    else
                    {
                        context.Config.RemoveObject("Options", "LaunchConditionsVersion");
                    }
                }
            }
        }

        private AstVersion GetVersionFromRegistry()
        {
            string versionString = string.Empty;
            if (context.Registry != null)
            {
                versionString = context.Registry.GetRegistryKey(true, RegistryUtils.USRegKey.UpdateService,
                                                                "LaunchConditionsVersion", string.Empty);
            }
            return VersionUtils.ConvertToVersion(versionString, false);
        }

        private AstVersion GetVersionFromConfig()
        {
            string versionString = string.Empty;
            // The cached-file check gates the config version, so a version recorded without its
            // MSI on disk is treated as empty.
            if (context.Config != null && this.IsCachedMsiPathValid)
            {
                versionString = context.Config.GetString("Options", "LaunchConditionsVersion", string.Empty, false);
            }
            return VersionUtils.ConvertToVersion(versionString, false);
        }

        #endregion Public Properties
    }
}
