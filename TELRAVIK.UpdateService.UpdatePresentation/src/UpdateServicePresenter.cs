namespace TELRAVIK.UpdateService.UpdatePresentation
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Common;

    /// <summary>
    /// Used by <see cref="IUpdateServiceView"/> objects to interact with static or interactive
    /// information about updates.
    /// </summary>
    public class UpdateServicePresenter :
        AstDisposable, IUpdateServicePresenter
    {
        /// <summary>
        /// The maximum number of retries allowed while downloading.
        /// </summary>
        private const int DownloadRetryLimit = 3;

        /// <summary>
        /// Used to sequence all the downloading, validating, uncompressing, and installing
        /// workers.
        /// </summary>
        private WorkerSequence downloadSequence;

        /// <summary>
        /// Used to sequence all the installing workers.
        /// </summary>
        private WorkerSequence installSequence;

        /// <summary>
        /// Used to wait for the cancelled sequences to stop.
        /// </summary>
        private BackgroundWorker waitWorker;

        /// <summary>
        /// The number of consecutive failures during an active download attempt.
        /// </summary>
        private int downloadRetryCount;

        /// <summary>
        /// Lock install after we pass the UAC wizard (if needed) and before we call the UAC
        /// wizard. That way a user can't click Install more than once (which would screw things
        /// up).
        /// </summary>
        private bool installLocked;

        /// <summary>
        /// When stopping the workers, whether to close once they are stopped. In this case, the
        /// worker is not cancelled. This is to handle the case where downloading completes while
        /// we are displaying the "do you want to continue?" prompt.
        /// </summary>
        private bool closeAfterStoppingWorkers;

        /// <summary>
        /// The total download size of the updates to install. This includes the total download size of all self-updates if there is one.
        /// </summary>
        private ulong totalSizeOfInstallingUpdates;

        /// <summary>
        /// Whether we are exiting because of UAC.
        /// </summary>
        private bool exitingForUac;

        /// <summary>
        /// Whether we are exiting because of reboot or a reboot was required.
        /// </summary>
        private bool exitingForReboot;

        /// <summary>
        /// Whether check for updates has been performed at least once.
        /// </summary>
        private bool checkForUpdatesPerformed;

        /// <summary>
        /// Whether to show exit with urgent updates dialog.
        /// </summary>
        private bool showExitWithUrgentsDialog;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateServicePresenter" /> class with a
        /// default view.
        /// </summary>
        /// <param name="engine">The update engine.</param>
        /// <param name="commandLine">The command-line args.</param>
        /// <param name="checker">The background checker.</param>
        /// <param name="singleInstance">
        /// The mechanism of maintaining single instance.
        /// </param>
        public UpdateServicePresenter(
            IUpdateEngine engine, ICommandLine commandLine, IBackgroundChecker checker, SingleInstance singleInstance)
        {
            this.Construct(engine, commandLine, checker, singleInstance);
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateServicePresenter" /> class with a
        /// specific view.
        /// </summary>
        /// <param name="engine">The update engine.</param>
        /// <param name="commandLine">The command-line args.</param>
        /// <param name="checker">The background checker.</param>
        /// <param name="view">The associated view.</param>
        /// <param name="singleInstance">
        /// The mechanism of maintaining single instance.
        /// </param>
        public UpdateServicePresenter(
            IUpdateEngine engine, ICommandLine commandLine, IBackgroundChecker checker, IUpdateServiceView view, SingleInstance singleInstance)
        {
            this.Construct(engine, commandLine, checker, singleInstance);
            this.View = view;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="UpdateServicePresenter" /> class from
        /// being created.
        /// </summary>
        protected UpdateServicePresenter()
        {
        }

        /// <summary>
        /// Gets or sets the update engine.
        /// </summary>
        public IUpdateEngine Engine { get; set; }

        /// <summary>
        /// Gets the background checker.
        /// </summary>
        public IBackgroundChecker BackgroundChecker { get; protected set; }

        /// <summary>
        /// Gets or sets the presenter for the status page.
        /// </summary>
        public IListOfUpdatesPagePresenter ListOfUpdatesPresenter { get; set; }

        /// <summary>
        /// Gets a value indicating whether the installation has started.
        /// </summary>
        public bool InstallationStarted { get; protected set; }

        /// <summary>
        /// Gets the mechanism of maintaining single instance.
        /// </summary>
        public SingleInstance SingleInstance { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether the updates should install without the user
        /// manually clicking the Install button.
        /// </summary>
        public bool AutoUpdate { get; set; }

        /// <summary>
        /// Gets or sets the view that owns this presenter.
        /// </summary>
        public IUpdateServiceView View { get; set; }

        /// <summary>
        /// Gets or sets the exception that caused the last error (if any).
        /// </summary>
        public UpdateServiceException Exception { get; set; }

        /// <summary>
        /// Gets the path to the EXE that should be launched to start a new instance. Protected for
        /// mocking.
        /// </summary>
        protected virtual string PathToLaunchNewInstance
        {
            get
            {
                return this.Engine.Context.CurrentUpdateServiceExe;
            }
        }

        /// <summary>
        /// Gets the pass-through args that belong on the Update Service command line
        /// </summary>
        public string PassThroughArgs
        {
            get
            {
                // The process command line is parsed again on every read. The result therefore
                // always reflects the launch arguments plus the current hidden-updates flag and
                // last check type.
                var commandLine = new CommandLine();
                commandLine.Parse(Environment.GetCommandLineArgs());
                string argsWithPassThrough = commandLine.PassThroughArgs;
                if (Engine.Context.ShowHiddenUpdates)
                {
                    // A leading space separates the flag from earlier arguments. For a drivers
                    // check, CheckForAllArgument is appended as it stands.
                    argsWithPassThrough += " -showHiddenUpdates";
                }

                if (Engine.LastSuccessfulCheckType == OptionsUpdateSearchType.Drivers
                    || Engine.LastSuccessfulCheckType == OptionsUpdateSearchType.DriversAndInstalled)
                {
                    argsWithPassThrough += CommandLine.CheckForAllArgument;
                }

                return argsWithPassThrough;
            }
        }

        /// <summary>
        /// Constructs the object.
        /// </summary>
        /// <param name="engine">The update engine.</param>
        /// <param name="commandLine">The command-line args.</param>
        /// <param name="checker">The background checker.</param>
        /// <param name="singleInstance">The mechanism of maintaining single instance.</param>
        public void Construct(
            IUpdateEngine engine, ICommandLine commandLine, IBackgroundChecker checker, SingleInstance singleInstance)
        {
            this.Engine = engine;
            this.BackgroundChecker = checker;
            // A null command line means no updates start out checked.
            this.ListOfUpdatesPresenter = new ListOfUpdatesPagePresenter(this, commandLine != null ? commandLine.InitiallyCheckedIds : Enumerable.Empty<string>());
            this.AutoUpdate = false;
            this.SingleInstance = singleInstance;
        }

        /// <summary>
        /// Initializes the presenter. Protected for mocking.
        /// </summary>
        protected void Initialize()
        {
            // The order of SetupWorker calls is the run order: prevalidate, download, validate,
            // extract. Only the download step gets a retry callback, and only prevalidation gets
            // its own finished handler.
            this.downloadSequence = new WorkerSequence(this, this.DownloadFinished, this.Engine.Logger, this.Engine.Report);

            this.downloadSequence.SetupWorker(
                "PreValidate Updates",
                ProgressStatus.ValidatingUpdatePackages,
                ErrorCode.ValidateFailed,
                this.PreValidateUpdates,
                this.PreValidateUpdatesFinished,
                this.ValidateProgressChanged,
                null);

            this.downloadSequence.SetupWorker(
                "Download Updates",
                ProgressStatus.DownloadingUpdatePackages,
                ErrorCode.DownloadFailed,
                this.DownloadUpdates,
                null,
                this.DownloadProgressChanged,
                this.RetryDownload);

            this.downloadSequence.SetupWorker(
                "Validate Updates",
                ProgressStatus.ValidatingUpdatePackages,
                ErrorCode.ValidateFailed,
                this.ValidateUpdates,
                null,
                this.ValidateProgressChanged,
                null);

            this.downloadSequence.SetupWorker(
                "Extract Updates",
                ProgressStatus.ExtractingUpdatePackages,
                ErrorCode.DecompressFailed,
                this.UncompressUpdates,
                null,
                this.UncompressProgressChanged,
                null);

            // The install sequence stages and then installs. DownloadFinished starts it only after
            // a clean download sequence.
            this.installSequence = new WorkerSequence(this, this.InstallFinished, this.Engine.Logger, this.Engine.Report);

            this.installSequence.SetupWorker(
                "Stage Install",
                ProgressStatus.StagingInstall,
                ErrorCode.StageInstallFailed,
                this.StageInstall,
                null,
                null,
                null);

            this.installSequence.SetupWorker(
                "Install Updates",
                ProgressStatus.InstallingUpdates,
                ErrorCode.InstallFailed,
                this.InstallUpdates,
                null,
                null,
                null);

            // Wait worker.
            this.waitWorker = new BackgroundWorker();
            this.waitWorker.DoWork += this.BusyWait;
            this.waitWorker.RunWorkerCompleted += this.BusyWaitCompleted;
            this.waitWorker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Disposes of the members.
        /// </summary>
        protected override void DisposeMembers()
        {
            base.DisposeMembers();
            Dispose(this.downloadSequence);
            Dispose(this.installSequence);
            Dispose(this.waitWorker);
        }

        /// <summary>
        /// Enables the resume buttons if the background worker is not cancelled. That means the
        /// user should be able to click Resume.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void BusyWaitCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                this.View.SetResumeButtonsEnabled(true);
            }
        }

        /// <summary>
        /// Call inside a BackgroundWorker to busy wait while a download worker is busy doing
        /// something.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void BusyWait(object sender, DoWorkEventArgs e)
        {
            if ((WaitWorkerAction)e.Argument == WaitWorkerAction.WaitForWorkers)
            {
                // Polls every 100 ms until neither sequence is busy. Any other argument returns at
                // once.
                while (this.downloadSequence.IsBusy || this.installSequence.IsBusy)
                {
                    UIUtils.ThreadSleep(100);
                }
            }
        }

        /// <summary>
        /// Checks for updates with the last search type used
        /// </summary>
        /// <param name="cancellationToken">Token to use to cancel check for updates</param>
        /// <returns>
        /// Returns the Task object associated with the long running operation.
        /// </returns>
        public Task CheckForUpdates(CancellationToken cancellationToken)
        {
            // The Installed variants are reduced to their base type: SoftwareAndInstalled becomes
            // Software and DriversAndInstalled becomes Drivers. The other types pass through
            // unchanged.
            var searchType = this.Engine.LastSuccessfulCheckType;

            // We really don't want to search for software and installed so remove installed.
            // no other search types involve installed so examing this only
            if (searchType == OptionsUpdateSearchType.SoftwareAndInstalled)
            {
                searchType = OptionsUpdateSearchType.Software;
            }
            else if (searchType == OptionsUpdateSearchType.DriversAndInstalled)
            {
                searchType = OptionsUpdateSearchType.Drivers;
            }

            return this.CheckForUpdates(cancellationToken, searchType);
        }

        /// <summary>
        /// Checks for updates, then displays the list of updates.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token that can be used to cancel checking for updates before it is completed.</param>
        /// <param name="searchType">Enum indicating which types of updates to look for (software, driver or both)</param>
        /// <param name="startupType">
        /// Whether checking for updates is part of starting the Update Service (affects help URL).
        /// </param>
        /// <returns>
        /// Returns the Task object associated with the long running operation.
        /// </returns>
        public async Task CheckForUpdates(
            CancellationToken cancellationToken,
            OptionsUpdateSearchType searchType,
            StartupCheckType startupType = StartupCheckType.Yes)
        {
            if (!this.checkForUpdatesPerformed)
            {
                // On the first check, only Preferences is enabled, and only when the process is
                // elevated.
                var uiElementsToEnable = OSUtils.IsElevated() ? UIElements.Preferences : UIElements.None;
                this.EnableUIElements(uiElementsToEnable);

                if (!this.ListOfUpdatesPresenter.AreUpdatesDisplayed())
                {
                    this.HideListOfUpdates();
                }

                // The first check shows a non-modal marquee. Later checks show it modal.
                this.ShowProgressView(true, false);
                this.ShowProgressColumn(false);
            }
            else
            {
                // progress dialog styles so search progress is displayed like unintialized search
                this.ShowProgressView(true, true);
            }

            this.View.CheckForUpdatesStarted(searchType);

            UserNotificationType userNotification = this.View.CurrentlyDisplayedUserNotification;
            // A self-update-available notice is kept visible across checks; every other
            // notification is hidden.
            if (userNotification != UserNotificationType.None && userNotification != UserNotificationType.SelfUpdateAvailable)
            {
                this.HideUserNotification();
            }

            // StartupCheckType.No skips the engine query but still hides the progress view and
            // shows whatever updates are already loaded.
            if (startupType != StartupCheckType.No)
            {
                try
                {
                    // Progress<T> captures the synchronization context it is created on. When this
                    // method runs on the UI thread, progress callbacks from the Task.Run thread
                    // are posted back to it.
                    IProgress<ProgressStatus> progress = new Progress<ProgressStatus>(
                        p =>
                        {
                            this.UpdateProgressText(p);
                        });
                    // A preflight-only start may reuse cached results. Every other start avoids
                    // the cache where possible.
                    UpdateCheckCacheLoadMethod cacheLoadMethod = (startupType == StartupCheckType.PreflightOnly) ? UpdateCheckCacheLoadMethod.LoadFromCacheWhenPossible : UpdateCheckCacheLoadMethod.AvoidLoadingFromCacheWhenPossible;
                    CheckForUpdatesResult result = await Task.Run(
                            () => this.Engine.CheckForUpdates(cacheLoadMethod, UpdateCheckInvokerType.UIInteractiveCheck, searchType, progress, cancellationToken));
                    if (result == CheckForUpdatesResult.PartialSuccess_MissingSecondarySource)
                    {
                        this.Exception = new UpdateServiceNonFatalException(ErrorType.PartialUpdateSearchWarning, $"Checking for {searchType} partially succeeded");
                    }
                    else if (result == CheckForUpdatesResult.PartialSuccess_UpdateRequired)
                    {
                        this.Exception = new UpdateServiceNonFatalException(ErrorType.PartialFeedSuccess_UpdateRequired, $"Checking for {searchType} partially succeeded. A new version of TELRAVIK Package Manager is required to process package updates.");
                    }
                }
                catch (OperationCanceledException)
                {
                    // Do not report an error, we are simply waiting on a cancellation to complete
                }
                catch (UpdateServiceException e)
                {
                    this.Exception = e;
                }
                catch (Exception e)
                {
                    this.Exception = new UpdateServiceException(e, ErrorType.UpdateSearchFailed, "Checking for {0} updates failed", searchType.ToString());
                }
            }

            // Any recorded exception, including the non-fatal partial-success ones, leaves the
            // flag false. The next check then repeats the first-check UI setup.
            this.checkForUpdatesPerformed = this.Exception == null;

            // Only fatal errors replace the list with the error display. Non-fatal ones stay set
            // and are shown by RefreshListOfUpdates through ShowLoadedUpdates.
            if (this.Exception != null && this.Exception.Fatal)
            {
                this.DisplayError();
            }
            else
            {
                this.HideProgressView();
                this.ShowLoadedUpdates();
            }
        }

        /// <summary>
        /// Updates update service
        /// </summary>
        public void UpdateUpdateService()
        {
            // save selection for any updates in case we are elevating
            var selectedUpdateIds = new List<string>();

            foreach (var update in this.ListOfUpdatesPresenter.GetCheckedUpdates(false))
            {
                selectedUpdateIds.Add(update.Id);
            }

            // The selection is saved before any elevation, so the elevated instance can restore
            // it.
            SessionData.SetSelectedUpdates(this.Engine.Config, selectedUpdateIds);

            // By default, the update service will install every update in the lexicon
            if (OSUtils.IsElevated())
            {
                // When elevated, everything is unchecked and only the self-update is installed.
                if (this.Engine.SetInstallOnlyForUpdateServiceUpdate())
                {
                    // Keep selected UpdateService and remove every other selection
                    this.ListOfUpdatesPresenter.UncheckAllUpdates();
                    this.ListOfUpdatesPresenter.ShowUpdateServiceUpdateInList();

                    // Pop the progress dialog if it is even showing up
                    this.StartDownloading();
                }
                else
                {
                    this.DisplaySelfUpdateError(ErrorCode.UpdateSelfFailedNoUpdateFound);
                }
            }
            else
            {
                if (!this.installLocked)
                {
                    // The lock is taken before elevating, so repeated clicks are ignored. It is
                    // released only when no self-update is found or the launch fails; on success
                    // this instance closes.
                    this.installLocked = true;
                    string updateServiceUpdateId = this.Engine.FindSelfUpdateId();

                    // We should have already checked for this when we weren't elevated, but do it again just to be safe
                    if (string.IsNullOrEmpty(updateServiceUpdateId))
                    {
                        this.installLocked = false;
                        this.DisplaySelfUpdateError(ErrorCode.UpdateSelfFailedNoUpdateFoundWhenNotElevated);
                    }
                    else
                    {
                        // Example: a self-update id of X gives "/autoSelfUpdate X" followed by the
                        // pass-through arguments.
                        string arguments = StringUtils.FormatInvariant("/autoSelfUpdate {0}", updateServiceUpdateId) + this.PassThroughArgs;
                        var resultCode = this.ElevateUpdateService(arguments);

                        if (resultCode == -1)
                        {
                            this.installLocked = false;
                            // The launch failed, so the saved selection is cleared to match a
                            // download that never started.
                            SessionData.ClearSelectedUpdates(this.Engine.Config); // reset selected state since the download didn't start
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Displays a generic message to the user saying there is a problem with the Update service
        /// </summary>
        /// <param name="errorCode">The error code associated with the failure</param>
        private void DisplaySelfUpdateError(ErrorCode errorCode)
        {
            const string ErrorText = "Failed to locate update for Update Service in list of updates.";
            Record.ReportError(this.Engine.Report, errorCode, "UpdateUpdateService", true, null, ErrorText);
            this.Exception = new UpdateServiceNonFatalException(ErrorType.UpdateSelfFailed, ErrorText);
            this.DisplayError();
        }

        /// <summary>
        /// Elevates UpdateService to accomplish something.
        /// </summary>
        /// <param name="arguments">The arguments for UpdateService launched in elevated mode.</param>
        /// <returns>Process exit code or -1 if process failed to run.</returns>
        public int ElevateUpdateService(string arguments)
        {
            return this.ElevateUpdateService(arguments, true);
        }

        /// <summary>
        /// Elevates UpdateService to accomplish something.
        /// </summary>
        /// <param name="arguments">The arguments for UpdateService launched in elevated mode.</param>
        /// <param name="commitPluginCacheToDisk">Whether to save the data stored in the plugin caches (DFES, NIPM, etc) to disk.</param>
        /// <returns>Process exit code or -1 if process failed to run.</returns>
        private int ElevateUpdateService(string arguments, bool commitPluginCacheToDisk)
        {
            // -1 means the elevated process could not be run. Every other exit code counts as a
            // successful hand-off.
            var processExitCode = -1;

            // have to grey out UI elements for the time between when we elevate
            // but before the user exits - helpful on Vista, no other OS b/c
            // there is an annoying delay transferring between processes
            this.View.SaveWindowLayout();
            this.View.SetUIEnabled(false);
            if (commitPluginCacheToDisk)
            {
                // State is saved before launching so the elevated instance has it available. If
                // the launch fails, it is deleted again below so no saved state is left behind.
                this.Engine.SaveUpdateServiceState();
            }

            try
            {
                // launch server in elevated mode
                ILaunchProcess launchProcess = new LaunchProcess();
                string pathToUse = this.Engine.Context.CurrentUpdateServiceExe;
                // Every elevated launch is prefixed with /uacRelaunch before the caller's
                // arguments.
                arguments = "/uacRelaunch " + arguments;
                this.Engine.Logger.Log("UpdateServicePresenter.ElevateUpdateService", "Calling new instance of Update Service to elevate. Command-line:");
                this.Engine.Logger.LogInfo("        " + pathToUse + " " + arguments);
                processExitCode = launchProcess.Launch(pathToUse, arguments, false, true, true, true);
            }
            catch (Exception e)
            {
                Record.ReportError(this.Engine.Report, ErrorCode.UACElevateFailed, "UpdateServicePresenter.ElevateUpdateService", false, e, "An exception occurred while trying to elevate Update Service");
                processExitCode = -1;
            }

            // After a successful hand-off this instance closes. exitingForUac makes BeforeClose
            // skip the incomplete-update and urgent-update prompts.
            if (processExitCode != -1)
            {
                this.exitingForUac = true;
                this.Close();
            }
            else
            {
                if (commitPluginCacheToDisk)
                {
                    this.Engine.DeleteUpdateServiceSavedState();
                }

                this.View.SetUIEnabled(true);
            }

            return processExitCode;
        }

        /// <summary>
        /// Auto download the updates with the indicated id
        /// </summary>
        /// <param name="updateIds">The ids of the updates which to install</param>
        public void AutoDownloadUpdates(IEnumerable<string> updateIds)
        {
            // Set the state of each update that we downloaded via checkbox installed
            if (updateIds == null)
            {
                return;
            }

            foreach (string updateId in updateIds)
            {
                this.Engine.SetInstall(updateId);
            }

            this.AutoUpdate = true;
        }

        /// <summary>
        /// Download the updates. Call this in a BackgroundWorker.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void DownloadUpdates(object sender, DoWorkEventArgs e)
        {
            // If the directory cannot be created, this attempt will end.
            try
            {
                var tempPath = this.Engine.Context.UpdateTempFileDir;
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }

                // create folders under update service temp file directory temporarily to check
                // that we have read/write permissions for the temp directory path
                string tempFile;
                // The probe directory gets a random name from 0 to 999 that does not already
                // exist. Creating and deleting it proves the temp path is writable before any
                // download starts.
                Random random = new Random();
                do
                {
                    tempFile = Path.Combine(tempPath, StringUtils.ToStringInvariant(random.Next(1000)));
                } while (Directory.Exists(tempFile));

                Directory.CreateDirectory(tempFile);
                Directory.Delete(tempFile);
            }
            catch (Exception ex)
            {
                // A failure here returns before the engine is asked to download. Its error type is
                // DownloadCacheCreation rather than DownloadFailed, so RetryDownload does not
                // retry it.
                this.Exception = new UpdateServiceException(ex, ErrorType.DownloadCacheCreation, "Caught an exception while downloading updates");
                return;
            }

            try
            {
                // Retry backoff: the first attempt runs with a count of 0 and does not wait. Each
                // retry waits 10 seconds times the count set by RetryDownload, so retries 1, 2 and
                // 3 wait 10, 20 and 30 seconds. The wait happens on the worker thread, so the UI
                // stays responsive.
                UIUtils.ThreadSleep(10000 * this.downloadRetryCount);

                var worker = (BackgroundWorker)sender;
                this.Engine.Download();
                // This loop polls every 100 ms. It ends on completion, on error, or when
                // cancellation is requested. ReportProgress only raises DownloadProgressChanged on
                // the UI thread, which reads the figures from the engine; the 0 passed here is not
                // used.
                while (!this.Engine.IsFinishedDownloading() && !this.Engine.IsErrorDownloading() && !worker.CancellationPending)
                {
                    worker.ReportProgress(0);
                    UIUtils.ThreadSleep(100);
                }

                // The error check runs before the cancellation check, so a download can both
                // record an error and be marked cancelled.
                if (this.Engine.IsErrorDownloading())
                {
                    this.Engine.Logger.Log("UpdateServicePresenter.DownloadUpdates", "Error downloading!");
                    ErrorType errorType;
                    switch (this.Engine.DownloadErrorStatus)
                    {
                        case DownloadStatus.Unauthorized:
                            errorType = ErrorType.DownloadNotAuthorized;
                            break;
                        case DownloadStatus.ServerOverloaded:
                            errorType = ErrorType.ServerOverloaded;
                            break;
                        default:
                            errorType = ErrorType.DownloadFailed;
                            break;
                    }

                    // Only the fatal/non-fatal split decides whether RetryDownload may retry; a
                    // fatal exception is never retried.
                    if (this.Engine.IsErrorDownloadingFatal())
                    {
                        this.Exception = new UpdateServiceException(errorType, "Downloading errored");
                    }
                    else
                    {
                        this.Exception = new UpdateServiceNonFatalException(errorType, "Downloading errored");
                    }
                }

                if (worker.CancellationPending)
                {
                    this.Engine.Logger.Log("UpdateServicePresenter.DownloadUpdates", "Calling Engine.Cancel");
                    // The engine is cancelled and then polled until idle before e.Cancel is set.
                    // The completion handlers and BusyWait therefore never see a cancelled worker
                    // while the engine is still running.
                    this.Engine.Cancel();
                    this.Engine.Logger.Log("UpdateServicePresenter.DownloadUpdates", "Waiting for cancel to complete...");
                    while (this.Engine.IsBusy)
                    {
                        UIUtils.ThreadSleep(100);
                    }

                    e.Cancel = true;
                    this.Engine.Logger.Log("UpdateServicePresenter.DownloadUpdates", "Engine.Cancel complete");
                }
            }
            catch (UpdateServiceException ex)
            {
                this.Engine.Logger.Log("UpdateServicePresenter.DownloadUpdates", "Caught an exception!");
                this.Exception = ex;
            }
            catch (Exception ex)
            {
                this.Engine.Logger.Log("UpdateServicePresenter.DownloadUpdates", "Caught an exception!");
                this.Exception = new UpdateServiceException(ex, ErrorType.DownloadFailed, "DownloadUpdates failed");
            }
        }

        /// <summary>
        /// Determines whether to retry a failed download due to a likely intermittent issue.
        /// </summary>
        /// <param name="exception">Exception thrown during download attempt</param>
        /// <param name="retryCount">Count of consecutive failures during the download attempt</param>
        /// <returns>Returns whether download should be retried after an intermittent error</returns>
        private bool RetryDownload(UpdateServiceException exception, int retryCount)
        {
            this.downloadRetryCount = retryCount;
            // Only non-fatal errors of type DownloadFailed are retried. Unauthorized,
            // ServerOverloaded, cache-creation and fatal errors end the sequence at once. With a
            // limit of 3, counts 1 to 3 retry and a count of 4 gives up, so a download is
            // attempted at most four times.
            if (exception.GetErrorType == ErrorType.DownloadFailed && !exception.Fatal && this.downloadRetryCount <= DownloadRetryLimit)
            {
                this.Engine.Logger.Log("UpdateServicePresenter.RetryDownload", "There was an error downloading. Retrying.");
                this.Engine.ResetDownloads(false, false);
                // The last allowed retry turns on forced download statistics logging, so that
                // attempt leaves the most detail if it also fails.
                if (this.downloadRetryCount == DownloadRetryLimit)
                {
                    this.Engine.SetForceDownloadStatisticsLogging(true);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Called when the download progress changes. Calculates download progress.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void DownloadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var info = this.Engine.GatherDownloadInformation();
            // Progress that arrives after the sequence has stopped is ignored, so a late event
            // cannot overwrite the final view state. Known progress is shown out of 100; unknown
            // progress is passed as 0 of 0.
            if (info != null && this.downloadSequence.IsBusy)
            {
                this.View.SetStatusLabelDownloading(info.ItemNumber, info.TotalNumber, this.totalSizeOfInstallingUpdates);

                if (info.IsProgressKnown())
                {
                    this.View.SetCurrentProgressForItem(info.Id, 100, info.PercentageComplete);
                }
                else
                {
                    this.View.SetCurrentProgressForItem(info.Id, 0, 0);
                }
            }
        }

        /// <summary>
        /// Prevalidates the updates. Call this in a BackgroundWorker.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void PreValidateUpdates(object sender, DoWorkEventArgs e)
        {
            try
            {
                var worker = (BackgroundWorker)sender;
                this.Engine.Validate(true);
                while (!this.Engine.IsFinishedValidating() && !this.Engine.IsErrorValidating() && !worker.CancellationPending)
                {
                    worker.ReportProgress(0);
                    UIUtils.ThreadSleep(100);
                }

                if (this.Engine.IsErrorValidating())
                {
                    this.Exception = new UpdateServiceException(ErrorType.DownloadFailed, "PreValidating errored");
                }

                if (worker.CancellationPending)
                {
                    this.Engine.Logger.Log("UpdateServicePresenter.PreValidateUpdates", "Calling Engine.Cancel");
                    this.Engine.Cancel();
                    this.Engine.Logger.Log("UpdateServicePresenter.PreValidateUpdates", "Waiting for cancel to complete...");
                    while (this.Engine.IsBusy)
                    {
                        UIUtils.ThreadSleep(100);
                    }

                    e.Cancel = true;
                    this.Engine.Logger.Log("UpdateServicePresenter.PreValidateUpdates", "Engine.Cancel complete");
                }
            }
            catch (UpdateServiceException ex)
            {
                this.Exception = ex;
            }
            catch (Exception ex)
            {
                this.Exception = new UpdateServiceException(ex, ErrorType.DownloadFailed, "PreValidateUpdates failed");
            }
        }

        /// <summary>
        /// Reset so we can download again
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">Event arguments</param>
        private void PreValidateUpdatesFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reset so we can download again
            this.Engine.ResetValidation();
        }

        /// <summary>
        /// Validates the updates. Call this in a BackgroundWorker.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void ValidateUpdates(object sender, DoWorkEventArgs e)
        {
            try
            {
                var worker = (BackgroundWorker)sender;
                this.Engine.Validate(false);
                while (!this.Engine.IsFinishedValidating() && !this.Engine.IsErrorValidating() && !worker.CancellationPending)
                {
                    worker.ReportProgress(0);
                    UIUtils.ThreadSleep(100);
                }

                if (this.Engine.IsErrorValidating())
                {
                    this.Exception = new UpdateServiceException(ErrorType.ValidateFailed, "Validating errored");
                }

                if (worker.CancellationPending)
                {
                    this.Engine.Logger.Log("UpdateServicePresenter.ValidateUpdates", "Calling Engine.Cancel");
                    this.Engine.Cancel();
                    this.Engine.Logger.Log("UpdateServicePresenter.ValidateUpdates", "Waiting for cancel to complete...");
                    while (this.Engine.IsBusy)
                    {
                        UIUtils.ThreadSleep(100);
                    }

                    e.Cancel = true;
                    this.Engine.Logger.Log("UpdateServicePresenter.ValidateUpdates", "Engine.Cancel complete");
                }
            }
            catch (UpdateServiceException ex)
            {
                this.Exception = ex;
            }
            catch (Exception ex)
            {
                this.Exception = new UpdateServiceException(ex, ErrorType.ValidateFailed, "ValidateUpdates failed");
            }
        }

        /// <summary>
        /// Called when the validation progress changes. Calculates validation progress.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void ValidateProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var info = this.Engine.GatherValidationInformation();
            if (info != null && this.downloadSequence.IsBusy)
            {
                this.View.SetStatusLabelValidating(info.ItemNumber, info.TotalNumber, this.totalSizeOfInstallingUpdates);

                if (info.IsProgressKnown())
                {
                    this.View.SetCurrentProgressForItem(info.Id, 100, info.PercentageComplete);
                }
                else
                {
                    this.View.SetCurrentProgressForItem(info.Id, 0, 0);
                }
            }
        }

        /// <summary>
        /// Uncompresses the updates. Call this in a BackgroundWorker.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void UncompressUpdates(object sender, DoWorkEventArgs e)
        {
            try
            {
                var worker = (BackgroundWorker)sender;
                this.Engine.Uncompress();
                while (!this.Engine.IsFinishedUncompressing() && !this.Engine.IsErrorUncompressing() && !worker.CancellationPending)
                {
                    worker.ReportProgress(0);
                    UIUtils.ThreadSleep(100);
                }

                if (this.Engine.IsErrorUncompressing())
                {
                    this.Exception = new UpdateServiceException(ErrorType.DecompressFailed, "Uncompressing errored");
                }

                if (worker.CancellationPending)
                {
                    this.Engine.Logger.Log("UpdateServicePresenter.UncompressUpdates", "Calling Engine.Cancel");
                    this.Engine.Cancel();
                    this.Engine.Logger.Log("UpdateServicePresenter.UncompressUpdates", "Waiting for cancel to complete...");
                    while (this.Engine.IsBusy)
                    {
                        UIUtils.ThreadSleep(100);
                    }

                    e.Cancel = true;
                    this.Engine.Logger.Log("UpdateServicePresenter.UncompressUpdates", "Engine.Cancel complete");
                }
            }
            catch (UpdateServiceException ex)
            {
                this.Exception = ex;
            }
            catch (Exception ex)
            {
                this.Exception = new UpdateServiceException(ex, ErrorType.DownloadFailed, "UncompressUpdates failed");
            }
        }

        /// <summary>
        /// Executes the StageInstall method called by the background thread.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void StageInstall(object sender, DoWorkEventArgs e)
        {
            try
            {
                this.StageInstall();
            }
            catch (UpdateServiceException ex)
            {
                this.Exception = ex;
            }
            catch (Exception ex)
            {
                this.Exception = new UpdateServiceException(ex, ErrorType.StageInstallFailed, "StageInstall failed");
            }

            // Cancellation is checked only after staging returns; staging itself is not
            // interrupted.
            if (((BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Called when the uncompression progress changes. Calculates uncompression progress.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void UncompressProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var info = this.Engine.GatherUncompressInformation();
            if (info != null && this.downloadSequence.IsBusy)
            {
                this.View.SetStatusLabelUncompressing(info.ItemNumber, info.TotalNumber, this.totalSizeOfInstallingUpdates);

                if (info.IsProgressKnown())
                {
                    this.View.SetCurrentProgressForItem(info.Id, 100, info.PercentageComplete);
                }
                else
                {
                    this.View.SetCurrentProgressForItem(info.Id, 0, 0);
                }
            }
        }

        /// <summary>
        /// Called when the download sequence is finished.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void DownloadFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Engine.Logger.Log("UpdateServicePresenter.DownloadFinished", "Begin function");

            if (e.Cancelled)
            {
                this.Engine.Logger.LogInfo("   download and uncompress finished because of cancel. Determine whether to close Update Service now.");
                if (this.closeAfterStoppingWorkers)
                {
                    this.Close();
                }
            }
            else if (this.Exception == null)
            {
                // The install sequence starts only when the whole download sequence finished
                // without a cancel and without a recorded exception.
                this.Engine.Logger.LogInfo("   no errors. Build the suite.");
                try
                {
                    this.ChangeProgressMode(ProgressMode.Marquee);
                    // The progress mode is switched to marquee before staging begins.
                    // ChangeProgressMode marshals to the UI thread itself if this handler runs
                    // elsewhere.
                    this.installSequence.RunSequence(ProgressStatus.StagingInstall);
                }
                catch (UpdateServiceException ex)
                {
                    this.Exception = ex;
                }
                catch (Exception ex)
                {
                    this.Exception = new UpdateServiceException(ex, ErrorType.DownloadFailed, "UncompressUpdates failed");
                }
            }
            else
            {
                this.Engine.Logger.LogInfo("   There was an exception. Do not install the updates.");
            }
        }

        /// <summary>
        /// Called when the install sequence is finished.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void InstallFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Engine.Logger.Log("UpdateServicePresenter.InstallFinished", "Begin function");

            if (e.Cancelled)
            {
                this.Engine.Logger.LogInfo("   download and uncompress finished because of cancel. Determine whether to close Update Service now.");
                if (this.closeAfterStoppingWorkers)
                {
                    this.Close();
                }
            }
            else if (this.Exception == null)
            {
                this.CleanUpInstall();

                // The reboot prompt runs before ShowUpdateServiceAfterInstall. If the user
                // accepts, LaunchNewInstanceForRecheck sees the pending reboot and stores the
                // recheck in config instead of starting a process.
                if (this.Engine.NeedsReboot)
                {
                    this.PromptForReboot();
                }

                this.ShowUpdateServiceAfterInstall();
            }
            else
            {
                this.Engine.Logger.LogInfo("   There was an exception. Do not install the updates.");
            }
        }

        /// <summary>
        /// Displays the privacy policy
        /// </summary>
        public void DisplayPrivacyPolicy()
        {
            this.View.DisplayPrivacyPolicy();
        }

        /// <summary>
        /// Enables or disables the controls depending on the update's associated uiElements.
        /// </summary>
        /// <param name="elements">The UI elements to enable.</param>
        public void EnableUIElements(UIElements elements)
        {
            if (this.View != null)
            {
                this.View.EnableUIElements(elements);
            }
        }

        /// <summary>
        /// Cleans objects and closes the view.
        /// </summary>
        public void Close()
        {
            // The wait worker is asked to stop before the view closes. The sequences are disposed
            // after the view has closed.
            if (this.waitWorker.IsBusy)
            {
                this.waitWorker.CancelAsync();
            }

            this.View.Close();
            this.downloadSequence.Dispose();
            this.installSequence.Dispose();
        }

        /// <summary>
        /// Sets the label based on number of updates and size of updates.
        /// </summary>
        /// <param name="updatesCount">The number of available updates.</param>
        /// <param name="updatesSize">The total size of all updates.</param>
        public void SetStatusLabel(int updatesCount, ulong updatesSize)
        {
            this.View.SetStatusLabel(updatesCount, updatesSize);
        }

        /// <summary>
        /// Determines whether you can go back to the last page. Not implemented.
        /// </summary>
        /// <returns>False.</returns>
        public bool CanGoBack()
        {
            return false;
        }

        /// <summary>
        /// Opens the folder where the updates are located.
        /// </summary>
        public void OpenInstallationFolder()
        {
            try
            {
                ILaunchProcess launchProcess = new LaunchProcess();
                launchProcess.Launch("explorer", StringUtils.FormatInvariant("/select,\"{0}{1}\"", this.Engine.SuiteFolder, "\\setup.exe"), false, false, true, true);
            }
            catch (Exception e)
            {
                Record.ReportError(this.Engine.Report, ErrorCode.OpenInstallationFolderFailed, "UpdateServicePresenter.OpenInstallationFolder", false, e, "An exception occurred while trying to open the suite folder in Explorer");
            }

            // The window closes even if Explorer could not be launched.
            this.Close();
        }

        /// <summary>
        /// Displays the options dialog box.
        /// </summary>
        public void DisplayOptionsDialog()
        {
            if (OSUtils.IsElevated())
            {
                this.View.DisplayOptionsDialog();
                this.View.SetInstallButtonBehavior(this.Engine.Options.DownloadMode);

                // Evaluate notifications again because the user might've changed options.
                HashSet<string> evaluatedNotifications = new HashSet<string>();
                // Warnings are re-evaluated because the options may have changed. One shared set
                // is passed to every update.
                foreach (var update in this.Engine.Updates)
                {
                    update.EvaluateUpdateWarnings(true, evaluatedNotifications, this.Engine.SerialNumberManager, this.Engine.Options);

                    foreach (var cluster in update.RequiredDependencies)
                    {
                        cluster.IdentifyBestAntidependent();
                    }
                }

                // Refresh the list of updates if they're displayed
                if (this.ListOfUpdatesPresenter.ListOfUpdatesVisible)
                {
                    this.RefreshListOfUpdates(true);
                }
            }
            else
            {
                // Whether we show the options dialog when not elevated by relaunching Update Service.
                string arguments = CommandLine.GetRelaunchArgument(RelaunchLocation.OptionsDialog) + CommandLine.GetInitiallyCheckedIdsArgument(this.ListOfUpdatesPresenter.GetCheckedUpdates(false));
                arguments += this.PassThroughArgs;
                this.ElevateUpdateService(arguments);
            }
        }

        /// <summary>
        /// Displays the about box.
        /// </summary>
        public void DisplayAboutBox()
        {
            this.View.DisplayAboutBox(this.Engine.LastCheckDate, this.Engine.LastUpdateDate);
        }

        /// <summary>
        /// Stop all of the workers.
        /// </summary>
        /// <param name="expectedCancellation">
        /// Whether the cancellation is expected.
        /// </param>
        public void StopWorkers(bool expectedCancellation = false)
        {
            this.Engine.Logger.Log("UpdateServicePresenter.StopWorkers", "Stopping workers");
            this.downloadSequence.StopWorkers(expectedCancellation);
            this.installSequence.StopWorkers(expectedCancellation);
            this.Engine.Logger.Log("UpdateServicePresenter.StopWorkers", "complete.");
        }

        /// <summary>
        /// Installs the updates.
        /// </summary>
        public void InstallPressed()
        {
            if (this.ListOfUpdatesPresenter.EvaluateNotifications())
            {
                string[] fat32Updates = new string[0];

                // The checks run in order: disk space, file-system compatibility, then the
                // installer mutex. The first failure shows its dialog and nothing is installed.
                // fat32Updates is filled through ref for that dialog.
                if (!OSUtils.HaveEnoughDiskSpace(this.Engine.Context.InstallerCacheDir, this.ListOfUpdatesPresenter.GetTotalSizeOfSelectedUpdates(), this.Engine.Report))
                {
                    this.View.ShowDiskSpaceWarningDialog();
                }
                else if (!OSUtils.UpdateCompatibleWithFileSystem(this.ListOfUpdatesPresenter.GetCheckedUpdates(false), true, this.Engine.Context, ref fat32Updates))
                {
                    this.View.ShowFat32WarningDialog(fat32Updates);
                }
                else if (!this.Engine.CanAcquireNIInstallerMutex())
                {
                    this.View.DisplayNIInstallerRunningMessage();
                }
                else
                {
                    // do not prompt for additional urgents because they are already part of the selection
                    this.showExitWithUrgentsDialog = false;

                    this.ListOfUpdatesPresenter.Install(false);
                }
            }
        }

        /// <summary>
        /// Starts downloading.
        /// </summary>
        public void StartDownloading()
        {
            try
            {
                // Status update should not change back to available until we resume because the download updates change the value of the label yet again
                this.EnableUIElements(UIElements.SelectedItemStatusLabel | UIElements.PauseButton | UIElements.UpdatesAvailable);

                this.ListOfUpdatesPresenter.DisableInstallOptions();

                // The total is captured once here. All download, validate and extract status
                // labels use it until the next start.
                this.totalSizeOfInstallingUpdates = this.ListOfUpdatesPresenter.GetTotalSizeOfSelectedUpdates();
                this.HideUserNotification();
                this.ShowInstallingUpdates();
                this.ShowProgressColumn(true);

                this.Engine.PrepareDownloadAndInstall();
                this.Engine.SaveIncompleteUpdates();
            }
            catch (UpdateServiceException ex)
            {
                this.Exception = ex;
                Record.ReportError(this.Engine.Report, ErrorCode.DownloadFailed, "UpdateServicePresenter.StartDownloading", true, ex, "Exception thrown");
                this.DisplayError();
                return;
            }

            this.downloadSequence.RunSequence(ProgressStatus.DownloadingUpdatePackages);
        }

        /// <summary>
        /// Determines whether the presenter is currently downloading.
        /// </summary>
        /// <returns>True if downloading; otherwise, false.</returns>
        public bool IsDownloading()
        {
            return this.downloadSequence.IsBusy;
        }

        /// <summary>
        /// Determines whether the presenter is staging the install.
        /// </summary>
        /// <returns>True if staging; otherwise, false.</returns>
        public bool IsStagingInstall()
        {
            return this.installSequence.IsBusy;
        }

        /// <summary>
        /// Saves the updates list.
        /// </summary>
        public void SaveUpdatesPressed()
        {
            this.ListOfUpdatesPresenter.SaveUpdatesList();
        }

        /// <summary>
        /// Displays help.
        /// </summary>
        public void HelpPressed()
        {
            this.View.DisplayHelp("US_ListOfUpdatesPage.html");
        }

        /// <summary>
        /// Selects all the critical updates.
        /// </summary>
        public void SelectAllCriticalPressed()
        {
            this.View.SelectAllCriticalUpdates();
        }

        /// <summary>
        /// Selects none of the updates.
        /// </summary>
        public void SelectNonePressed()
        {
            this.View.SelectNoUpdates();
        }

        /// <summary>
        /// Pauses.
        /// </summary>
        public void PausePressed()
        {
            // Create a new status. We don't know which worker we are currently working on,
            // because CancelPressed cancels everything
            this.EnableUIElements(UIElements.SelectedItemStatusLabel | UIElements.ResumeButton | UIElements.CancelButton | UIElements.UpdatesAvailable);
            // A pause counts as an expected cancellation. Closing passes false instead, from
            // BeforeClose.
            this.StopWorkers(true);
            this.Engine.SetPaused();
            this.ListOfUpdatesPresenter.UpdateTotalSizeOfSelectedUpdates();

            this.View.SetResumeButtonsEnabled(false);
            // Resume stays disabled until the wait worker sees both sequences idle, and
            // BusyWaitCompleted then re-enables it. This keeps Resume from restarting workers that
            // are still unwinding. RunWorkerAsync throws if the wait worker is still busy.
            this.waitWorker.RunWorkerAsync(WaitWorkerAction.WaitForWorkers);
        }

        /// <summary>
        /// Stages the install of the updates.
        /// </summary>
        private void StageInstall()
        {
            this.Engine.StageInstall();
        }

        /// <summary>
        /// Installs the updates in the background if the download option is set to download and install.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        public void InstallUpdates(object sender, CancelEventArgs e)
        {
            // Only DownloadAndInstall mode installs here. In DownloadOnly mode the worker returns
            // at once, and ShowUpdateServiceAfterInstall then refreshes the list instead of
            // closing.
            if (this.Engine.Options.DownloadMode != OptionsDownloadMode.DownloadAndInstall)
            {
                return;
            }

            try
            {
                this.InstallUpdates();
            }
            catch (UpdateServiceException ex)
            {
                this.Exception = ex;
            }
            catch (Exception ex)
            {
                this.Exception = new UpdateServiceException(ex, ErrorType.DownloadFailed, "InstallUpdates failed");
            }

            // The sender must be a BackgroundWorker, since it is cast without a check. A null e is
            // tolerated.
            if (((BackgroundWorker)sender).CancellationPending && e != null)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Installs the updates.
        /// </summary>
        public void InstallUpdates()
        {
            this.Engine.Logger.Log("UpdateServicePresenter.InstallUpdates", "Begin");

            this.showExitWithUrgentsDialog = false;
            this.InstallationStarted = true;

            try
            {
                this.Engine.Install(false);
            }
            catch (Exception)
            {
                // If there was an error during install, we still need to hide the progress dialog
                // otherwise no controls will be enabled.
                this.Engine.Logger.Log("UpdateServicePresenter.InstallUpdates", "there was an exception, so show update service again");
                // The view is shown again before rethrowing, otherwise no controls would be
                // enabled. The calling worker turns the rethrown exception into this.Exception.
                this.View.ShowUpdateService();
                throw;
            }
            finally
            {
                this.Engine.Logger.Log("UpdateServicePresenter.InstallUpdates", "End");
            }
        }

        /// <summary>
        /// Shows Update Service after updates are installed successfully. This function triggers launch of a new instance of Update Service when needed.
        /// </summary>
        public void ShowUpdateServiceAfterInstall()
        {
            // If we are only downloading, we probably want to update the list.
            // Same things if there are incomplete updates (only one of their folders where downloaded).
            if (this.Engine.Options.DownloadMode == OptionsDownloadMode.DownloadOnly || this.Engine.HasIncompleteUpdates())
            {
                this.Engine.Logger.Log("UpdateServicePresenter.ShowUpdateServiceAfterInstall", "there are incomplete updates, so show update service again");
                this.View.ShowUpdateService();
                this.HideProgressView();
                this.RefreshListOfUpdates(true);
            }
            else
            {
                this.Engine.Logger.Log("UpdateServicePresenter.ShowUpdateServiceAfterInstall", "updates installed successfully, so activate them and close update service");
                // Activate runs before the new instance is launched. The view is then closed
                // through View.Close rather than this.Close, so the sequences are not disposed
                // here.
                this.Engine.Activate();

                // kick off a new instance with -recheck because that instance may have install a new version of the update service
                // we need to overwrite it and we don't want to block on the shutdown of the old one. Also, launching the new instance
                // acts as a sort of refresh so we do not have to do so separately
                this.LaunchNewInstanceForRecheck();

                this.View.Close();
            }
        }

        /// <summary>
        /// Finishes installation of the updates
        /// </summary>
        private void CleanUpInstall()
        {
            this.Engine.CleanUpInstall();
        }

        /// <summary>
        /// Refresh the visible list of updates using new value of show hidden updates
        /// </summary>
        /// <param name="showHiddenUpdates">New value of show hidden updates</param>
        public void RefreshVisibleListOfUpdates(bool showHiddenUpdates)
        {
            // This flag also adds -showHiddenUpdates to PassThroughArgs, so it carries into any
            // relaunch.
            this.Engine.Context.ShowHiddenUpdates = showHiddenUpdates;
            this.RefreshListOfUpdates(true);
        }

        /// <summary>
        /// Refreshes the list of updates in the view. Do not call this from inside a
        /// BackgroundWorker.
        /// </summary>
        /// <param name="preserveCheckedState">
        /// Whether to preserve the checked state of the current updates.
        /// </param>
        public void RefreshListOfUpdates(bool preserveCheckedState)
        {
            // The self-update banner takes precedence over a pending error. It is shown only when
            // no updates are half done.
            if (this.Engine.IsUpdateServiceUpdateAvailable() && !this.Engine.HasIncompleteUpdates())
            {
                // First to make sure that Update Service self-update is available and valid
                var updateServiceUpdate = this.Engine.FindBestSelfUpdate();
                this.View.ShowSelfUpdateAvailable(this.Engine.FoundIncompatibleUpdates, updateServiceUpdate.Description, updateServiceUpdate.Url);
            }
            else if (this.Exception != null)
            {
                this.DisplayError();
            }
            else
            {
                this.HideUserNotification();
            }

            this.View.RefreshListOfUpdates(
                this.Engine.LastSuccessfulCheckType == OptionsUpdateSearchType.Drivers || this.Engine.LastSuccessfulCheckType == OptionsUpdateSearchType.DriversAndInstalled,
                preserveCheckedState);
        }

        /// <summary>
        /// Shows the loaded updates by calling <see cref="RefreshListOfUpdates" />.
        /// </summary>
        public void ShowLoadedUpdates()
        {
            this.RefreshListOfUpdates(true);
            // The urgent-exit prompt is re-armed after every load from whether urgent updates
            // remain.
            this.showExitWithUrgentsDialog = this.Engine.HasUrgentUpdatesToInstall();
        }

        /// <summary>
        /// Hides the progress view.
        /// </summary>
        public void HideProgressView()
        {
            this.View.HideProgressView();
        }

        /// <summary>
        /// Shows the progress view.
        /// </summary>
        /// <param name="marquee">True if the progress bar should be a marquee.</param>
        /// <param name="modal">True if the progress dialog should be modal.</param>
        public void ShowProgressView(bool marquee, bool modal)
        {
            this.View.ShowProgressView(marquee, modal);
        }

        /// <summary>
        /// Shows the the progress column.
        /// </summary>
        /// <param name="show">True if the progress column should be shown; otherwise, false to hide the column.</param>
        public void ShowProgressColumn(bool show)
        {
            this.View.ShowProgressColumn(show);
        }

        /// <summary>
        /// Updates the progress text based on <see cref="ProgressStatus" />.
        /// </summary>
        /// <param name="text">The progress status text enum.</param>
        public void UpdateProgressText(ProgressStatus text)
        {
            this.View.UpdateProgressText(text);
        }

        /// <summary>
        /// Shows the installing updates.
        /// </summary>
        public void ShowInstallingUpdates()
        {
            this.View.ShowInstallingUpdates();
        }

        /// <summary>
        /// Hides the list of updates.
        /// </summary>
        public void HideListOfUpdates()
        {
            this.View.HideListOfUpdates();
        }

        /// <summary>
        /// Shows the user notification, such as Internet not connected.
        /// </summary>
        public void ShowUserNotification()
        {
            this.View.ShowUserNotification();
        }

        /// <summary>
        /// Hides the user notifications, such as Internet not connected.
        /// </summary>
        public void HideUserNotification()
        {
            this.View.HideUserNotification();
        }

        /// <summary>
        /// Closes the presenter.
        /// </summary>
        public void Reboot()
        {
            this.Close();
        }

        /// <summary>
        /// Shows a connection error.
        /// </summary>
        public void DisplayError()
        {
            if (this.Exception != null)
            {
                // With no recorded exception, a transient connection error is shown.
                this.View.DisplayConnectionError(this.Exception.GetErrorType);
            }
            else
            {
                this.View.DisplayConnectionError(ErrorType.TransientConnectionError);
            }

            // The error is cleared once shown. DownloadFinished, InstallFinished and
            // CheckForUpdates all test for a null Exception, and BeforeClose closes without
            // prompting while one is set, so a stale error would change those paths.
            this.Exception = null;

            // Re-enable some GUI controls.
            this.EnableUIElements(UIElements.CheckForUpdatesButton | UIElements.Preferences);
        }

        /// <summary>
        /// Launches the web page for drivers and updates.
        /// </summary>
        public void LaunchDriversAndUpdatesWebpage()
        {
            this.View.LaunchDriversAndUpdatesWebpage();
        }

        /// <summary>
        /// Submits the crash report.
        /// </summary>
        /// <param name="asynchronous">True if report should be asynchronous.</param>
        public void SubmitReport(bool asynchronous)
        {
            if (asynchronous)
            {
                // The background thread calls back into this method synchronously. The catch below
                // logs failures rather than letting an unhandled exception end the process from
                // that thread.
                Thread thread = new Thread(() => this.SubmitReport(false));
                thread.Start();
                return;
            }

            try
            {
                this.Engine.SubmitReport();
            }
            catch (Exception ex)
            {
                Record.LogInfo(this.Engine.Logger, string.Empty);
                Record.Log(this.Engine.Logger, "***ERROR", "Update ServicePresenter.SubmitReport: An exception occurred when trying to submit the report: ", ex.ToString());
                Record.LogInfo(this.Engine.Logger, string.Empty);
            }
        }

        /// <summary>
        /// Gets window layout information.
        /// </summary>
        /// <param name="bounds">Bounds to set.</param>
        /// <param name="maximized">Whether the window is maximized.</param>
        public void GetWindowLayout(out Rectangle bounds, out bool maximized)
        {
            maximized = this.Engine.Options.MainWindowMaximized;
            bounds = this.Engine.Options.MainWindowBounds;
        }

        /// <summary>
        /// Sets window layout information.
        /// </summary>
        /// <param name="bounds">Bounds to set.</param>
        /// <param name="maximized">Whether the window is maximized.</param>
        public void SetWindowLayout(Rectangle bounds, bool maximized)
        {
            this.Engine.Options.MainWindowMaximized = maximized;
            this.Engine.Options.MainWindowBounds = bounds;
        }

        /// <summary>
        /// This function attempts to invalid state (save for later, remove from list, etc)
        /// on the currently selected update before close the form
        /// </summary>
        /// <returns>Whether to close the program.</returns>
        public bool BeforeClose()
        {
            var closeDialog = true;

            this.Engine.Logger.Log("UpdateServicePresenter.BeforeClose", "Determine whether to prompt to confirm.");

            if (this.Exception != null)
            {
                this.Engine.Logger.LogInfo("    There was an error - continue closing.");
            }
            else if (this.IsDownloading() || this.IsStagingInstall())
            {
                // There are workers running. Confirm with the user whether to cancel them.
                this.Engine.Logger.LogInfo("    Currently downloading updates. Stop the download before closing.");
                // The window is not closed now. The workers are cancelled, and DownloadFinished or
                // InstallFinished calls Close once they report cancellation, because this flag is
                // set.
                this.closeAfterStoppingWorkers = true;
                this.StopWorkers();
                closeDialog = false;
            }
            else if (this.Engine.HasIncompleteUpdates() && !this.exitingForUac && !this.exitingForReboot)
            {
                // In download-only mode with every update ready, the state is discarded without
                // asking.
                if (this.Engine.Options.DownloadMode == OptionsDownloadMode.DownloadOnly && Engine.AreUpdatesReadyForInstall())
                {
                    // If all updates are already downloaded, don't bother the user about it, just discard state
                    this.DiscardCurrentState();
                }
                else
                {
                    // There are incomplete updates. Confirm with the user whether he wants to continue.
                    this.Engine.Logger.LogInfo("    Not downloading but there are updates in an incomplete state. Show the confirmation dialog.");
                    // The dialog is told whether workers were already stopped for this close.
                    // Cancel then resumes them, so the user's choice to stay does not leave the
                    // download paused.
                    DialogResult result = this.View.ShowCancelConfirmDialog(this.closeAfterStoppingWorkers);
                    switch (result)
                    {
                        case DialogResult.Cancel:
                            if (this.closeAfterStoppingWorkers)
                            {
                                this.closeAfterStoppingWorkers = false;
                                this.ResumePressed();
                            }

                            closeDialog = false;
                            break;

                        // Yes and any unexpected result keep the incomplete state for the next
                        // run. No discards it. Only Cancel keeps the window open.
                        case DialogResult.Yes:
                        default:
                            this.Engine.SaveUpdateServiceState();
                            break;

                        case DialogResult.No:
                            this.DiscardCurrentState();
                            break;
                    }
                }
            }
            else if (this.showExitWithUrgentsDialog && !this.exitingForUac && !this.exitingForReboot)
            {
                bool dontAskAgain;
                // Yes closes the window. Ticking "don't ask again" resets Toasted and Displayed on
                // urgent updates only. Any other answer keeps the window open.
                if (this.View.ShowAvailableUrgentsDialog(out dontAskAgain) == DialogResult.Yes)
                {
                    if (dontAskAgain)
                    {
                        foreach (Update update in this.Engine.Updates)
                        {
                            // Only addresses the issue of urgents being displayed in an n-show cycle
                            if (update.Severity == UpdateSeverity.Urgent)
                            {
                                update.Toasted = false;
                                update.Displayed = false;
                            }
                        }
                    }
                }
                else
                {
                    closeDialog = false;
                }
            }
            else
            {
                // Otherwise, just go ahead and close.
                this.StopWorkers(true);

                // If a user has done a full download and is closing Update Service, there is no need to save incomplete updates,
                // All the updates are ready to be installed. In this case, clear the information saved for next time Update Service runs.
                if (this.Engine.Options.DownloadMode == OptionsDownloadMode.DownloadOnly && Engine.AreUpdatesReadyForInstall())
                {
                    this.Engine.ClearSuiteConfigInfo();
                    this.Engine.Config.RemoveSection("UpdateStates");
                }

                this.Engine.Logger.LogInfo("    Not downloading. Continue closing.");
            }

            // The single-instance mutex is released only when the window will really close.
            // Releasing it on a cancelled close would let a second instance start beside this one.
            if (closeDialog)
            {
                // Get rid of the mutex to allow another instance of the update service to run
                this.SingleInstance.Release();
            }

            return closeDialog;
        }

        /// <summary>
        /// Function called upon when resume is pressed
        /// </summary>
        public void ResumePressed()
        {
            // disable button, to be reenabled once busywait async call is completed or Install fails
            this.View.SetResumeButtonsEnabled(false);

            // Install(true) returning false means nothing was restarted. Otherwise
            // BusyWaitCompleted or a later path re-enables Resume.
            if (!this.ListOfUpdatesPresenter.Install(true))
            {
                // Since install failed, renable  Resume button
                this.View.SetResumeButtonsEnabled(true);
            }
        }

        /// <summary>
        /// Starts over by discarding all current state
        /// </summary>
        /// <param name="cancellationToken">Token used for canceling check for updates</param>
        /// <returns>The task of the operation.</returns>
        public async Task StartOverPressed(CancellationToken cancellationToken)
        {
            if (this.View.ShowStartOverDialog() == DialogResult.Yes)
            {
                // State is discarded before the selection is cleared and install options are
                // re-enabled, so the refreshed list starts from the original state.
                this.DiscardCurrentState();
                this.SelectNonePressed();
                this.ListOfUpdatesPresenter.EnableInstallOptions();

                // Results less than 2 hours old are reused. For example, a start-over 90 minutes
                // after the last check only refreshes the list, while one 3 hours after runs a new
                // check.
                if ((DateTime.Now - this.Engine.LastCheckDate).TotalHours < 2)
                {
                    // discard current state should have cleared us back to original state
                    this.RefreshListOfUpdates(false);
                }
                else
                {
                    await this.CheckForUpdates(cancellationToken);
                }
            }
        }

        /// <summary>
        /// This function calls a new instance of Update Service to re-verify whether there are
        /// new updates for any of the installed components of the suite.
        /// </summary>
        protected virtual void LaunchNewInstanceForRecheck()
        {
            // Can't launch a new instance when we're going to quit
            if (this.Engine.IsRebooting || this.Engine.NeedsReboot)
            {
                // No process is started while a reboot is pending or in progress. The "-recheck"
                // command line is written to the Startup section of the config instead.
                this.Engine.Config.SetObject("Startup", "recheck", "-recheck" + this.PassThroughArgs);
                return;
            }

            try
            {
                ILaunchProcess launchProcess = new LaunchProcess();
                string pathToUse = this.PathToLaunchNewInstance;
                string arguments = "-recheck" + this.PassThroughArgs;
                this.Engine.Logger.Log("UpdateServicePresenter.LaunchNewInstanceForRecheck", "Calling new instance of Update Service after installing updates. Command-line:");
                this.Engine.Logger.LogInfo("        " + pathToUse + " " + arguments);
                launchProcess.Launch(pathToUse, arguments, false, false, true, true);
            }
            catch (Exception e)
            {
                Record.ReportError(this.Engine.Report, ErrorCode.UACElevateFailed, "UpdateServicePresenter.LaunchNewInstanceForRecheck", false, e, "An exception occurred while trying to launch a new instance of Update Service");
            }
        }

        /// <summary>
        /// Prompts the user to reboot.
        /// </summary>
        public virtual void PromptForReboot()
        {
            // If the dialog didn't trigger a reboot, continue. Otherwise, the view will cancel and close.
            if (this.View.DisplayRebootMessage() == DialogResult.Yes)
            {
                Common.Reboot.InitiateReboot();
                this.exitingForReboot = true;
            }
        }

        /// <summary>
        /// Changes the progress status mode. Calls the member function if not running on the UI thread.
        /// </summary>
        /// <param name="mode">The <see cref="ProgressMode" /> status.</param>
        public void ChangeProgressMode(ProgressMode mode)
        {
            // Invoke blocks the calling thread until the UI thread has applied the mode.
            if (this.View.InvokeRequired)
            {
                this.View.Invoke(
                    new MethodInvoker(
                        () =>
                        {
                            this.ChangeProgressMode(mode);
                        }));
                return;
            }

            switch (mode)
            {
                case ProgressMode.None:
                    this.Engine.Logger.Log("UpdateServicePresenter.ChangeProgressMode", "case None");
                    this.View.ShowUpdateService();
                    this.View.HideProgressView();
                    this.RefreshListOfUpdates(true);
                    break;
                case ProgressMode.Marquee:
                    this.Engine.Logger.Log("UpdateServicePresenter.ChangeProgressMode", "case Marquee");

                    // disable buttons (looks better, though they are disabled anyway because app is modal)
                    this.EnableUIElements(UIElements.None);
                    this.ShowProgressView(true, false);
                    this.HideUserNotification();
                    break;
                case ProgressMode.IndividualProgress:
                    this.Engine.Logger.Log("UpdateServicePresenter.ChangeProgressMode", "case IndividualProgress");

                    // go through same motions as marquee but do not disable controls
                    this.View.ShowListOfUpdates();
                    this.EnableUIElements(UIElements.SelectedItemStatusLabel | UIElements.UpdatesAvailable);
                    this.HideUserNotification();
                    this.ShowInstallingUpdates();
                    this.ShowProgressColumn(true);
                    break;
                case ProgressMode.HideAll:
                    this.Engine.Logger.Log("UpdateServicePresenter.ChangeProgressMode", "case HideAll");
                    this.ShowProgressColumn(false);
                    this.View.HideUpdateService();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reports progress of installation.
        /// </summary>
        /// <param name="itemId">Id of item being installed.</param>
        /// <param name="itemIndex">Sequence number of current item.</param>
        /// <param name="totalItemCount">Number of selected items to install.</param>
        /// <param name="percentDone">Percentage of current update installed.</param>
        public void ReportProgress(string itemId, int itemIndex, int totalItemCount, int percentDone)
        {
            // Install progress can be reported from a non-UI thread, so it is marshalled before
            // touching the view.
            if (this.View.InvokeRequired)
            {
                this.View.Invoke(
                    new MethodInvoker(
                        () =>
                        {
                            this.ReportProgress(itemId, itemIndex, totalItemCount, percentDone);
                        }));
                return;
            }

            this.View.SetStatusLabelInstalling(itemIndex, totalItemCount);
            this.View.SetCurrentProgressForItem(itemId, 100, percentDone);
        }

        /// <summary>
        /// Discards data pertaining to the current install
        /// </summary>
        public void DiscardCurrentState()
        {
            // True in download-only mode when every update is ready, or in download-and-install
            // mode when something is already installed. DiscardIncompleteUpdates receives the
            // negation.
            bool updatesAlreadyRetrieved = ((this.Engine.Options.DownloadMode == OptionsDownloadMode.DownloadOnly && Engine.AreUpdatesReadyForInstall()) || (this.Engine.Options.DownloadMode == OptionsDownloadMode.DownloadAndInstall && this.Engine.HasUpdateInstalled()));
            this.Engine.DiscardIncompleteUpdates(!updatesAlreadyRetrieved);
            this.Engine.DiscardSavedSession();
        }
    }
}
