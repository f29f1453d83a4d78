/*
 * Works out, once per instance, how far the update service may act by combining the mode from
 * niLmClient with an AccessMode registry value and then the UAC and elevation state. The Lazy
 * field runs LoadAccessMode on the first read of AccessMode or IsEnabled and keeps that result,
 * while IsTriggerEnabled reads the registry on every call.
 */
using System;
using System.Runtime.CompilerServices;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Simple class to check our current access mode
    /// </summary>
    public class UpdateServiceAccessMode : IUpdateServiceAccessMode
    {
        private Lazy<AccessMode> accessMode;

        private ILogger logger;
        private INiLmClient niLmClient;
        private IRegistryUtils regUtils;

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="niLmClient"></param>
        /// <param name="regUtils"></param>
        public UpdateServiceAccessMode(ILogger logger, INiLmClient niLmClient, IRegistryUtils regUtils)
        {
            this.logger = logger;
            this.niLmClient = niLmClient;
            this.regUtils = regUtils;
            // Nothing is read from niLmClient or the registry until AccessMode is first read.
            accessMode = new Lazy<AccessMode>(LoadAccessMode);
        }

        /// <summary>
        /// Checks for AccessMode != AccessMode.FullyDisabled
        /// </summary>
        /// <returns></returns>
        public bool IsEnabled()
        {
            // UacDisabled, InformationalOnly and CriticalEnabled all count as enabled; only
            // FullyDisabled returns false.
            return AccessMode != AccessMode.FullyDisabled;
        }

        /// <summary>
        /// Caching the first result from LoadAccessMode so that we are internally consistent if the environment changes
        /// </summary>
        public AccessMode AccessMode
        {
            get
            {
                return accessMode.Value;
            }
        }

        /// <summary>
        /// Indicates whether triggered execution is enabled.
        /// </summary>
        public bool IsTriggerEnabled
        {
            get
            {
                // Only the exact string 0, which is also the fallback for a missing value, enables
                // triggering; any other stored text, such as 1, disables it.
                return regUtils.GetRegistryKey(true, RegistryUtils.USRegKey.UpdateServiceRootKey, "DisableTriggeredExecution", "0") == "0";
            }
        }

        private AccessMode LoadAccessMode()
        {
            //Checking if LM is set to FullyDisabled, because that overrides the registry setting.
            AccessMode lmAccessMode = niLmClient.IsUpdateServiceAllowed();
            logger.Log("UpdateServiceAccessMode.LoadAccessMode", FormattableString.Invariant($"NILM indicated {lmAccessMode}"));

            AccessMode regAccessMode = AccessMode.FullyEnabled;
            string regAccessModeString = regUtils.GetRegistryKey(true, RegistryUtils.USRegKey.UpdateServiceRootKey, "AccessMode", string.Empty);
            // A missing or empty value keeps FullyEnabled; parsing ignores case, and text that
            // does not parse also falls back to FullyEnabled after being logged.
            if (!string.IsNullOrEmpty(regAccessModeString) && !Enum.TryParse(regAccessModeString, true, out regAccessMode))
            {
                //Parsing failed, default to AccessMode.FullyEnabled
                regAccessMode = AccessMode.FullyEnabled;
                logger.Log("UpdateServiceAccessMode.LoadAccessMode", FormattableString.Invariant($"Unable to parse registry-specified access mode '{regAccessModeString}'"));
            }

            logger.Log("UpdateServiceAccessMode.LoadAccessMode", FormattableString.Invariant($"Registry indicated {regAccessMode}"));

            AccessMode result;
            // The more restrictive of the two sources wins, in the order FullyDisabled,
            // InformationalOnly, CriticalEnabled, FullyEnabled; e.g. niLmClient CriticalEnabled
            // with registry InformationalOnly gives InformationalOnly.
            if (lmAccessMode == AccessMode.FullyDisabled || regAccessMode == AccessMode.FullyDisabled)
            {
                result = AccessMode.FullyDisabled;
                logger.Log("UpdateServiceAccessMode.LoadAccessMode", "Update Service is disabled.");
            }
            else if (lmAccessMode == AccessMode.InformationalOnly || regAccessMode == AccessMode.InformationalOnly)
            {
                result = AccessMode.InformationalOnly;
                logger.Log("UpdateServiceAccessMode.LoadAccessMode", "All updates appear as informational only.");
            }
            else if (lmAccessMode == AccessMode.CriticalEnabled || regAccessMode == AccessMode.CriticalEnabled)
            {
                result = AccessMode.CriticalEnabled;
                logger.Log("UpdateServiceAccessMode.LoadAccessMode", "Only critical updates allowed. Upgrades and Service Packs are displayed as informational only.");
            }
            else
            {
                result = AccessMode.FullyEnabled;
                logger.Log("UpdateServiceAccessMode.LoadAccessMode", "Update Service is enabled.");
            }

            // FullyDisabled is kept as it is; any other result, even FullyEnabled, becomes
            // UacDisabled when UAC is off and the process is not elevated.
            if (result != AccessMode.FullyDisabled)
            {
                if (!OSUtils.IsUacEnabled(regUtils) && !OSUtils.IsElevated())
                {
                    result = AccessMode.UacDisabled;
                    logger.Log("UpdateServiceAccessMode.LoadAccessMode", "UAC is disabled and user is not elevated. All updates appear as informational only.");
                }
            }

            return result;
        }
    }
}
