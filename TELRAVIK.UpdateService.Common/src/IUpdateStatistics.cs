namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Update Statistics Interface
    /// </summary>
    /// <remarks>
    /// Common interface that defines the contract for logging Update Service statistics.
    /// </remarks>
    public interface IUpdateStatistics
    {
        /// <summary>
        /// Records that an update was shown to the user.
        /// </summary>
        void LogDisplayedUpdate(string updateId, DisplayStatistics statistics);

        /// <summary>
        /// Records the download statistics for an update.
        /// </summary>
        void LogDownloadedUpdate(string updateId, DownloadStatistics statistics);

        /// <summary>
        /// Records the install statistics for an update.
        /// </summary>
        void LogInstalledUpdate(string updateId, InstallStatistics statistics);

        /// <summary>
        /// Records who started the first update check.
        /// </summary>
        void LogInitialCheckForUpdates(UpdateCheckInvokerType checkInvokerType);

        /// <summary>
        /// sysApiVersion is recorded together with whether the component is installed.
        /// </summary>
        void LogSystemApiVersion(bool isInstalled, string sysApiVersion);
    }
}
