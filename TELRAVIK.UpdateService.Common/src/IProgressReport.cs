/*
 * Defines the progress display modes, the status steps, and the interface for item progress.
 * Callers set ItemCount and CurrentItem, switch the display with ChangeMode, read it back from
 * CurrentMode, and report a percentage for each item id.
 */
namespace TELRAVIK.UpdateService.Common
{
    public enum ProgressMode
    {
        None,

        Marquee,

        IndividualProgress,

        HideAll,
        /// <summary>
        /// None, Marquee, IndividualProgress and HideAll take 0 to 3 implicitly, so
        /// ResetProgressBar continues the sequence at 4.
        /// </summary>
        ResetProgressBar = 4,
        Continuous = 5,
    }

    public enum ProgressStatus
    {
        CollectingInformation = 0,

        CheckingForUpdates,

        ProcessingResults,

        CheckingNotifications,

        InitializingDownload,

        ValidatingUpdates,

        UncompressingUpdates,

        StagingInstall,

        InstallingUpdates,

        Canceling,
        /// <summary>
        /// The first ten members count 0 to 9 implicitly, ending with Canceling at 9. From here
        /// every number is explicit, so the later members are new values rather than aliases; for
        /// example, CheckingForNotifications (12) differs from CheckingNotifications (3).
        /// </summary>
        CheckForNotifications = 10,
        CheckForUpdates1 = 11,
        CheckingForNotifications = 12,
        CheckingForUpdates_CheckingWeb = 13,
        CheckingForUpdates_CollectingInformation = 14,
        CheckingForUpdates_ProcessingResults = 15,
        DownloadCatalog = 16,
        DownloadingUpdatePackages = 17,
        Downloading_Initializing = 18,
        Downloading_Uncompressing = 19,
        Downloading_Validating = 20,
        ExtractingUpdatePackages = 21,
        InstallProgress_InstallingUpdates = 22,
        InstallProgress_StagingInstall = 23,
        PipelinePing = 24,
        ProgressStatus_Canceling = 25,
        Shutdown = 26,
        ValidatingUpdatePackages = 27,
    }

    /// <summary>
    /// Update Service's method of showing progress on all items.
    /// </summary>
    public interface IProgressReport
    {
        int ItemCount { get; set; }

        int CurrentItem { get; set; }

        ProgressMode CurrentMode { get; }

        void ChangeMode(ProgressMode mode);

        void ReportProgress(string itemId, int percentDone);
    }
}
