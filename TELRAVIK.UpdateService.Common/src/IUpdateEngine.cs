using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// How CheckForUpdates uses cached results.
    /// </summary>
    public enum UpdateCheckCacheLoadMethod
    {
        /// <summary>
        /// The cache is ignored and a fresh check runs.
        /// </summary>
        DoNotLoadCache = 0,
        /// <summary>
        /// The cached session is restored as it was.
        /// </summary>
        LoadCacheAndRestore = 1,
        /// <summary>
        /// The cache is loaded and its updates are evaluated again.
        /// </summary>
        LoadCacheAndEvaluate = 2,
        AvoidLoadingFromCacheWhenPossible = DoNotLoadCache,
        CheckCacheFirst = LoadCacheAndEvaluate,
        DoNotLoad = DoNotLoadCache,
        ForceLoad = LoadCacheAndRestore,
        LoadCheckEvaluateApply = LoadCacheAndEvaluate,
        LoadFromCacheWhenPossible = LoadCacheAndEvaluate,
    }

    /// <summary>
    /// Update service's engine interface
    /// </summary>
    /// <remarks>
    /// The idea is that you call into the methods of this class as you proceed through the steps for an update process
    /// </remarks>
    public interface IUpdateEngine : IDisposable
    {
        /// <summary>
        /// loads all catalogs, compares the updates they contain to what's already installed, and discovers which ones
        /// are applicable to this system, and compatible with eachother.
        /// </summary>
        CheckForUpdatesResult CheckForUpdates(
            UpdateCheckCacheLoadMethod cacheLoadMethod,
            UpdateCheckInvokerType checkInvokerType,
            OptionsUpdateSearchType searchType,
            IProgress<ProgressStatus> progress,
            CancellationToken cancellationToken);

        /// <summary>
        /// Cancel the task CheckForUpdates() is executing, if possible.
        /// </summary>
        void CheckForUpdatesCanceled();

        /// <summary>
        /// Fires off a notification check.
        /// </summary>
        /// <param name="selectedUpdates">List of updates to search.</param>
        /// <param name="foundCriticalNotifications">Whether critical notifications were found</param>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters",
            Justification = "Used in the installer to push the result back up to the bootstrapper.")]
        bool EvaluateNotifications(IEnumerable<Update> selectedUpdates, out bool foundCriticalNotifications);

        /// <summary>
        /// returns all the updates Update Service knows about that are applicable to this system
        /// </summary>
        /// <remarks>
        /// You should call this after CheckForUpdates and when you have resorted to a "downloader" state
        /// </remarks>
        IEnumerable<Update> Updates { get; }

        /// <summary>
        /// Convenience method. Returns same as Update collection's Count property.
        /// </summary>
        /// <returns>Number of updates available.</returns>
        int UpdateCount { get; }

        /// <summary>
        /// Provides access to the Update object for any ID in the global update ID set
        /// </summary>
        /// <param name="updateId">Unique identifier for an Update object</param>
        Update GetUpdate(string updateId);

        /// <summary>
        /// Returns a device manager representing the OS and devices connected to this computer
        /// </summary>
        IDeviceManager DeviceInfo { get; }

        /// <summary>
        /// Provides access to the package source tracking class
        /// </summary>
        Interfaces.IPackageSource PackageSource { get; }

        /// <summary>
        /// Returns whether there are incompatible updates in the list (if so, the user should be displayed a UI with a link
        /// to help)
        /// </summary>
        bool FoundIncompatibleUpdates { get; }

        /// <summary>
        /// Provides the type of search performed by the last successful update check.
        /// </summary>
        OptionsUpdateSearchType LastSuccessfulCheckType { get; }

        /// <summary>
        /// Determines whether to show the toast UI (or not).
        /// </summary>
        ForceToastInfo ForceToastInfo { get; }

        /// <summary>
        /// Sets the updates as shown to the user. This allows the update service to tell
        /// the update server not to display these updates again.
        /// </summary>
        /// <param name="displayedInUI">
        /// A flag the update is getting displayed to the user.
        /// </param>
        void SetDisplayed(bool displayedInUI);

        /// <summary>
        /// Synchronously reports available updates to the UpdateService server.
        /// </summary>
        /// <param name="displayed">
        /// A flag the update is getting displayed to the user.
        /// </param>
        void ReportAvailableUpdates(bool displayed);

        /// <summary>
        /// Sets the known update state to install
        /// </summary>
        /// <param name="updateId">ID of the update</param>
        void SetInstall(string updateId);

        /// <summary>
        /// Call this when you've picked out the updates you want to download and install.
        /// This lets Update Service know it is safe to try to download and install them.
        /// </summary>
        void PrepareDownloadAndInstall();

        /// <summary>
        /// Tells the download plugins to download their items
        /// </summary>
        /// <remarks>
        /// Blocks until done.
        /// </remarks>
        void Download();

        /// <summary>
        /// Tells the download plugins to validate their items
        /// </summary>
        void Validate(bool preValidate);

        /// <summary>
        /// Tells the download plugins to uncompress their items
        /// </summary>
        void Uncompress();

        /// <summary>
        /// This method returns if a Update Service update exists with install true or null if not,
        /// </summary>
        /// <returns>
        /// true if a Update Service update exists with install true.
        /// null if not.
        /// </returns>
        Update FindBestSelfUpdate();

        /// <summary>
        /// This method sets the Update state of all other updates to Unselected (or Available in the case where they are "downloaded")
        /// which also causes all independent updates to be downloaded and/or installed.
        /// </summary>
        /// <returns>true if the UpdateService status is not Unselected, false if the Update Service status is in Unselected.</returns>
        bool SetInstallOnlyForUpdateServiceUpdate();

        /// <summary>
        /// Returns the Id of the Update Service to be used.
        /// </summary>
        /// <remarks>
        /// The selection criteria is the newest selected or else the newest available.
        /// </remarks>
        /// <returns>Id of the Update Service to be used.</returns>
        string FindSelfUpdateId();

        /// <summary>
        /// This method determines what updates are downloading and there progress.
        /// </summary>
        /// <returns>DownloadInformation populated with the current progress of running downloads</returns>
        DownloadInformation GatherDownloadInformation();

        /// <summary>
        /// This method determines what updates are validating and there progress.
        /// </summary>
        /// <returns>DownloadInformation populated with the current progress of running validations</returns>
        DownloadInformation GatherValidationInformation();

        /// <summary>
        /// This method determines what updates are uncompressing and there progress.
        /// </summary>
        /// <returns>DownloadInformation populated with the current progress of running downloads</returns>
        DownloadInformation GatherUncompressInformation();

        /// <summary>
        /// Before we start an install, we must tell all the installers what operation they need to perform.
        /// </summary>
        void StageInstall();

        /// <summary>
        /// Installs the staged updates; call it after StageInstall. interactive controls whether
        /// installer UI is shown.
        /// </summary>
        void Install(bool interactive);

        /// <summary>
        /// Common cleanup task to be performed after all installs are finished and we are done with our session.
        /// </summary>
        void CleanUpInstall();

        /// <summary>
        /// Tells whether the machine is rebooting or not.
        /// </summary>
        /// <returns>Whether app is rebooting</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool")]
        bool IsRebooting { get; }

        /// <summary>
        /// Tells whether one of the updates installed install has indicated the need to reboot to the engine.
        /// </summary>
        /// <returns>Whether machine needs to restart after installation is complete.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool")]
        bool NeedsReboot { get; }

        /// <summary>
        /// Attempts to activate packages installed in a previous session.
        /// </summary>
        void Activate();

        /// <summary>
        /// Attempts to activate packages we have in an internal list
        /// </summary>
        void ActivateSavedPackages();

        /// <summary>
        /// Gets or sets the last silent check date.
        /// </summary>
        /// <remarks>When a silent check is done, this should be the server time from the pipeline</remarks>
        DateTime LastSilentCheckDate { get; set; }

        /// <summary>
        /// Gets or sets the last check date.
        /// </summary>
        /// <remarks>When a check is done, this should be the server time from the pipeline</remarks>
        DateTime LastCheckDate { get; set; }

        /// <summary>
        /// Gets or sets the last date updates were processed.
        /// </summary>
        /// <remarks>Whenever the CheckForUpdates operation is complete, this will get the server time from the pipeline</remarks>
        DateTime LastUpdateDate { get; set; }

        /// <summary>
        /// Gets or sets the last new install date.
        /// </summary>
        /// <remarks>Whenever an install is begun, this will get the server time from the pipeline</remarks>
        DateTime LastNewInstallDate { get; set; }

        /// <summary>
        /// Resets the download state
        /// </summary>
        /// <param name="resetDownloadList">'Invalidates' updates that have already been downloaded and verified</param>
        /// <param name="resetInstallList">'Invalidates' updates that have not yet installed but have been selected</param>
        void ResetDownloads(bool resetDownloadList, bool resetInstallList);

        /// <summary>
        /// Common means to set the state machine to paused.
        /// </summary>
        void SetPaused();

        /// <summary>
        /// Cancels all active downloads and notification checks.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Cancels any catalog searches that are in progress
        /// </summary>
        void CancelCheck();

        /// <summary>
        /// The engine downloads all the "update" bits specified by user selection in the VersionSet object.
        /// </summary>
        /// <returns>Whether all operations are complete</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool")]
        bool IsFinishedDownloading();

        /// <summary>
        /// States how the downloading operation went.
        /// </summary>
        /// <returns>Whether the download ended in an error or not.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool")]
        bool IsErrorDownloading();

        /// <summary>
        /// States whether an error occurred we know is not retryable.
        /// </summary>
        /// <returns>Whether the error we received was non-recoverable by retrying.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool")]
        bool IsErrorDownloadingFatal();

        /// <summary>
        /// Flag which indicates the status of validation
        /// </summary>
        /// <returns>Whether everything has been validated or not</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool")]
        bool IsFinishedValidating();

        /// <summary>
        /// Resets internal state so that everything will be revalidated prior to installation
        /// </summary>
        void ResetValidation();

        /// <summary>
        /// Flag which indicates presence of validation errors
        /// </summary>
        /// <returns>Whether a error occurred or not</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool")]
        bool IsErrorValidating();

        /// <summary>
        /// Flag which indicates the status of uncompressing
        /// </summary>
        /// <returns>Whether everything has been extracted</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool")]
        bool IsFinishedUncompressing();

        /// <summary>
        /// Flag which indicates presence of uncompressing errors
        /// </summary>
        /// <returns>Whether a error occurred or not</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool")]
        bool IsErrorUncompressing();

        /// <summary>
        /// Determines if the Update Service needs updating.
        /// </summary>
        /// <returns>True if the Update Service needs to be updated; otherwise false.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool")]
        bool IsUpdateServiceUpdateAvailable();

        /// <summary>
        /// Enables the download plugins to log statistics or not
        /// </summary>
        /// <param name="forceDownloadStatisticLogging">Set to true to always log and false to log only on error.</param>
        void SetForceDownloadStatisticsLogging(bool forceDownloadStatisticLogging);

        /// <summary>
        /// Get suite folder that we should download installer files to.
        /// </summary>
        string SuiteFolder { get; }

        /// <summary>
        /// Tells whether there are any urgent updates that are ready to install.
        /// </summary>
        /// <returns>Whether there are urgent updates to install</returns>
        bool HasUrgentUpdatesToInstall();

        /// <summary>
        /// Tells whether there are any incomplete updates that we detected in the state machine
        /// that the user still needs to deal with.
        /// </summary>
        /// <returns>Whether there are incomplete updates to process</returns>
        bool HasIncompleteUpdates();

        /// <summary>
        /// Discards any updates in the paused state.
        /// </summary>
        /// <param name="discardSuite">Discard the suite folder and everything in it</param>
        void DiscardIncompleteUpdates( bool discardSuite );

        /// <summary>
        /// Discards any updates saved on file previously loaded by RestoreSavedSession from previous iteration of UpdateNow GUI.
        /// </summary>
        void DiscardSavedSession();

        /// <summary>
        /// Stages to save all updates that reached the downloaded state.
        /// </summary>
        void SaveIncompleteUpdates();

        /// <summary>
        /// Discards the updates that we saved the previous time around
        /// </summary>
        /// <param name="discardSuite">Discard the suite folder and everything in it</param>
        void DiscardSavedUpdates( bool discardSuite );

        /// <summary>
        /// Clears the suite folder path
        /// </summary>
        void ClearSuiteConfigInfo();

        /// <summary>
        /// Submit the state of updates we reached after install, for statistics and error logging.
        /// </summary>
        void SubmitReport();

        /// <summary>
        /// Saves the current engine state to disk
        /// </summary>
        void SaveUpdateServiceState();

        /// <summary>
        /// Deletes any saved Update Service state
        /// </summary>
        void DeleteUpdateServiceSavedState();

        /// <summary>
        /// This method tells if the mutex for the TELRAVIK Installer is active and checks if installer service is running.
        /// This can currently be used to keep Update Service from begin run when other processes are running.
        /// </summary>
        /// <returns>Whether the TELRAVIK installer is active</returns>
        bool CanAcquireNIInstallerMutex();

        /// <summary>
        /// Tells whether any downloaded updates are ready to install in the current session.
        /// </summary>
        /// <returns>Whether there are any updates ready to install</returns>
        bool AreUpdatesReadyForInstall();

        /// <summary>
        /// This method return true if Update Service or any update is already installed and false if not.
        /// </summary>
        /// <returns>
        /// true if Update Service or any update is already installed
        /// false if no Update Service or update is installed
        /// </returns>
        bool HasUpdateInstalled();

        /// <summary>
        /// Gets the serial number manager object
        /// </summary>
        ISerialNumberManager SerialNumberManager { get; }

        /// <summary>
        /// Gets the context.
        /// </summary>
        IContext Context { get; }

        /// <summary>
        /// Gets the report.
        /// </summary>
        IReport Report { get; }

        /// <summary>
        /// Gets the logger.
        /// </summary>
        ILogger Logger { get; }

        /// <summary>
        /// Gets the config.
        /// </summary>
        IUpdateConfig Config { get; }

        /// <summary>
        /// Gets the access mode.
        /// </summary>
        IUpdateServiceAccessMode AccessMode { get; }

        /// <summary>
        /// Gets the options.
        /// </summary>
        IUpdateOptions Options { get; }

        /// <summary>
        /// Gets the installed software info.
        /// </summary>
        IInstalledSoftwareInfo InstalledSoftwareInfo { get; }

        /// <summary>
        /// Gets the notification manager.
        /// </summary>
        INotifyManager NotifyManager { get; }

        /// <summary>
        /// Gets the rules engine.
        /// </summary>
        IRulesEngineManager RulesEngine { get; }

        /// <summary>
        /// Gets the registry utils.
        /// </summary>
        IRegistryUtils RegistryUtils { get; }

        /// <summary>
        /// Gets the pipeline.
        /// </summary>
        IWebPipeline Pipeline { get; }

        /// <summary>
        /// Gets the resource utils.
        /// </summary>
        IResourceUtils ResourceUtils { get; }

        /// <summary>
        /// Gets the progress report
        /// </summary>
        IProgressReport ProgressReport { get; }

        /// <summary>
        /// Gets the status of the last error while downloading
        /// </summary>
        DownloadStatus DownloadErrorStatus { get; }

        /// <summary>
        /// Returns true if the engine is working on something.
        /// </summary>
        bool IsBusy { get; }
    }
}
