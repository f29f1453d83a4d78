/*
 * Drives update checks and the download and install pipeline for a set of plugins, which are
 * loaded from the plugin manager on first use. A check gathers system information. It then either
 * restores a saved cache or pings the pipeline and downloads a catalog per plugin. Parsed updates
 * go into a working list, which is filtered by plugin evaluation, chaining, overrides,
 * rules-engine conditions, preconditions and conditional fields before being committed as the
 * public update list. Download, validation, extraction and installation each walk the plugins one
 * at a time through a shared enumerator field, which plugin completion callbacks advance.
 * Committed updates, staged catalogs and notification responses can be saved to files and reloaded
 * by a later run, and several config sections hold suite paths, history dates and deferred
 * activations.
 */
using TELRAVIK.UpdateService.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace TELRAVIK.UpdateService.UpdateEngine
{
    /// <summary>
    /// Keeps two update lists inside one UpdateManager. The working list is rebuilt and filtered
    /// during a check. The committed list is what Updates, UpdateCount, GetUpdate and the
    /// install-side members read. Working updates reach the committed list only through
    /// CommitUpdateList, so a check that throws partway leaves the previous committed list in
    /// place.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Class coupling is by design")]
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "Renaming UpdateEngine would be difficult at this point")]
    public class UpdateEngine : AstDisposable, IUpdateEngine
    {
        #region Construction

        /// <summary>
        /// Owns both the working and the committed update collections. It is created once in the
        /// constructor and never replaced, so every check and every cache load on this instance
        /// reuses it, clearing its lists where needed.
        /// </summary>
        private UpdateManager updateManager;
        /// <summary>
        /// Each of these four enumerators is the cursor of one asynchronous phase. Download,
        /// Validate, Uncompress and Install create a fresh cursor, the matching NextPlugin method
        /// advances it, and the FinishedForPlugin callbacks and the Gather methods read Current to
        /// find the plugin being processed. Starting a phase again replaces its cursor.
        /// </summary>
        private IEnumerator<IUpdatePlugin> downloadingPlugin;
        private IEnumerator<IUpdatePlugin> validatingPlugin;
        private IEnumerator<IUpdatePlugin> uncompressingPlugin;
        private IEnumerator<IUpdatePlugin> installingPlugin;
        /// <summary>
        /// The error flags are set only by the completion callbacks when a plugin reports an error,
        /// and they are cleared only by ResetDownloads. The IsError methods report them to callers
        /// that poll the asynchronous phases.
        /// </summary>
        private bool isErrorDownloading;
        private bool isErrorValidating;
        private bool isErrorUncompressing;
        /// <summary>
        /// Set by Cancel and cleared by ResetDownloads. While it is set, the download, validation
        /// and extraction callbacks return without advancing their cursor, so those chains stop at
        /// the current plugin.
        /// </summary>
        private bool isCanceled;
        private bool isErrorDownloadingFatal;
        /// <summary>
        /// Set by CommitUpdateList only for Normal and All checks and read by
        /// SaveUpdateServiceState. Other check types leave it unchanged, so it keeps whatever value
        /// an earlier Normal or All commit gave it.
        /// </summary>
        private string notificationCacheFile;
        /// <summary>
        /// Reset at the start of EvaluateUpdates and summed over the plugins' parse results there.
        /// It is used only to log the server total and the rejected count.
        /// </summary>
        private int rejectedUpdatesCount;
        /// <summary>
        /// Maps each full catalog cache path to the catalog text for that path. CommitUpdateList
        /// clears it and refills it through WriteCatalogToCache, and SaveUpdateServiceState writes
        /// each entry to disk and records the file names in the state file.
        /// </summary>
        private IDictionary<string, string> pluginCacheFiles = new Dictionary<string, string>();

        /// <summary>
        /// Only context goes through RefUtils.Validate. Every other dependency defaults to null and
        /// is stored as given, and members that dereference a dependency that was left null throw
        /// NullReferenceException when they run. For example, GetPlugins needs the plugin manager
        /// and CollectSystemInformation needs the installed-software, device and package sources.
        /// </summary>
        public UpdateEngine(
            IContext context,
            IPluginManager plugins = null,
            ISerialNumberManager serial = null,
            INotifyManager notifyManager = null,
            IUpdateServiceAccessMode accessMode = null,
            IRulesEngineManager rulesEngine = null,
            IWebPipeline pipeline = null,
            IUpdateOptions options = null,
            IResourceUtils resourceUtils = null,
            IInstalledSoftwareInfo installedSoftwareInfo = null,
            TELRAVIK.UpdateService.Common.Interfaces.IPackageSource packageSource = null,
            IDeviceManager deviceInfo = null,
            IProgressReport progressReport = null)
        {
            RefUtils.Validate(context, "context");
            this.Context = context;
            this.RulesEngine = rulesEngine;
            this.AccessMode = accessMode;
            this.NotifyManager = notifyManager;
            this.PluginManager = plugins;
            this.SerialNumberManager = serial;
            this.Pipeline = pipeline;
            this.Options = options;
            this.ResourceUtils = resourceUtils;
            this.InstalledSoftwareInfo = installedSoftwareInfo;
            this.PackageSource = packageSource;
            this.DeviceInfo = deviceInfo;
            this.ProgressReport = progressReport;

            // A new engine has empty update lists, both reboot flags cleared and an Unknown check
            // type. The check type stays Unknown until CommitUpdateList or a restored saved state
            // sets it.
            this.updateManager = new UpdateManager();
            this.IsRebooting = false;
            this.NeedsReboot = false;
            this.LastSuccessfulCheckType = OptionsUpdateSearchType.Unknown;
        }
        #endregion

        #region Properties

        public ForceToastInfo ForceToastInfo
        {
            // Read through PluginManager.EngineComponents on every access, with no copy kept here,
            // so it reflects the plugin manager's current components.
            get { return this.PluginManager.EngineComponents.ForceToastInfo; }
        }

        /// <summary>
        /// Copied from the first plugin whose download fails in DownloadFinishedForPlugin.
        /// ResetDownloads does not clear it, so after a later clean run it still holds the last
        /// failure's status.
        /// </summary>
        public DownloadStatus DownloadErrorStatus { get; protected set; }

        protected IPluginManager PluginManager { get; set; }

        public ISerialNumberManager SerialNumberManager { get; protected set; }

        public IContext Context { get; protected set; }

        public IReport Report
        {
            get { return Context.Report; }
        }

        public ILogger Logger
        {
            get { return Context.Logger; }
        }

        public IUpdateConfig Config
        {
            get { return Context.Config; }
        }

        public IUpdateServiceAccessMode AccessMode { get; protected set; }

        public IUpdateOptions Options { get; protected set; }

        public IInstalledSoftwareInfo InstalledSoftwareInfo { get; protected set; }

        public INotifyManager NotifyManager { get; protected set; }

        public IRulesEngineManager RulesEngine { get; protected set; }

        public IRegistryUtils RegistryUtils
        {
            get { return Context.Registry; }
        }

        public IWebPipeline Pipeline { get; protected set; }

        public IResourceUtils ResourceUtils { get; protected set; }

        public IProgressReport ProgressReport { get; protected set; }

        /// <summary>
        /// Filled while catalogs are downloaded and cleared at the start of each live catalog
        /// download. Plugins in this set are skipped by parsing, plugin evaluation, inclusion
        /// processing and catalog staging in CommitUpdateList, so a plugin whose catalog failed
        /// contributes no updates and no cache files.
        /// </summary>
        protected ISet<IUpdatePlugin> FailedPlugins { get; } = new HashSet<IUpdatePlugin>();

        public bool FoundIncompatibleUpdates { get; protected set; }

        public OptionsUpdateSearchType LastSuccessfulCheckType { get; protected set; }

        /// <summary>
        /// The working list is what the evaluation steps add to and remove from during a check.
        /// UpdateCount and Updates below read the committed list instead, so they do not change
        /// until CommitUpdateList runs.
        /// </summary>
        protected ICollection<Update> WorkingUpdates
        {
            get { return this.updateManager.WorkingUpdates; }
        }

        protected int WorkingUpdateCount
        {
            get { return this.updateManager.WorkingUpdates.Count; }
        }

        /// <summary>
        /// The committed list, as left by the last successful commit or cache load. Callers see
        /// updates only after a check has fully finished evaluating them.
        /// </summary>
        public IEnumerable<Update> Updates
        {
            get { return this.updateManager.CommittedUpdates; }
        }

        public int UpdateCount
        {
            get { return this.updateManager.CommittedUpdates.Count; }
        }

        /// <summary>
        /// Returns true as soon as one plugin reports busy. Because it goes through GetPlugins,
        /// reading this property can load plugins and can throw UpdateServiceException when loading
        /// fails.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                foreach (IUpdatePlugin plugin in GetPlugins())
                {
                    if (plugin.IsBusy)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool IsRebooting { get; private set; }

        public bool NeedsReboot { get; private set; }

        // When was the last time we did a silent check?
        public DateTime LastSilentCheckDate
        {
            // Stored as a tick count in the ActionsHistory section of the config. When the key is
            // absent, DateTime.MinValue is returned, so callers can treat MinValue as never.
            get { return Config.GetDateTime("ActionsHistory", "LastSilentCheckDate", DateTime.MinValue); }
            set { Config.SetObject("ActionsHistory", "LastSilentCheckDate", value.Ticks); }
        }

        // When was the last time we checked for updates?
        public DateTime LastCheckDate
        {
            // Uses the same tick-count storage as the silent check date. It is written by
            // CheckForUpdates only after a live check has committed its updates, not when a check
            // is satisfied from the cache.
            get { return Config.GetDateTime("ActionsHistory", "LastCheckDate", DateTime.MinValue); }
            set { Config.SetObject("ActionsHistory", "LastCheckDate", value.Ticks); }
        }

        // When was the last time we did an update?
        public DateTime LastUpdateDate
        {
            // Uses the same storage scheme. InstallationFinishedForAllPlugins sets it to the
            // current time once per install run, and only when at least one install history entry
            // succeeded.
            get { return Config.GetDateTime("ActionsHistory", "LastUpdateDate", DateTime.MinValue); }
            set { Config.SetObject("ActionsHistory", "LastUpdateDate", value.Ticks); }
        }

        // When did we last install a product we haven't seen before?
        public DateTime LastNewInstallDate
        {
            get { return Config.GetDateTime("ActionsHistory", "LastNewInstallDate", DateTime.MinValue); }
            set { Config.SetObject("ActionsHistory", "LastNewInstallDate", value.Ticks); }
        }

        public IDeviceManager DeviceInfo {get;}

        public TELRAVIK.UpdateService.Common.Interfaces.IPackageSource PackageSource { get; }

        /// <summary>
        /// Set by PrepareSuitePaths and cleared by DiscardIncompleteUpdates when the suite is
        /// discarded. It is passed to every plugin in PrepareDownloadAndInstall and StageInstall,
        /// so it must be prepared before either of those runs.
        /// </summary>
        public String SuiteFolder { get; protected set; }
        #endregion

        #region Public Static Methods

        /// <summary>
        /// Adds no cleanup of its own and only forwards to the base class.
        /// </summary>
        protected override void DisposeMembers()
        {
            base.DisposeMembers();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// WorkingUpdates become the committed Updates, and the catalogs of plugins that succeeded
        /// are staged in memory for SaveUpdateServiceState. Failed plugins contribute no cache
        /// files.
        /// </summary>
        public void CommitUpdateList(OptionsUpdateSearchType searchType)
        {
            this.updateManager.CommitWorkingUpdates();
            this.LastSuccessfulCheckType = searchType;
            // The staged catalogs are cleared before restaging, so the cache files saved later
            // match only this commit. A plugin with no catalogs stages nothing.
            this.pluginCacheFiles.Clear();
            foreach (IUpdatePlugin plugin in GetPlugins().Where(p => !FailedPlugins.Contains(p)))
            {
                // Each plugin commits its working catalog first, and WriteCatalogToCache then
                // reads plugin.Catalogs. Reversing these two calls would stage whatever the plugin
                // held before the commit.
                plugin.CommitWorkingCatalog();
                WriteCatalogToCache(plugin);
            }
            // Notifications are fetched only for Normal and All checks, so only those checks
            // record a notification cache file.
            if (searchType == OptionsUpdateSearchType.Normal
                || searchType == OptionsUpdateSearchType.All)
            {
                this.notificationCacheFile = this.Context.NotificationCacheFileName;
            }
        }

        /// <summary>
        /// Looks only in the committed list, so updates still being evaluated in a running check
        /// cannot be found.
        /// </summary>
        public Update GetUpdate(string updateId)
        {
            return this.updateManager.GetCommittedUpdate(updateId);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution on all exception types")]
        protected virtual void CollectSystemInformation(OptionsUpdateSearchType searchType, CancellationToken cancellationToken)
        {
            // Installed software, devices and packages are refreshed only for Critical and All
            // checks. A Normal check skips all three sources and goes straight to the plugin pass
            // below.
            if (searchType == OptionsUpdateSearchType.Critical
                || searchType == OptionsUpdateSearchType.All)
            {
                // Installed software is collected only while holding the installer mutex. Each
                // source is read independently, so one failure does not skip the others.
                using (NIInstallerMutex mutex = new NIInstallerMutex(this.Context.Logger, this.Context.Report))
                {
                    // When the mutex cannot be acquired, the whole check ends with
                    // InstallerInProgress before any source or plugin is queried. The using block
                    // disposes the mutex on every path.
                    if (!mutex.Acquire())
                    {
                        throw new UpdateServiceException(ErrorType.InstallerInProgress, "Unable to acquire the installers mutex to collect system information");
                    }

                    // Each of the three sources has its own try block. A failure is reported as
                    // HardwareInfoRetrievalError and the next source is still read.
                    try
                    {
                        this.InstalledSoftwareInfo.LoadInstalledSoftware();
                    }
                    catch (Exception ex)
                    {
                        Record.ReportError(this.Report, ErrorCode.HardwareInfoRetrievalError, "UpdateEngine.CollectSystemInformation", false, ex,
                            "Error checking MIFSystemUtility for installed software");
                    }

                    try
                    {
                        this.DeviceInfo.PopulateDevices();
                    }
                    catch (Exception ex)
                    {
                        Record.ReportError(this.Report, ErrorCode.HardwareInfoRetrievalError, "UpdateEngine.CollectSystemInformation", false, ex,
                            "Error checking System API for connected hardware");
                    }

                    try
                    {
                        this.PackageSource.LoadInstalledPackages();
                    }
                    catch (Exception ex)
                    {
                        Record.ReportError(this.Report, ErrorCode.HardwareInfoRetrievalError, "UpdateEngine.CollectSystemInformation", false, ex,
                            "Error checking Package Manager for installed packages");
                    }
                }
            }

            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                // Cancellation is checked before each plugin. A cancel partway through throws
                // OperationCanceledException, and the plugins before that point have already
                // collected their information.
                cancellationToken.ThrowIfCancellationRequested();
                plugin.CollectSystemInformation(searchType);
            }
        }

        /// <summary>
        /// Runs one full check. It collects system information, then either restores the cache or
        /// downloads catalogs live, then runs two evaluation passes with the notification check
        /// between them, and then commits. A failed ping or a full catalog failure throws
        /// UpdateServiceException instead of returning Failure. Failure is returned only when a
        /// cache load fails and a live check is not allowed. PartialFailure results are committed
        /// and returned, so the updates from the plugins that succeeded remain usable.
        /// </summary>
        public CheckForUpdatesResult CheckForUpdates(UpdateCheckCacheLoadMethod cacheLoadMethod, UpdateCheckInvokerType checkInvokerType, OptionsUpdateSearchType searchType, IProgress<ProgressStatus> progress, CancellationToken cancellationToken)
        {
            if (progress != null)
            {
                progress.Report(ProgressStatus.PipelinePing);
            }

            // The report is reset at the start, so errors logged by a previous check on this
            // instance are not carried into this one.
            this.Report.Reset();
            this.Logger.Log("UpdateEngine.CheckForUpdates", "Beginning the process of checking for and evaluating updates.");

            this.Logger.Log("UpdateEngine.CheckForUpdates", "Collecting system information.");
            this.CollectSystemInformation(searchType, cancellationToken);

            // DoNotLoad skips the cache entirely and goes straight to the ping and the live
            // catalog download.
            if (cacheLoadMethod != UpdateCheckCacheLoadMethod.DoNotLoad)
            {
                this.Logger.Log("UpdateEngine.CheckForUpdates", "Loading cached updates.");
                // A successful cache load returns early, so no ping and no catalog download
                // happen. A failed load falls through to a live check only in the
                // LoadCheckEvaluateApply mode.
                bool cachedUpdatesLoaded = this.LoadCachedCatalogs(cacheLoadMethod == UpdateCheckCacheLoadMethod.LoadCheckEvaluateApply, true);

                // The saved state is deleted whether or not the load succeeded, so the same cache
                // cannot be loaded a second time.
                this.DeleteUpdateServiceSavedState();

                // A successful cache load returns before LastCheckDate is written, so only live
                // checks update that date. LoadCachedCatalogs has already committed the restored
                // updates at this point.
                if (cachedUpdatesLoaded)
                {
                    this.Logger.Log("UpdateEngine.CheckForUpdates", "Cached updates successfully loaded. No check for updates needed.");
                    return CheckForUpdatesResult.Success;
                }
                else if (cacheLoadMethod != UpdateCheckCacheLoadMethod.LoadCheckEvaluateApply)
                {
                    this.Logger.Log("UpdateEngine.CheckForUpdates", "Cached updates could not be loaded. Returning.");
                    return CheckForUpdatesResult.Failure;
                }

                this.Logger.Log("UpdateEngine.CheckForUpdates", "Cached updates could not be loaded. Performing a check for updates.");
            }

            // Any status other than the three listed falls through the switch, and the check
            // continues as if the pipeline were up.
            PipelinePingStatus pipelineStatus = this.PingPipeline(checkInvokerType);
            switch (pipelineStatus)
            {
                case PipelinePingStatus.PingSuccess:
                    this.Logger.LogInfo("Pipeline is up.");
                    break;
                case PipelinePingStatus.LatentConnectionDetected:
                    // A latent connection is reported as OperationCanceled rather than as a
                    // network error, which lets callers tell a connection the user did not
                    // authenticate apart from a down pipeline.
                    throw new UpdateServiceException(ErrorType.OperationCanceled, "User did not authenticate their connection.");
                case PipelinePingStatus.PingFailed:
                    throw new UpdateServiceException(ErrorType.InternetDisconnected, "Pipeline is down.");
            }

            if (progress != null)
            {
                progress.Report(ProgressStatus.DownloadCatalog);
            }

            this.Logger.Log("UpdateEngine.CheckForUpdates", FormattableString.Invariant($"Querying updates.example for {searchType} updates."));

            // The statistics record the check before any catalog is downloaded, so the attempt is
            // counted even when the download fails.
            this.Context.Statistics.LogInitialCheckForUpdates(checkInvokerType);
            CheckForUpdatesResult downloadCatalogResult = this.CheckForUpdates(searchType, cancellationToken);
            // Only a complete failure throws. PartialFailure and PartialFailureCredentialsProblems
            // continue through evaluation and are returned at the end, after the commit.
            if (downloadCatalogResult == CheckForUpdatesResult.Failure)
            {
                throw new UpdateServiceException(ErrorType.CheckForUpdatesFailed, FormattableString.Invariant($"Checking for {searchType} updates failed"));
            }

            if (progress != null)
            {
                progress.Report(ProgressStatus.CheckForUpdates1);
            }

            this.Logger.Log("UpdateEngine.CheckForUpdates", FormattableString.Invariant($"Evaluating the list of {searchType} updates."));
            // The first pass fills the working list from the downloaded catalogs. It must run
            // before CheckForNotifications, which reads the working updates and their chains.
            this.EvaluateUpdates(searchType, cancellationToken);

            // Notifications are fetched only for Normal and All checks. This matches
            // CommitUpdateList, which records a notification cache file only for these two check
            // types.
            if (searchType == OptionsUpdateSearchType.Normal
                || searchType == OptionsUpdateSearchType.All)
            {
                if (progress != null)
                {
                    progress.Report(ProgressStatus.CheckForNotifications);
                }

                this.Logger.Log("UpdateEngine.CheckForUpdates", "Checking for notifications.");

                // The boolean result is not used. Any error in the notification check is rethrown
                // and ends the whole check before the commit.
                this.CheckForNotifications(cancellationToken);
            }

            if (progress != null)
            {
                // The same progress status is reported again before the second evaluation pass, so
                // a progress display shows the check phase again after notifications.
                progress.Report(ProgressStatus.CheckForUpdates1);
            }

            this.Logger.Log("UpdateEngine.CheckForUpdates", "Continuing evaluation of the list of updates.");
            this.EvaluateUpdates2(searchType, cancellationToken);

            this.Logger.Log("UpdateEngine.CheckForUpdates", "Committing the collection of working updates");
            this.CommitUpdateList(searchType);

            // The check date is written only after the commit, so a check that throws earlier
            // leaves the previous date in place.
            this.LastCheckDate = DateTime.Now;

            return downloadCatalogResult;
        }

        /// <summary>
        /// Clears the working list and the failed set first, so a repeated check starts empty. Each
        /// plugin downloads its catalog independently, and one failure does not stop the rest. For
        /// example, three plugins where one fails with a network access error and two succeed give
        /// PartialFailureCredentialsProblems. An empty plugin list leaves FailedPlugins empty and
        /// gives Success.
        /// </summary>
        protected virtual CheckForUpdatesResult CheckForUpdates(OptionsUpdateSearchType searchType, CancellationToken cancellationToken)
        {
            this.updateManager.ClearWorkingUpdates();
            this.FailedPlugins.Clear();

            bool foundSuccessPlugin = false;
            bool networkAccessIssue = false;

            // The loop goes through GetPlugins, so the first check on a new engine is also where
            // plugins are loaded, and a failed load throws here.
            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                cancellationToken.ThrowIfCancellationRequested();

                // DownloadCatalogForPlugin resets the plugin's catalog before downloading, so
                // catalogs from an earlier check are not parsed again with the new one.
                DownloadCatalogResult result = DownloadCatalogForPlugin(plugin, searchType, cancellationToken);

                if (result != DownloadCatalogResult.Success)
                {
                    // Fail for this plugin
                    this.FailedPlugins.Add(plugin);

                    this.Logger.Log("UpdateEngine.CheckForUpdates", FormattableString.Invariant($"Plugin {plugin.PluginType}:{plugin.UpdateMethod} failed to check for updates. Continuing..."));

                    if (result == DownloadCatalogResult.NetworkAccessError)
                    {
                        networkAccessIssue = true;
                    }
                    continue;
                }
                else
                {
                    foundSuccessPlugin = true;
                }
            }

            // Success requires that no plugin failed. With some successes the result is a partial
            // failure, flagged as a credentials problem when any failure was a network access
            // error. With no success at all the result is Failure.
            if (this.FailedPlugins.Count == 0)
            {
                return CheckForUpdatesResult.Success;
            }
            else if (foundSuccessPlugin)
            {
                if (networkAccessIssue)
                {
                    return CheckForUpdatesResult.PartialFailureCredentialsProblems;
                }

                return CheckForUpdatesResult.PartialFailure;
            }

            return CheckForUpdatesResult.Failure;
        }

        /// <summary>
        /// Only forwards the cancellation to every plugin. The engine's own flags and lists are
        /// left unchanged.
        /// </summary>
        public void CheckForUpdatesCanceled()
        {
            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                plugin.CheckForUpdatesCanceled();
            }
        }

        /// <summary>
        /// Returns true whenever it returns at all, because every error is logged and rethrown.
        /// Cancellation is rethrown without being logged as an error.
        /// </summary>
        protected virtual bool CheckForNotifications(CancellationToken cancellationToken)
        {
            // The notification query is skipped when the working list is empty. Each working
            // update is passed together with its recursive chains, flattened into one sequence.
            if (WorkingUpdateCount > 0)
            {
                try
                {
                    this.NotifyManager.CheckForNotifications(this.WorkingUpdates.SelectMany(u => u.UpdateAndChainedUpdatesRecursive), cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    this.Logger.Log("UpdateEngine.CheckForNotifications", "Check for notifications cancelled");
                    throw;
                }
                catch (Exception ex)
                {
                    this.Report.LogError(ErrorCode.NotificationCheckError, "UpdateEngine:CheckForNotifications", true, ex,
                        "Error checking for notifications");
                    throw;
                }
            }

            // The discarded count is read even when the query was skipped, so it can reflect a
            // previous query on the same notify manager.
            int notificationsDiscarded = this.NotifyManager.DiscardedNotificationCount;
            if (notificationsDiscarded > 0)
            {
                this.Logger.Log("UpdateEngine.CheckForNotifications", "{0} notifications discarded", notificationsDiscarded);
            }
            return true;
        }

        /// <summary>
        /// Runs in three stages: parse every non-failed plugin's catalogs into the working list,
        /// refresh serial-number data when some update needs it and set restart state, and then let
        /// each plugin remove updates. Cancellation is checked between the stages and before each
        /// plugin.
        /// </summary>
        protected virtual void EvaluateUpdates(OptionsUpdateSearchType searchType, CancellationToken cancellationToken)
        {
            // The counters are reset because the same engine instance runs many checks and cache
            // loads.
            this.rejectedUpdatesCount = 0;
            this.FoundIncompatibleUpdates = false;

            foreach (IUpdatePlugin plugin in GetPlugins().Where(p => !FailedPlugins.Contains(p)))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Parse results are combined across plugins. For example, one plugin returning 5
                // updates with 1 rejected and another returning 3 with 2 rejected leave 8 working
                // updates and a rejected count of 3, so the logged server total is 11.
                CatalogParseResult parseResult = plugin.ParseCatalogs(this);
                foreach (Update update in parseResult.Updates)
                {
                    updateManager.AddWorkingUpdate(update);
                }
                this.rejectedUpdatesCount += parseResult.RejectedUpdateCount;
                // The flag is OR-ed across plugins, so a single plugin reporting removals because
                // of USMinVersion marks the whole check.
                this.FoundIncompatibleUpdates |= parseResult.UpdatesRemovedDueToUSMinVersion;
            }

            this.Logger.LogInfo("=== Total updates returned by server: " + (WorkingUpdateCount + this.rejectedUpdatesCount));
            this.Logger.LogInfo("=== Total rejected updates: " + this.rejectedUpdatesCount);

            cancellationToken.ThrowIfCancellationRequested();

            // find out if we need to update serial number settings for any updates
            foreach (Update update in WorkingUpdates)
            {
                // The loop breaks at the first update that needs SSP or activation data, so
                // StartSerialNumberUpdate runs at most once per evaluation. A failure is logged as
                // SerialNumberError and rethrown, which ends the check.
                if (update.SspRequired || update.ActivationRequired)
                {
                    this.Logger.Log("UpdateEngine.EvaluateUpdates", "At least one update found that requires serial number information. Beginning serial number update.");
                    try
                    {
                        this.SerialNumberManager.StartSerialNumberUpdate(true);
                    }
                    catch (Exception ex)
                    {
                        this.Report.LogError(ErrorCode.SerialNumberError, "UpdateEngine:EvaluateUpdates", true, ex,
                            "Error updating the serial number cache");
                        throw;
                    }
                    this.Logger.Log("UpdateEngine.EvaluateUpdates", "Serial number update finished.");
                    break;
                }
            }

            foreach (Update update in WorkingUpdates)
            {
                // Every working update gets its restart state before the plugins evaluate it. The
                // state depends only on whether the download mode is Coupled.
                update.SetRestartState(this.Options.DownloadMode == OptionsDownloadMode.Coupled);
            }

            // go through all updates, telling each plugin to evaluate each update. Plugins may remove updates.
            foreach (IUpdatePlugin plugin in GetPlugins().Where(p => !FailedPlugins.Contains(p)))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The plugins run in turn. Each plugin's removals are applied before the next
                // plugin sees the list, so a later plugin evaluates only what earlier plugins
                // kept. Removed updates are reported first, followed by the chained updates that
                // went with them.
                IEnumerable<Update> updatesToRemove = plugin.EvaluateUpdates(WorkingUpdates, searchType);
                Record.ReportRemovedUpdates(this.Context, updatesToRemove, "Update removed by Plugin.EvaluateUpdates", true, false);
                List<Update> chainedRemoved = new List<Update>();
                updateManager.RemoveWorkingUpdates(updatesToRemove, chainedRemoved);
                Record.ReportRemovedUpdates(this.Context, chainedRemoved, "Chained to update removed by Plugin.EvaluateUpdates", true, false);
            }
        }

        /// <summary>
        /// Finishes filtering the working list after the first pass and the notification check.
        /// Each step works on the list the previous step left behind, and cancellation is checked
        /// between the steps.
        /// </summary>
        protected virtual void EvaluateUpdates2(OptionsUpdateSearchType searchType, CancellationToken cancellationToken)
        {
            this.Logger.LogInfo("=== Total updates at start of EvaluateUpdates2: " + WorkingUpdateCount);

            cancellationToken.ThrowIfCancellationRequested();

            // The order matters. Chaining must happen before overrides are computed, and overrides
            // before conditions are evaluated, because FindUpdatesWithConditionsOrOverrides reads
            // OverriddenBy.
            IEnumerable<Update> chainedUpdates = this.ProcessChainableUpdates();
            this.Logger.LogInfo("=== Total updates after processing chainable updates: " + WorkingUpdateCount);

            cancellationToken.ThrowIfCancellationRequested();

            this.ProcessOverriddenUpdates(chainedUpdates);

            cancellationToken.ThrowIfCancellationRequested();

            this.EvaluateConditionsAndOverrides();
            this.Logger.LogInfo("=== Total updates after evaluating rules engine conditions: " + WorkingUpdateCount);

            cancellationToken.ThrowIfCancellationRequested();

            // Inclusion is processed by each non-failed plugin. Duplicate detection then links
            // updates that share keys among the updates still working.
            this.ProcessUpdateInclusion();
            cancellationToken.ThrowIfCancellationRequested();

            this.ProcessUpdateDuplication();
            cancellationToken.ThrowIfCancellationRequested();

            // Preconditions and conditional fields are evaluated in a separate rules-engine
            // session over the remaining updates. Warnings are evaluated last, over the updates
            // that survived every earlier filter.
            this.EvaluatePreconditionsAndConditionalFields(searchType);
            cancellationToken.ThrowIfCancellationRequested();

            this.ProcessUpdateWarnings();
        }

        /// <summary>
        /// Sets up the notify manager with the updates being installed and the ones left out, then
        /// evaluates each selected non-critical update's notifications. foundCriticalNotifications
        /// is true only when some update's evaluation found notifications and reported critical
        /// ones.
        /// </summary>
        public bool EvaluateNotifications(IEnumerable<Update> selectedUpdates, out bool foundCriticalNotifications)
        {
            bool foundNotifications = false;
            foundCriticalNotifications = false;
            // A null selection returns before the notify manager is touched, so its installing and
            // available sets keep their previous values.
            if (selectedUpdates == null)
            {
                return true;
            }

            this.Logger.Log("UpdateEngine.EvaluateNotifications", "Begin");

            // setting the available and selected updates on the notify manager
            var selectedUpdatesAndChained = new HashSet<Update>(selectedUpdates.SelectMany(u => u.UpdateAndChainedUpdatesRecursive));
            // The selection is expanded with recursive chains so that the chain of a selected
            // update is not counted as unselected. For example, with committed updates A (chained
            // A1) and B, selecting A gives the expanded set {A, A1} and the unselected list [B].
            var unselectedUpdates = new List<Update>();
            foreach (Update update in this.Updates)
            {
                if (!selectedUpdatesAndChained.Contains(update))
                {
                    unselectedUpdates.AddRange(update.UpdateAndChainedUpdatesRecursive);
                }
            }
            // The installing info is cleared before the new sets are applied, so sets from an
            // earlier call do not remain. The installing set receives the selection as passed in,
            // while the available set receives the expanded unselected list.
            this.NotifyManager.ClearInstallingInfo();
            this.NotifyManager.SetInstallingUpdates(selectedUpdates);
            this.NotifyManager.SetAvailableUpdates(unselectedUpdates);
            this.NotifyManager.ResetConditions(WsPhoneHomeSessionOptions.None);

            // load and evaluate each update's notifications (and chained notifications)
            foreach (Update update in selectedUpdates)
            {
                // The per-update flag is read only when that update's evaluation returned true.
                bool foundCriticalNotificationsForUpdate;
                // Notifications are evaluated only for non-critical updates. Critical ones never
                // set either flag.
                if (!update.Severity.IsCritical &&
                    update.EvaluateNotifications(this.NotifyManager, out foundCriticalNotificationsForUpdate))
                {
                    foundNotifications = true;
                    if (foundCriticalNotificationsForUpdate)
                    {
                        foundCriticalNotifications = true;
                    }
                }

            }

            // clean up temporary notifications
            foreach (Update update in unselectedUpdates)
            {
                // After evaluation, the unselected updates lose their notifications of type
                // NotShownOnNInotifier. Notifications of other types remain.
                update.RemoveNotifications(UpdateNotificationType.NotShownOnNInotifier);
            }

            this.Logger.Log("UpdateEngine.EvaluateNotifications", "End");

            // The result is true when no notifications were found. A null selection also counts as
            // none found.
            return !foundNotifications;
        }

        /// <summary>
        /// Each non-failed plugin processes inclusion over the working list in plugin order, and a
        /// later plugin sees any changes an earlier one made.
        /// </summary>
        private void ProcessUpdateInclusion()
        {
            this.Logger.Log("UpdateEngine.ProcessUpdateInclusion", "Begin");

            foreach (IUpdatePlugin plugin in GetPlugins().Where(p => !FailedPlugins.Contains(p)))
            {
                plugin.ProcessUpdateInclusion(WorkingUpdates);
            }

            this.Logger.Log("UpdateEngine.ProcessUpdateInclusion", "End");
        }

        /// <summary>
        /// Groups the working updates by duplication key and links every pair that shares a key.
        /// Chained updates are no longer in the working list at this point, so they take no part.
        /// </summary>
        private void ProcessUpdateDuplication()
        {
            this.Logger.Log("UpdateEngine.ProcessUpdateDuplication", "Begin");

            // An update is added once per key it holds. Two updates that share two keys are
            // therefore linked twice, with one AddDuplicateUpdate call per shared key.
            var keyToUpdatesMap = new Dictionary<string, List<Update>>();
            foreach (Update update in WorkingUpdates)
            {
                foreach (string key in update.DuplicationKeys)
                {
                    if (!keyToUpdatesMap.ContainsKey(key))
                    {
                        keyToUpdatesMap.Add(key, new List<Update>());
                    }
                    keyToUpdatesMap[key].Add(update);
                }
            }

            // Each shared key group is handled separately, so an update can collect duplicates
            // from several groups.
            foreach (var pair in keyToUpdatesMap)
            {
                // Only keys shared by two or more updates count. Each member is linked to every
                // other member, so a key held by 3 updates adds 2 duplicates to each.
                if (pair.Value.Count != 1)
                {
                    foreach (var update in pair.Value)
                    {
                        foreach (var update2 in pair.Value)
                        {
                            if (update2 != update)
                            {
                                update.AddDuplicateUpdate(update2);
                            }
                        }
                    }
                }
            }

            this.Logger.Log("UpdateEngine.ProcessUpdateDuplication", "End");
        }

        /// <summary>
        /// Updates that apply to a higher version are snapshotted into a list before anything
        /// changes. Each chainable one is attached to every working update that accepts it. Then
        /// all of the snapshotted updates are removed from the working list, so a chained update
        /// survives only inside its base updates' chain lists.
        /// </summary>
        private IEnumerable<Update> ProcessChainableUpdates()
        {
            this.Logger.Log("UpdateEngine.ProcessChainableUpdates", "Begin");

            // go through all updates, trying to find the best places to chain updates we do not want to display
            IEnumerable<Update> ineligibleUpdates = WorkingUpdates.Where(ineligibleUpdate => ineligibleUpdate.AppliesToHigherVersion()).ToList<Update>();

            // An update that can be chained may be attached to more than one base, one attachment
            // for every working update whose CanChainTo check passes.
            foreach (Update chainableUpdate in ineligibleUpdates.Where(ineligibleUpdate => ineligibleUpdate.CanBeChained))
            {
                foreach (Update baseUpdate in WorkingUpdates.Where(baseUpdate => chainableUpdate.CanChainTo(baseUpdate)))
                {
                    this.Logger.LogInfo("    --- Chaining update {0} to {1}", chainableUpdate.NameForLogging, baseUpdate.NameForLogging);
                    baseUpdate.AddChainedUpdate(chainableUpdate);
                }
            }

            //  The  (updates that can not be displayed, and were not able to chain) stay removed now, so
            //  report them for sync.  This works because we report after any updates are chained and not 
            //  displayed.
            foreach (Update update in ineligibleUpdates.Where(update => !update.IsChained))
            {
                // Updates for which CanBeChained is false never reach AddChainedUpdate. They are
                // reported here together with the chainable ones that found no base.
                Record.ReportRemovedUpdate(this.Context, update, "Applies to higher version. No updates were found to chain to.", true, false);
            }

            // remove all the chainable updates that were able to get chained
            this.updateManager.RemoveWorkingUpdates(ineligibleUpdates);

            this.Logger.Log("UpdateEngine.ProcessChainableUpdates", "End");
            // This is evaluated lazily over the fixed list. It yields the ineligible updates that
            // found a base, for use in override processing.
            return ineligibleUpdates.Where(update => update.IsChained);
        }

        /// <summary>
        /// Recomputes OverriddenBy from scratch for every working update and every chained update
        /// that found a base. Every pair is tested, so the cost grows with the square of the number
        /// of updates.
        /// </summary>
        private void ProcessOverriddenUpdates(IEnumerable<Update> chainedUpdates)
        {
            this.Logger.Log("UpdateEngine.ProcessOverriddenUpdates", "Begin");

            // Chained updates no longer appear in WorkingUpdates, so they are added back here.
            // Without them, overrides from or onto a chain would be missed.
            IEnumerable<Update> allUpdates = this.WorkingUpdates.Concat(chainedUpdates).ToList();

            // Each assignment replaces the previous list. For example, if B and C both override A,
            // A.OverriddenBy becomes [B, C] even if an earlier run had stored a different list.
            foreach (Update update in allUpdates)
            {
                update.OverriddenBy = allUpdates.Where(other => other.OverridesUpdate(update)).ToList();
            }

            this.Logger.Log("UpdateEngine.ProcessOverriddenUpdates", "End");
        }

        /// <summary>
        /// Lets each working update evaluate its warnings against the serial-number manager and the
        /// options.
        /// </summary>
        private void ProcessUpdateWarnings()
        {
            // One set is shared by every update in this pass, so whatever an earlier update adds
            // is visible to the updates evaluated after it.
            var devicePasswordsToSet = new HashSet<string>(); 

            foreach (Update update in WorkingUpdates)
            {
                update.EvaluateUpdateWarnings(true, devicePasswordsToSet, this.SerialNumberManager, this.Options);
            }
        }

        /// <summary>
        /// Stages a plugin's catalogs in memory without writing any file. A plugin with three
        /// catalogs stages paths for indexes 0, 1 and 2. An exception is logged, the remaining
        /// catalogs of that plugin are skipped, and those already staged remain.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution on all exception types")]
        private void WriteCatalogToCache(IUpdatePlugin plugin)
        {
            try
            {
                int index = 0;
                foreach (string catalog in plugin.Catalogs)
                {
                    // The cache paths are indexed per plugin from 0. LoadCachedCatalogForPlugin
                    // reads them in the same order and stops at the first gap.
                    string cachedCatalogPath = this.Context.GetCatalogCachePath(plugin.UpdateMethod, index++);
                    // The path is the key, so a second plugin with the same UpdateMethod would
                    // overwrite the first plugin's entry at each index.
                    this.pluginCacheFiles[cachedCatalogPath] = catalog;
                }
            }
            catch (Exception ex)
            {
                this.Report.LogError(ErrorCode.CatalogLoadError, "UpdateEngine:WriteCatalogToCache", false, ex,
                    "Exception writing cached catalog for plugin");
            }
        }

        /// <summary>
        /// The reset must come before the download, so the catalog list holds only what this check
        /// fetched.
        /// </summary>
        private static DownloadCatalogResult DownloadCatalogForPlugin(IUpdatePlugin plugin, OptionsUpdateSearchType searchType, CancellationToken cancellationToken)
        {
            plugin.ResetCatalog();
            return plugin.DownloadCatalog(searchType, cancellationToken);
        }

        /// <summary>
        /// Reads the cached catalog files for one plugin and parses them. It returns false on any
        /// exception, and true otherwise unless the parse found invalid updates and those are not
        /// being ignored. The out list holds file names only, not paths, because LoadCachedCatalogs
        /// compares them with the names recorded in the state file.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        private bool LoadCachedCatalogForPlugin(IUpdatePlugin plugin, bool ignoreInvalidUpdates, out List<string> loadedCacheFiles)
        {
            loadedCacheFiles = new List<string>();
            try
            {
                // Indexes start at 0 and rise until the first missing file. For example, with
                // fresh files at 0 and 1 and no file at 2, two catalogs are added and the scan
                // stops. A file at 3 would never be read.
                int index = 0;
                while (true)
                {
                    string fileName = this.Context.GetCatalogCachePath(plugin.UpdateMethod, index++);
                    if (!File.Exists(fileName))
                    {
                        Record.Log(this.Logger, "UpdateEngine:LoadCachedCatalogForPlugin", "Cache file does not exist: {0}", fileName);
                        break;
                    }
                    // A cache file is used only when it was written less than one day ago. Older
                    // files are skipped but do not stop the scan.
                    if (File.GetLastWriteTime(fileName).AddDays(1) > DateTime.Now)
                    {
                        this.Logger.Log("UpdateEngine.LoadCachedCatalogForPlugin", "Loading cache file {0} for {1} plugin", fileName, plugin.UpdateMethod);
                        plugin.Catalogs.Add(File.ReadAllText(fileName));
                        loadedCacheFiles.Add(Path.GetFileName(fileName));
                    }
                    else
                    {
                        this.Logger.Log("UpdateEngine.LoadCachedCatalogForPlugin", "Skipping cache file {0} for {1} plugin - file is too old", fileName, plugin.UpdateMethod);
                    }
                }

                // The parsed updates are not added to any list here. The call serves only to
                // validate the catalogs that were just appended to plugin.Catalogs.
                var parseResult = plugin.ParseCatalogs(this, true);
                // With ignoreInvalidUpdates set, a catalog that contains invalid updates still
                // counts as loaded.
                return ignoreInvalidUpdates || !parseResult.CatalogContainedInvalidUpdates;

        }
            catch (Exception ex)
            {
                this.Report.LogError(ErrorCode.CatalogLoadError, "UpdateEngine:LoadCachedCatalogForPlugin", false, ex,
                    "Exception loading cached catalog for plugin");
                // The list of loaded names is cleared on failure, so the caller never sees a
                // partial set of names from a failed load.
                loadedCacheFiles.Clear();
                return false;
            }
        }

        /// <summary>
        /// Cancels only the catalog work of each plugin. It does not set isCanceled, which is set
        /// only by Cancel.
        /// </summary>
        public void CancelCheck()
        {
            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                plugin.CancelCatalog();
            }
        }

        /// <summary>
        /// Reports each committed update, logging it and its recursive chains, and then reports
        /// every collected chain without a log line of its own. An exception stops the remaining
        /// reports and is logged as a statistics error instead of being thrown.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        public void ReportAvailableUpdates(bool displayed)
        {
            this.Logger.LogInfo("=== Total updates available: " + UpdateCount);

            try
            {
                List<Update> chainedUpdates = new List<Update>();
                foreach (Update update in Updates)
                {
                    ReportAvailableUpdate(update, displayed, true);

                    foreach (var chained in update.ChainedUpdatesRecursive)
                    {
                        this.Logger.Log("        --- Chained update", chained.NameForLogging);
                        chainedUpdates.Add(chained);
                    }
                }

                // The chains are reported after all top-level updates, and each one is passed with
                // log set to false because the first loop already logged it.
                foreach (Update update in chainedUpdates)
                {
                    ReportAvailableUpdate(update, displayed, false);
                }
            }
            catch (Exception ex)
            {
                this.Report.LogError(ErrorCode.StatisticsError, "UpdateEngine:ReportAvailableUpdate", false, ex,
                    "Exception reporting displayed updates");
            }
        }

        /// <summary>
        /// Builds one statistics record from the displayed flag, entitlement and SSP requirement,
        /// plus notification ids and titles. An update that has not yet been Displayed is logged
        /// with the suffix " [NEW]".
        /// </summary>
        private void ReportAvailableUpdate(Update update, bool displayed, bool log)
        {
            if (log)
            {
                string updateName = update.NameForLogging;
                if (!update.Displayed)
                {
                    updateName += " [NEW]";
                }
                Logger.Log("    --- Update", updateName);
            }

            // Entitlement is asked of the serial-number manager for each update as it is reported,
            // not cached.
            DisplayStatistics displayStats = new DisplayStatistics(displayed, this.SerialNumberManager.IsUserEntitledToUpdate(update), update.SspRequired);
            if (update.Notifications.Any())
            {
                StringBuilder sb = new StringBuilder();
                foreach (Notification notification in update.Notifications)
                {
                    // Only Info, Warning and Critical titles are added to the message, while ids
                    // are collected for every notification that has one. For example, a Warning
                    // titled "X" and a notification of another severity titled "Y", both with ids,
                    // give the message "X\n" and two ids.
                    switch (notification.Severity)
                    {
                        case NotificationSeverity.Info:
                        case NotificationSeverity.Warning:
                        case NotificationSeverity.Critical:
                            sb.Append(notification.Title + "\n");
                            break;
                    }

                    if (!String.IsNullOrEmpty(notification.Id))
                    {
                        displayStats.NotificationIds.Add(notification.Id);
                    }
                }
                // The warning flag and message are set only when the updates are being displayed.
                // Toasts record notification ids with no message.
                if (displayed)
                {
                    displayStats.Warning = true;
                    displayStats.Message = sb.ToString();
                }
            }
            Context.Statistics.LogDisplayedUpdate(update.Id, displayStats);
        }

        /// <summary>
        /// Marks every committed update as Displayed when shown in the UI, or as Toasted otherwise.
        /// Neither flag is cleared here, and an exception is logged instead of being thrown.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        public void SetDisplayed(bool displayedInUI)
        {
            try
            {
                foreach (Update update in Updates)
                {
                    if (displayedInUI)
                    {
                        update.Displayed = true;
                    }
                    else
                    {
                        update.Toasted = true;
                    }
                }
            }
            catch (Exception ex)
            {
                this.Report.LogError(ErrorCode.StatisticsError, "UpdateEngine:SetDisplayed", false, ex,
                    "Exception setting displayed");
            }
        }

        /// <summary>
        /// Looks the id up in the committed list only and marks that one update for install.
        /// </summary>
        public void SetInstall(string updateId)
        {
            this.updateManager.ForCommittedUpdate(updateId, (update) => update.SetInstall());
        }

        /// <summary>
        /// Returns an empty string rather than null when no committed update is a self update.
        /// </summary>
        public string FindSelfUpdateId()
        {
            Update selfUpdate = FindBestSelfUpdate();
            if (selfUpdate != null)
            {
                return selfUpdate.Id;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Clears every phase error flag and the cancel flag, so new phases can run after a cancel
        /// or an error. DownloadErrorStatus is left as it was. Both reset choices are passed to
        /// every plugin.
        /// </summary>
        public void ResetDownloads(bool resetDownloadList, bool resetInstallList)
        {
            this.Logger.Log("UpdateEngine.ResetDownloads", "resetDownloadList=" + resetDownloadList.ToString() + "; resetInstallList=" + resetInstallList.ToString());
            this.isCanceled = false;
            this.isErrorDownloading = false;
            this.isErrorValidating = false;
            this.isErrorUncompressing = false;
            this.isErrorDownloadingFatal = false;
            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                plugin.ResetDownloading(resetDownloadList, resetInstallList);
            }
        }

        /// <summary>
        /// The suite folder is resolved before the plugins are prepared, because each plugin
        /// receives it.
        /// </summary>
        public void PrepareDownloadAndInstall()
        {
            this.Logger.Log("UpdateEngine.PrepareDownloadAndInstall", "Begin");
            this.PrepareSuitePaths();

            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                plugin.PrepareDownloadAndInstall(this.SuiteFolder);
            }
        }

        /// <summary>
        /// The folder label comes from the local time formatted to the minute with the pattern
        /// shown.
        /// </summary>
        static string CreateSuiteVolumeLabel()
        {
            return DateTime.Now.ToStringLocal("NI_yyyyMMdd_HHmm");
        }

        /// <summary>
        /// A Suite path already in the config is reused, which lets an interrupted run continue in
        /// the same folder. Otherwise a new folder named after the current minute is created and
        /// recorded.
        /// </summary>
        private void PrepareSuitePaths()
        {
            // The label is not stored. It appears only as the last part of the folder path saved
            // under Suite/Path.
            Config.RemoveObject("Suite", "VolumeLabel");

            this.SuiteFolder = Config.GetString("Suite", "Path", string.Empty);

            if (string.IsNullOrEmpty(SuiteFolder))
            {
                string volumeLabel = CreateSuiteVolumeLabel();
                string suiteFolderRoot = Context.InstallerCacheDir;

                // The folder is the installer cache directory combined with the label, and the
                // path is saved in the config before any plugin uses it.
                SuiteFolder = Path.Combine(suiteFolderRoot, volumeLabel);
                Config.SetObject("Suite", "Path", SuiteFolder);
            }
        }

        public void SetForceDownloadStatisticsLogging(bool forceDownloadStatisticLogging)
        {
            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                plugin.ForceDownloadStatisticsLogging = forceDownloadStatisticLogging;
            }
        }

        /// <summary>
        /// Returns once the first plugin's download has started or the plugin list is exhausted.
        /// The remaining plugins start from completion callbacks, and the finally block logs End
        /// even when starting throws.
        /// </summary>
        public void Download()
        {
            this.Logger.Log("UpdateEngine.Download", "Begin");
            try
            {
                // Downloading is chained through callbacks. Each plugin's completion calls
                // DownloadFinishedForPlugin, which moves the shared enumerator to the next plugin.
                this.downloadingPlugin = GetPlugins().GetEnumerator();
                DownloadNextPlugin();
            }
            finally
            {
                this.Logger.Log("UpdateEngine.Download", "End (downloads will now happen asynchronously).");
            }
        }

        public void DownloadFinishedForPlugin()
        {
            IUpdatePlugin plugin = this.downloadingPlugin.Current;

            // After Cancel, the chain stops here without recording an error and without moving to
            // the next plugin.
            if (isCanceled)
                return;

            // An error stops the chain, and later plugins are not downloaded. Cancellation stops
            // it as well, without setting any error flag.
            if (plugin.ErrorDownloading)
            {
                this.isErrorDownloading = true;
                // Only the first failing plugin's status and fatal flag are recorded. The chain
                // stops there, so no later plugin can overwrite them in the same run.
                DownloadErrorStatus = plugin.DownloadErrorStatus;
                isErrorDownloadingFatal = plugin.FatalErrorDownloading;
            }
            else
            {
                DownloadNextPlugin();
            }
        }

        /// <summary>
        /// Plugins with nothing to download, or already finished, are skipped by calling this
        /// method again directly. For example, with P1 holding 0 items and P2 holding 3, P1 is
        /// skipped and P2.Download starts with DownloadFinishedForPlugin as its callback.
        /// </summary>
        public void DownloadNextPlugin()
        {
            if (!this.downloadingPlugin.MoveNext())
                // this is the end of the enumeration
                return;

            // Reaching the end of the enumeration just returns. Callers learn that the phase is
            // over by polling IsFinishedDownloading and IsErrorDownloading.
            IUpdatePlugin plugin = this.downloadingPlugin.Current;

            // only call download if:
            // 1: the plugin has updates
            // 2: the plugin has not finished downloading
            if (plugin.GatherDownloadInformation().TotalNumber > 0 && !plugin.FinishedDownloading)
            {
                this.Logger.LogInfo("   calling plugin.Download for {0}", plugin.GetType().Name);
                plugin.Download(DownloadFinishedForPlugin);
            }
            else
            {
                this.Logger.LogInfo("   plugin {0} finished or has no updates. Downloading next plugin", plugin.GetType().Name);
                DownloadNextPlugin();
            }
        }

        /// <summary>
        /// Checks every plugin, including plugins with no updates, which must also report finished.
        /// An empty plugin list gives true.
        /// </summary>
        public bool IsFinishedDownloading()
        {
            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                if (!plugin.FinishedDownloading)
                    return false;
            }

            return true;
        }

        public bool IsErrorDownloading()
        {
            return this.isErrorDownloading;
        }

        public bool IsErrorDownloadingFatal()
        {
            return this.isErrorDownloadingFatal;
        }

        /// <summary>
        /// Uses the same cursor pattern as Download. preValidate is passed through every step and
        /// every callback unchanged.
        /// </summary>
        public void Validate(bool preValidate)
        {
            this.Logger.Log("Engine.Validate", "Begin");
            try
            {
                this.validatingPlugin = GetPlugins().GetEnumerator();
                ValidateNextPlugin(preValidate);
            }
            finally
            {
                this.Logger.Log("Engine.Validate", "End (validation will now happen asynchronously)");
            }
        }

        public void ValidationFinishedForPlugin(bool preValidate)
        {
            IUpdatePlugin plugin = this.validatingPlugin.Current;

            if (isCanceled)
                return;

            // A validation error only sets the flag. Unlike downloading, no status or fatal flag
            // is copied.
            if (plugin.ErrorValidating)
            {
                this.isErrorValidating = true;
            }
            else
            {
                ValidateNextPlugin(preValidate);
            }
        }

        /// <summary>
        /// Skipping follows the same rule as downloading: no items, or already finished validating.
        /// </summary>
        public void ValidateNextPlugin(bool preValidate)
        {
            if (!this.validatingPlugin.MoveNext())
                // this is the end of the enumeration
                return;

            IUpdatePlugin plugin = this.validatingPlugin.Current;

            // only call validate if:
            // 1: the plugin has updates
            // 2: the plugin has not finished validating
            if (plugin.GatherDownloadInformation().TotalNumber > 0 && !plugin.FinishedValidating)
            {
                this.Logger.LogInfo("   calling plugin.Validate for {0}", plugin.GetType().Name);
                plugin.Validate(preValidate, ValidationFinishedForPlugin);
            }
            else
            {
                this.Logger.LogInfo("   plugin {0} finished or has no updates. Validating next plugin", plugin.GetType().Name);
                ValidateNextPlugin(preValidate);
            }
        }

        public bool IsFinishedValidating()
        {
            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                if (!plugin.FinishedValidating)
                    return false;
            }

            return true;
        }

        public void ResetValidation()
        {
            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                plugin.ResetValidation();
            }
        }

        public bool IsErrorValidating()
        {
            return this.isErrorValidating;
        }

        /// <summary>
        /// Uses the same cursor pattern as Download and Validate, over the extraction cursor and
        /// each plugin's extraction state.
        /// </summary>
        public void Uncompress()
        {
            this.Logger.Log("Engine.Uncompress", "Begin");
            try
            {
                this.uncompressingPlugin = GetPlugins().GetEnumerator();
                this.uncompressingPlugin.Reset();
                UncompressNextPlugin();
            }
            finally
            {
                this.Logger.Log("Engine.Uncompress", "End (extraction will now happen asynchronously)");
            }
        }

        public void UncompressFinishedForPlugin()
        {
            this.Logger.Log("UncompressFinishedForPlugin", "called by plugin");
            IUpdatePlugin plugin = this.uncompressingPlugin.Current;

            if (isCanceled)
                return;

            if (plugin.ErrorUncompressing)
            {
                this.isErrorUncompressing = true;
            }
            else
            {
                this.Logger.LogInfo("   calling UncompressNextPlugin");
                UncompressNextPlugin();
            }
        }

        public void UncompressNextPlugin()
        {
            if (!this.uncompressingPlugin.MoveNext())
                // this is the end of the enumeration
                return;

            IUpdatePlugin plugin = this.uncompressingPlugin.Current;

            // only call uncompress if:
            // 1: the plugin has updates
            // 2: the plugin has not finished uncompressing
            if (plugin.GatherDownloadInformation().TotalNumber > 0 && !plugin.FinishedUncompressing)
            {
                this.Logger.LogInfo("   calling plugin.Uncompress for {0}", plugin.GetType().Name);
                plugin.Uncompress(UncompressFinishedForPlugin);
            }
            else
            {
                this.Logger.LogInfo("   plugin {0} finished or has no updates. Uncompressing next plugin", plugin.GetType().Name);
                UncompressNextPlugin();
            }
        }

        public bool IsFinishedUncompressing()
        {
            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                if (!plugin.FinishedUncompressing)
                    return false;
            }

            return true;
        }

        public bool IsErrorUncompressing()
        {
            return this.isErrorUncompressing;
        }

        /// <summary>
        /// Returns true only when at least one plugin has work and every plugin with work is ready.
        /// For example, A with work and ready plus B with no work gives true, and A with work but
        /// not ready gives false as soon as A is checked.
        /// </summary>
        public bool AreUpdatesReadyForInstall()
        {
            bool atLeastOneUpdate = false;

            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                if (plugin.IsWorkAssigned())
                {
                    atLeastOneUpdate = true;

                    if (!plugin.IsReadyForInstall)
                        return false;
                }
            }

            // This returns false when no plugin has work assigned, not only when some plugin is
            // not ready.
            return atLeastOneUpdate;
        }

        /// <summary>
        /// Looks only at the committed list.
        /// </summary>
        public bool HasUpdateInstalled()
        {
            return Updates.Any(u => u.State == UpdateState.Installed);
        }

        public void SetPaused()
        {
            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                plugin.SetPaused();
            }
        }

        /// <summary>
        /// The flag is set before the plugins are cancelled, so a completion callback that fires
        /// during plugin.Cancel already sees it and stops its chain.
        /// </summary>
        public void Cancel()
        {
            this.isCanceled = true;

            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                plugin.Cancel();
            }
        }

        /// <summary>
        /// Each phase reports through its own cursor. The result is null before that phase has
        /// started and after its cursor has moved past the last plugin.
        /// </summary>
        public DownloadInformation GatherDownloadInformation()
        {
            return GatherDownloadInformation(downloadingPlugin);
        }

        public DownloadInformation GatherValidationInformation()
        {
            return GatherDownloadInformation(validatingPlugin);
        }

        public DownloadInformation GatherUncompressInformation()
        {
            return GatherDownloadInformation(uncompressingPlugin);
        }

        /// <summary>
        /// A null cursor or a null Current gives null. Otherwise the result is a clone of the
        /// current plugin's information whose TotalNumber is the sum over all plugins.
        /// </summary>
        public DownloadInformation GatherDownloadInformation(IEnumerator<IUpdatePlugin> currentPlugin)
        {
            if (currentPlugin == null || currentPlugin.Current == null)
            {
                return null;
            }

            // This is a copy of the current plugin's information. Only TotalNumber is replaced,
            // with the sum over all plugins.
            DownloadInformation downloadInfo = (DownloadInformation)currentPlugin.Current.GatherDownloadInformation().Clone();
            // The total is zeroed and then summed over every plugin, including the current one.
            // For example, counts of 2 for the current plugin and 3 and 4 for the others give 9.
            downloadInfo.TotalNumber = 0;
            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                DownloadInformation pluginDownloadInfo = plugin.GatherDownloadInformation();
                downloadInfo.TotalNumber += pluginDownloadInfo.TotalNumber;
            }

            return downloadInfo;
        }

        /// <summary>
        /// Staging is requested only in Decoupled download mode. Every plugin receives the suite
        /// folder, so PrepareSuitePaths must already have run.
        /// </summary>
        public void StageInstall()
        {
            bool staging = Options.DownloadMode == OptionsDownloadMode.Decoupled;

            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                plugin.StageInstall(this.SuiteFolder, staging);
            }
        }

        /// <summary>
        /// Counts the install items for progress, then starts the per-plugin install chain, which
        /// continues through InstallationFinishedForPlugin callbacks.
        /// </summary>
        public void Install(bool interactive)
        {
            this.Logger.Log("UpdateEngine.Install", "Begin");
            try
            {
                if (this.ProgressReport != null)
                {
                    foreach (IUpdatePlugin plugin in this.GetPlugins())
                    {
                        // Each plugin's count is added to whatever ItemCount already holds, while
                        // CurrentItem is set back to 0.
                        this.ProgressReport.ItemCount += plugin.InstallCount;
                    }

                    this.ProgressReport.CurrentItem = 0;
                }

                // This chain ends by calling InstallationFinishedForAllPlugins, which the other
                // phases have no equivalent of.
                this.installingPlugin = GetPlugins().GetEnumerator();
                InstallNextPlugin(interactive);
            }
            finally
            {
                this.Logger.Log("UpdateEngine.Install", "End (installation will now happen asynchronously).");
            }
        }

        /// <summary>
        /// Unlike the other phase callbacks, this one checks neither cancellation nor errors, and
        /// it always moves to the next plugin. For example, plugin 1 reporting needsReboot sets
        /// NeedsReboot, and a later plugin reporting rebooting sets IsRebooting and clears
        /// NeedsReboot.
        /// </summary>
        public void InstallationFinishedForPlugin(bool interactive, bool rebooting, bool needsReboot)
        {
            this.Logger.Log("InstallationFinishedForPlugin", "called by plugin");

            // A scheduled reboot takes precedence. Once IsRebooting is true, NeedsReboot stays
            // false for the rest of the run.
            if (rebooting)
            {
                // the rebooting parameter is set to true if a reboot has been scheduled.
                this.IsRebooting = true;
                this.NeedsReboot = false;
            }

            if (needsReboot && !this.IsRebooting)
            {
                // the needsReboot parameter is set to true if a reboot is required to continue installing.
                // we are setting it only if the IsRebooting flag is clear. If a reboot has been scheduled 
                // then the NeedsReboot flag must be clear.
                this.NeedsReboot = true;
            }

            this.Logger.LogInfo("   calling InstallNextPlugin");
            InstallNextPlugin(interactive);
        }

        /// <summary>
        /// Plugins are skipped only when they have finished installing. The item-count test used by
        /// the other phases is not applied here.
        /// </summary>
        public void InstallNextPlugin(bool interactive)
        {
            if (!this.installingPlugin.MoveNext())
            {
                // this is the end of the enumeration
                InstallationFinishedForAllPlugins();
                return;
            }

            IUpdatePlugin plugin = this.installingPlugin.Current;

            // A plugin that is already finished is skipped by calling this method again directly.
            // When the enumeration ends, InstallationFinishedForAllPlugins runs once and the chain
            // stops.
            if (!plugin.FinishedInstalling)
            {
                this.Logger.LogInfo("   calling plugin.Install for {0}", plugin.GetType().Name);
                plugin.Install(interactive, InstallationFinishedForPlugin);
            }
            else
            {
                this.Logger.LogInfo("   plugin {0} finished or has no updates. Installing next plugin", plugin.GetType().Name);
                InstallNextPlugin(interactive);
            }
        }

        /// <summary>
        /// Records statistics for every install history entry of every plugin and sets the update
        /// date once at most. When the progress report exists and some committed update is still
        /// incomplete, the progress bar is reset.
        /// </summary>
        public void InstallationFinishedForAllPlugins()
        {
            this.Logger.Log("UpdateEngine.InstallationFinishedForAllPlugins", "Begin");

            bool updatesSuccessfullyInstalled = false;
            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                foreach (InstallHistoryEntry entry in plugin.InstallHistory)
                {
                    LogInstallStatistics(entry);

                    // The date is written only for the first successful entry, so later successes
                    // in the same run do not rewrite it.
                    if (entry.Success && !updatesSuccessfullyInstalled)
                    {
                        this.LastUpdateDate = DateTime.Now;
                        updatesSuccessfullyInstalled = true;
                    }
                }
            }

            if (this.ProgressReport != null && HasIncompleteUpdates())
            {
                this.ProgressReport.ChangeMode(ProgressMode.ResetProgressBar);
            }

            this.Logger.Log("UpdateEngine.InstallationFinishedForAllPlugins", "End");
        }

        /// <summary>
        /// Every plugin's cleanup runs even after an earlier plugin fails. The in-progress
        /// directory is deleted unless SaveWork is set, and the suite config and saved state are
        /// cleared only when every plugin's cleanup succeeded.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        public void CleanUpInstall()
        {
            bool success = true;
            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                if (!plugin.CleanUpInstall())
                {
                    success = false;
                }
            }

            if (!Context.SaveWork)
            {
                try
                {
                    string inProgressDir = Context.InProgressDir;

                    if (System.IO.Directory.Exists(inProgressDir))
                    {
                        FileUtils.ReallyDeleteDirectory(new DirectoryInfo(inProgressDir), false);
                    }
                }
                catch (System.Exception ex)
                {
                    this.Report.LogError(ErrorCode.ConfigFileError, "UpdateEngine:CleanUpInstall", false, ex,
                        "There was an error deleting the in-progress directory");
                }
            }

            // After a failed cleanup the suite config and saved state are kept, so a later run can
            // still find them.
            if (success)
            {
                ClearSuiteConfigInfo();
                DeleteUpdateServiceSavedState();
            }
        }

        private void LogInstallStatistics(InstallHistoryEntry entry)
        {
            this.Context.Statistics.LogInstalledUpdate(entry.UpdateId, new InstallStatistics(entry.Title, entry.Success, entry.ReturnCode));
        }

        /// <summary>
        /// Collects the matching activation packages from every committed update for every known
        /// serial number, then activates them now or defers them. Any exception is logged as an
        /// activation error instead of being thrown.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        public void Activate()
        {
            try
            {
                List<ActivationPackage> serialNumbersToActivate = new List<ActivationPackage>();
                // Every serial is paired with every committed update, so the number of calls is
                // the serial count times the update count.
                foreach (SerialNumber serial in this.SerialNumberManager.SerialNumbers.Values)
                {
                    foreach (var update in this.Updates)
                    {
                        serialNumbersToActivate.AddRange(update.GetMatchingActivationPackages(serial));
                    }
                }

                // With a reboot pending, activation is deferred. The packages are persisted to the
                // "Startup" "activate" key and activated on the next start by
                // ActivateSavedPackages.
                if (this.IsRebooting || this.NeedsReboot)
                {
                    // defer this until we've rebooted
                    SaveActivationPackages(serialNumbersToActivate);
                }
                else
                {
                    Activate(serialNumbersToActivate);
                }
            }
            catch (Exception ex)
            {
                this.Report.LogError(ErrorCode.ServiceActivationError, "UpdateEngine:Activate", false, ex,
                    "Exception activating");
            }
        }

        /// <summary>
        /// Writes nothing when there are no packages, so an existing Startup/activate value is left
        /// in place in that case.
        /// </summary>
        private void SaveActivationPackages(IEnumerable<ActivationPackage> packages)
        {
            string idList = String.Empty;
            foreach (ActivationPackage package in packages)
            {
                // The format is Package,Version,Serial for each package, with packages joined by
                // "|". For example, two packages give "P1,1.0,S1|P2,2.0,S2". Nothing is written
                // when the list is empty.
                string value = package.Product.Package + "," + package.Product.Version + "," + package.SerialNumber;
                if (!String.IsNullOrEmpty(idList))
                    idList += "|";
                idList += value;
            }
            if (!String.IsNullOrEmpty(idList))
            {
                this.Config.SetObject("Startup", "activate", idList);
            }
        }

        /// <summary>
        /// Skips the serial-number manager entirely for an empty list, and logs any activation
        /// exception instead of throwing it.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        private void Activate(List<ActivationPackage> serialNumbersToActivate)
        {
            try
            {
                if (serialNumbersToActivate.Count > 0)
                {
                    this.SerialNumberManager.ActivateSerialNumbers(serialNumbersToActivate);
                }
            }
            catch (Exception ex)
            {
                this.Report.LogError(ErrorCode.ServiceActivationError, "UpdateEngine:Activate(serialNumbersToActivate)", false, ex,
                    "Exception activating");
            }
        }

        // this is called at startup to pick up on any saved serial numbers from before a reboot
        public void ActivateSavedPackages()
        {
            // An absent key yields an empty string, which Split turns into one empty entry. That
            // entry is then skipped by the field-count test.
            List<ActivationPackage> serialNumbersToActivate = new List<ActivationPackage>();
            string[] packageList = this.Config.GetString("Startup", "activate", String.Empty).Split('|');
            foreach (string package in packageList)
            {
                string[] fields = package.Split(',');
                // Any entry that does not split into exactly 3 fields is skipped. This includes
                // the single empty entry produced when the key is absent.
                if (fields.Length == 3)
                {
                    // The fields are read in the same order SaveActivationPackages writes them:
                    // package, version, then serial. For example, "P1,1.0,S1|P2,2.0,S2" gives two
                    // packages.
                    ActivationPackage info = new ActivationPackage(new UpdateInfoLicensedProduct(fields[0], VersionUtils.ConvertToVersion(fields[1])), fields[2]);
                    serialNumbersToActivate.Add(info);
                }
            }
            if (serialNumbersToActivate.Count > 0)
            {
                this.Activate(serialNumbersToActivate);
            }

            // The key is removed even when nothing was activated, so the deferred activation runs
            // at most once.
            this.Config.RemoveObject("Startup", "activate");
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Plugins are loaded only while the plugin manager's list is empty. Once that list has
        /// entries it is returned as is, with no further load.
        /// </summary>
        private IEnumerable<IUpdatePlugin> GetPlugins()
        {
            // Plugins are loaded lazily on first use. A failed load throws, so every engine
            // operation that enumerates plugins can throw UpdateServiceException.
            if (!this.PluginManager.Plugins.Any()
                && !this.PluginManager.LoadPlugins(this))
            {
                throw new UpdateServiceException(ErrorType.PluginLoad, "Error loading plugins");
            }

            return this.PluginManager.Plugins;
        }

        /// <summary>
        /// Restores a previous check in stages and returns false at the first stage that fails:
        /// reading the state file, checksums, per-plugin catalog loads, matching the file set,
        /// rebuilding the updates, and loading notification responses. The later failure paths
        /// clear the committed list, so a half-loaded cache is not shown. With evaluate set, the
        /// catalogs are evaluated again instead of restoring the saved links.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        public bool LoadCachedCatalogs(bool evaluate, bool ignoreInvalidUpdates)
        {
            var engineState = LoadUpdateServiceStateFile();
            if (engineState == null)
            {
                this.Logger.LogInfo("No saved state file found. Not loading cache.");
                return false;
            }

            // Every recorded cache file that has a checksum must match before anything is loaded.
            // A single mismatch rejects the whole cache.
            var validator = new MD5FileValidation();
            // Entries with an empty checksum are not verified. Paths are rebuilt from the stored
            // file names with GetCatalogCachePath and checked through MD5FileValidation.
            foreach (var pluginCacheFile in engineState.PluginCacheFiles)
            {
                if (!string.IsNullOrEmpty(pluginCacheFile.Checksum) &&
                    !validator.Validate(this.Context.GetCatalogCachePath(pluginCacheFile.FileName), pluginCacheFile.Checksum))
                {
                    return false;
                }
            }

            // The notification file is verified only when the state names it and records a
            // checksum for it.
            if (engineState.NotificationCacheFile != null &&
                engineState.NotificationCacheFile.Checksum != null &&
                !validator.Validate(this.Context.GetCatalogCachePath(engineState.NotificationCacheFile.FileName), engineState.NotificationCacheFile.Checksum))
            {
                return false;
            }
            // Each file named in the state must actually be loaded by some plugin. Missing or
            // too-old files cause the cache to be rejected.
            var expectedPluginCacheFiles = engineState.PluginCacheFiles.ToDictionary(x => x.FileName, x => false);
            // Every file named in the state starts as unloaded. For example, if the state lists f0
            // and f1 and the plugin loads only f0 because f1 is too old, f1 stays false and the
            // cache is rejected below.
            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                var loadedFiles = new List<string>();
                // One plugin failing to load its catalogs rejects the whole cache and clears the
                // committed list, even when other plugins loaded successfully.
                if (!LoadCachedCatalogForPlugin(plugin, ignoreInvalidUpdates, out loadedFiles))
                {
                    this.Report.LogError(ErrorCode.CatalogLoadError, "UpdateEngine.LoadCachedCatalog", false, null, 
                        "Failed to load cached catalog for {0} plugin. Aborting.", plugin.UpdateMethod);
                    this.updateManager.ClearCommittedUpdates();

                    return false;
                }
                // A loaded file that the state does not name is added to the dictionary as true,
                // so it never causes a rejection.
                loadedFiles.ForEach(x => expectedPluginCacheFiles[x] = true);
            }
            if (expectedPluginCacheFiles.Values.Any(value => !value))
            {
                this.Report.LogError(ErrorCode.CatalogLoadError, "UpdateEngine.LoadCachedCatalog", false, null, "Not all expected cached catalogs were loaded. Aborting.");
                this.updateManager.ClearCommittedUpdates();

                return false;
            }

            if (evaluate)
            {
                // The evaluation passes run with CancellationToken.None, so this path cannot be
                // cancelled, and the notification check is not run. The commit uses the check type
                // saved in the state.
                this.EvaluateUpdates(engineState.CheckType, CancellationToken.None);
                this.EvaluateUpdates2(engineState.CheckType, CancellationToken.None);
                this.CommitUpdateList(engineState.CheckType);
            }
            else
            {
                // Without evaluation, the saved update links are rebuilt and committed, and then
                // every plugin must accept the cached updates under the All check type.
                if (!this.ApplySavedEngineState(engineState))
                {
                    return false;
                }

                this.CommitUpdateList(engineState.CheckType);

                // The first plugin that rejects the cached updates returns false without clearing
                // the committed list.
                foreach (IUpdatePlugin plugin in GetPlugins())
                {
                    if (!plugin.EvaluateCachedUpdates(this.Updates, OptionsUpdateSearchType.All))
                    {
                        return false;
                    }
                }
            }

            if (engineState.NotificationCacheFile != null)
            {
                try
                {
                    // Notification responses are loaded after the commit because they are applied
                    // to the committed Updates.
                    this.NotifyManager.LoadNotificationResponse(Updates, this.Context.GetCatalogCachePath(engineState.NotificationCacheFile.FileName));
                }
                catch (Exception ex)
                {
                    this.Report.LogError(ErrorCode.CatalogLoadError, "UpdateEngine.LoadCacheCatalogs", false, ex,
                        "Failed to load notification cache");

                    this.updateManager.ClearCommittedUpdates();

                    return false;
                }
            }
            
            // A valid cache that holds zero updates still returns false, which makes the caller
            // perform a live check.
            return this.UpdateCount > 0;
        }

        public bool IsUpdateServiceUpdateAvailable()
        {
            return this.Updates.Any(u => u.IsSelfUpdate);
        }

        /// <summary>
        /// The first self update found becomes the candidate, and a later one replaces it only when
        /// IsBetterSelfUpdate says it is better than the current candidate. With no self updates
        /// the result is null.
        /// </summary>
        public Update FindBestSelfUpdate()
        {
            Update bestSelfUpdate = null;
            foreach (Update update in this.Updates)
            {
                if (update.IsSelfUpdate)
                {
                    // Each update is compared only with the current best, not with every other
                    // update.
                    if (bestSelfUpdate == null || update.IsBetterSelfUpdate(bestSelfUpdate))
                    {
                        bestSelfUpdate = update;
                    }
                }
            }

            return bestSelfUpdate;
        }

        /// <summary>
        /// Resets both the download and install lists in every plugin before marking only the best
        /// self update, so nothing else stays selected. Returns false and changes nothing when no
        /// self update exists.
        /// </summary>
        public bool SetInstallOnlyForUpdateServiceUpdate()
        {
            Update bestSelfUpdate = FindBestSelfUpdate();
            if (bestSelfUpdate != null)
            {
                ResetDownloads(true, true);
                bestSelfUpdate.SetInstall();

                return true;
            }

            return false;
        }

        public bool HasUrgentUpdatesToInstall()
        {
            foreach (Update relevantUpdate in this.Updates)
            {
                if (relevantUpdate.Severity.IsUrgent && relevantUpdate.CanBeDownloaded)
                {
                    // If we're supposed to download this update but some kind of error occurred,
                    // the update is incompletable. We no longer have access to the actual install files, so there's no
                    // reason to check if the update is incompletable.
                    // We do not add this error state to IsStateIncomplete because it is possible for the state to be error
                    // after downloading and later while installing.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Whether an update counts as incomplete depends on the current download mode.
        /// </summary>
        public bool HasIncompleteUpdates()
        {
            return Updates.Any(u => u.IsStateIncomplete(this.Options.DownloadMode));
        }

        /// <summary>
        /// Resets incomplete updates and the plugins' data, then removes the suite config,
        /// optionally deletes the suite folder, deletes the in-progress directory and removes the
        /// saved state. Each file-system step has its own error handling, so one failure does not
        /// stop the later steps.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        public void DiscardIncompleteUpdates(bool discardSuite)
        {
            this.Logger.Log("UpdateEngine.DiscardIncompleteUpdates", "Begin");

            foreach (Update update in this.Updates)
            {
                update.DiscardIncompleteUpdate(this.Options.DownloadMode);
            }

            // Each plugin also resets its catalog here, so nothing cached in memory from the last
            // check survives the discard.
            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                plugin.DiscardIncompleteUpdates();
                plugin.ResetCatalog();
            }

            try
            {
                Config.RemoveSection("Suite");
            }
            catch (Exception ex)
            {
                this.Report.LogError(ErrorCode.ConfigFileError, "Engine.DiscardIncompleteUpdates", false, ex,
                    "There was an error removing the [Suite] section from the config file");
            }
            // The folder to delete comes from SuiteFolder, which is set only by PrepareSuitePaths.
            // When that has not run on this instance, no suite folder is deleted here.
            if (discardSuite)
            {
                try
                {
                    if (!string.IsNullOrEmpty(this.SuiteFolder))
                    {
                        DirectoryInfo di = new DirectoryInfo(this.SuiteFolder);
                        if (di.Exists)
                        {
                            FileUtils.ReallyDeleteDirectory(di, false);
                        }
                        this.SuiteFolder = string.Empty;
                    }
                }
                catch (Exception ex)
                {
                    this.Report.LogError(ErrorCode.ConfigFileError, "UpdateEngine.DiscardIncompleteUpdates", false, ex,
                        "Error deleting suite");
                }
            }
            ClearSuiteConfigInfo();

            try
            {
                // The in-progress directory is deleted whatever the value of SaveWork, unlike in
                // CleanUpInstall.
                string inProgressDir = Context.InProgressDir;
                if (System.IO.Directory.Exists(inProgressDir))
                {
                    FileUtils.ReallyDeleteDirectory(new DirectoryInfo(inProgressDir), false);
                }
            }
            catch (Exception ex)
            {
                this.Report.LogError(ErrorCode.ConfigFileError, "UpdateEngine:DiscardIncompleteUpdates", false, ex,
                    "There was an error deleting the in-progress directory");
            }

            DeleteUpdateServiceSavedState();

            this.Logger.Log("UpdateEngine.DiscardIncompleteUpdates", "Done");
        }

        /// <summary>
        /// Clears both session values in the context.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        public void DiscardSavedSession()
        {
            this.Context.SessionSaved = null;
            this.Context.SessionSavedTimeStamp = null;
        }

        /// <summary>
        /// Stores the display names of the committed updates that are incomplete under the current
        /// download mode, with the current time. An exception is logged instead of being thrown.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        public void SaveIncompleteUpdates()
        {
            try
            {
                this.Context.SessionSaved = Updates.Where(update => update.IsStateIncomplete(this.Options.DownloadMode)).Select(update => update.DisplayName);
                this.Context.SessionSavedTimeStamp = DateTime.Now;
            }
            catch (Exception ex)
            {
                this.Report.LogError(ErrorCode.ConfigRegistryError, "UpdateEngine.SaveIncompleteUpdates", false, ex,
                    "Error saving session to config");
            }
        }

        /// <summary>
        /// Deletes downloaded files, extracted directories and, when asked, the suite folder, then
        /// clears the suite config and saved state. Each deletion failure is logged and the
        /// remaining deletions go on.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        public void DiscardSavedUpdates(bool discardSuite)
        {
            this.Logger.Log("UpdateEngine.DiscardSavedUpdates", "Begin");

            foreach (IUpdatePlugin plugin in GetPlugins())
            {
                // The keys of the DownloadCache section are themselves file paths. Each existing
                // file is deleted and the section is removed afterwards.
                string[] downloadCacheKeys = Config.GetItems("DownloadCache");
                foreach (string key in downloadCacheKeys)
                {
                    if (System.IO.File.Exists(key))
                    {
                        try
                        {
                            this.Logger.LogInfo("Deleting update - " + key);
                            System.IO.File.Delete(key);
                        }
                        catch (Exception ex)
                        {
                            this.Report.LogError(ErrorCode.FileDeleteError, "UpdateEngine.DiscardSavedUpdates", false, ex,
                                "Failed to delete update download file {0}", key);
                        }
                    }
                }

                Config.RemoveSection("DownloadCache");
            }

            // In UncompressUpdates the directory path is the value of each key, not the key
            // itself.
            string[] uncompressCacheKeys = Config.GetItems("UncompressUpdates");
            foreach (var key in uncompressCacheKeys)
            {
                string dir = Config.GetString("UncompressUpdates", key, string.Empty);
                if (!string.IsNullOrEmpty(dir) && System.IO.Directory.Exists(dir))
                {
                    try
                    {
                        this.Logger.LogInfo("Deleting update - " + dir);
                        FileUtils.ReallyDeleteDirectory(new DirectoryInfo(dir), false);
                    }
                    catch (Exception ex)
                    {
                        this.Report.LogError(ErrorCode.FileDeleteError, "UpdateEngine.DiscardSavedUpdates", false, ex,
                            "Failed to delete extracted update directory {0}", dir);
                    }
                }
            }
            Config.RemoveSection("UncompressUpdates");

            if (discardSuite)
            {
                // The suite path is read from the config rather than from SuiteFolder, so a folder
                // prepared in an earlier process can still be found.
                string suitePath = Config.GetString("Suite", "Path", string.Empty);
                if (!string.IsNullOrEmpty(suitePath) && System.IO.Directory.Exists(suitePath))
                {
                    try
                    {
                        this.Logger.LogInfo("Deleting suite - " + suitePath);
                        FileUtils.ReallyDeleteDirectory(new DirectoryInfo(suitePath), false);
                    }
                    catch (Exception ex)
                    {
                        this.Report.LogError(ErrorCode.FileDeleteError, "UpdateEngine.DiscardSavedUpdates", false, ex,
                            "Failed to delete suite directory {0}", suitePath);
                    }
                }
            }

            ClearSuiteConfigInfo();

            DeleteUpdateServiceSavedState();

            this.Logger.Log("UpdateEngine.DiscardSavedUpdates", "Done");
        }

        /// <summary>
        /// Removes the Suite, SuiteUpdates and UpdateStates sections, each in its own try block so
        /// that a failure on one does not skip the others.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        public void ClearSuiteConfigInfo()
        {
            try
            {
                Config.RemoveSection("Suite");
            }
            catch (Exception ex)
            {
                this.Report.LogError(ErrorCode.ConfigFileError, "UpdateEngine:ClearSuiteConfigInfo", false, ex,
                    "There was an error removing the [Suite] section from the config file");
            }

            try
            {
                Config.RemoveSection("SuiteUpdates");
            }
            catch (Exception ex)
            {
                this.Report.LogError(ErrorCode.ConfigFileError, "UpdateEngine:ClearSuiteConfigInfo", false, ex,
                    "There was an error removing the [SuiteUpdates] section from the config file");
            }

            try
            {
                Config.RemoveSection("UpdateStates");
            }
            catch (Exception ex)
            {
                this.Report.LogError(ErrorCode.ConfigFileError, "UpdateEngine:ClearSuiteConfigInfo", false, ex,
                    "There was an error removing the [UpdateStates] section from the config file");
            }
        }

        /// <summary>
        /// Resolves rules-engine conditions and overrides by repeated passes until no update's
        /// removed state changes, the same removed set appears twice, or the cap is reached.
        /// Removed updates and removed chains are then detached, and dependency clusters are merged
        /// into base updates.
        /// </summary>
        void EvaluateConditionsAndOverrides()
        {
            this.Logger.Log("UpdateEngine.EvaluateConditionsAndOverrides", "Begin");

            // The delay-remove list lets a failing update be marked during enumeration and removed
            // only after the foreach has finished.
            ListDelayRemove<Update> conditionalUpdates = FindUpdatesWithConditionsOrOverrides(WorkingUpdates);
            Dictionary<Update, string> removedUpdates = new Dictionary<Update, string>(); // Update -> Reason for removal
            // The rules engine is reset and given fresh system information before any condition is
            // registered, so conditions from the precondition step of an earlier check do not
            // remain.
            this.RulesEngine.Reset();

            Record.LogInfo(this.Logger, "    Collecting system info");
            this.RulesEngine.CollectSystemInformation(this.PackageSource);
            Record.LogInfo(this.Logger, "    Done collecting system info");

            // Conditions that fail to register are dropped here, both from the conditional list
            // and from the working list, before the first pass.
            this.AddRulesEngineConditions(ref conditionalUpdates);

            // Each pass's removed set is kept. For example, if pass 1 removes {A}, pass 2 removes
            // {A, B} and pass 3 removes {A} again, the loop stops at pass 3. With no conditional
            // updates the cap is 0 and no pass runs.
            List<HashSet<Update>> pastRemovedSets = new List<HashSet<Update>>();

            // The loop is capped at the number of conditional updates. Each iteration can flip
            // each update's removed state at most once, so this bounds the work even when the
            // overrides never settle. For example, 4 conditional updates give at most 4 passes.
            int maxIterations = conditionalUpdates.Count;

            // Prevent infinite loops
            for (int i = 1; i <= maxIterations; i++)
            {
                Record.LogInfo(this.Logger, "    Begin iteration {0} (max iterations: {1})", i, maxIterations);
                if (!EvaluateConditionsAndOverridesOnce(ref conditionalUpdates, ref removedUpdates))
                {
                    Record.LogInfo(this.Logger, "    End iteration " + i + ". Stopping - no condition changes found");
                    break;
                }

                // Keep track of removed updates
                HashSet<Update> removedUpdateSet = new HashSet<Update>(removedUpdates.Keys);

                // If we've already seen the same set of removed updates, we're getting into a circular
                // dependency situation that will never resolve, so just stop
                if (pastRemovedSets.Any(pastSet => pastSet.SetEquals(removedUpdateSet)))
                {
                    Record.LogInfo(this.Logger, "    End iteration " + i + ". Stopping - found circular dependency");
                    break;
                }

                pastRemovedSets.Add(removedUpdateSet);

                Record.LogInfo(this.Logger, "    End iteration " + i);
            }

            // Remove updates/chains as needed from working updates
            foreach (Update update in this.WorkingUpdates)
            {
                // A removed base update is reported as it is. For a kept base, only those of its
                // direct chains that were removed are reported and detached.
                if (removedUpdates.ContainsKey(update))
                {
                    Record.ReportRemovedUpdate(this.Context, update, removedUpdates[update], true, false);
                }
                else if (update.ChainedUpdates.Any())
                {
                    List<Update> toRemove = new List<Update>();
                    foreach (Update chainedUpdate in update.ChainedUpdates)
                    {
                        if (removedUpdates.ContainsKey(chainedUpdate))
                        {
                            Record.ReportRemovedUpdate(this.Context, chainedUpdate, removedUpdates[chainedUpdate], true, false);
                            toRemove.Add(chainedUpdate);
                        }
                    }

                    update.RemoveChainedUpdates(toRemove);
                }
            }
            // Removing the keys also takes out the chains of removed base updates, and those
            // chains are reported separately.
            List<Update> chainedRemoved = new List<Update>();
            this.updateManager.RemoveWorkingUpdates(removedUpdates.Keys, chainedRemoved);
            Record.ReportRemovedUpdates(this.Context, chainedRemoved, "Chained to update which was removed.", true, false);

            // This runs only after the final removal, so the merged clusters refer only to updates
            // that survived.
            foreach (Update update in this.WorkingUpdates)
            {
                CollectRecursiveDependencies(update);
            }

            this.Logger.Log("UpdateEngine.EvaluateConditionsAndOverrides", "End");
        }

        /// <summary>
        /// Registers each conditional update's rules under the update's id, which is the key
        /// GetResult is later called with. Updates that are conditional only because of overrides
        /// register nothing. A registration error removes the update from the conditional list and
        /// from the working list, together with its chains.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        void AddRulesEngineConditions(ref ListDelayRemove<Update> conditionalUpdates)
        {
            Record.LogInfo(this.Logger, "    Adding conditions to rules engine. There are {0} conditions to evaluate.", conditionalUpdates.Count);
            List<Update> updatesToRemove = new List<Update>();
            foreach (Update update in conditionalUpdates)
            {
                try
                {
                    // An update with no rules-engine conditions is skipped here. It stays in the
                    // conditional list so that its overrides are still evaluated.
                    if (update.HasRulesEngineConditions)
                        this.RulesEngine.AddCondition(update.Id, update.RulesEngineConditions);
                }
                catch (Exception ex)
                {
                    this.Report.LogError(ErrorCode.RulesEngineError, "UpdateEngine:EvaluateConditionsAndOverrides", false, ex,
                        "Error evaluating condition for update " + update.Id);
                    Record.ReportRemovedUpdate(this.Context, update, "Error evaluating rules engine condition", true, false);
                    conditionalUpdates.DelayRemove(update);
                    updatesToRemove.Add(update);
                }
            }
            // Removal waits until enumeration has finished, so the conditional list is not changed
            // while the foreach is reading it.
            if (updatesToRemove.Any())
            {
                conditionalUpdates.PerformRemove();

                List<Update> chainedRemoved = new List<Update>();
                updateManager.RemoveWorkingUpdates(updatesToRemove, chainedRemoved);
                Record.ReportRemovedUpdates(this.Context, chainedRemoved, "Chained to update with error evaluating rules engine condition", true, false);
            }
            Record.LogInfo(this.Logger, "    Done adding conditions to rules engine.");
        }

        /// <summary>
        /// Runs one pass and returns whether any update moved into or out of the removed set. For
        /// example, A with no condition is overridden by B, and B's condition is false. With a cap
        /// of 2, pass 1 removes A and B. In pass 2, B is removed, so A has no active override and
        /// is restored. The result keeps A and removes B.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        bool EvaluateConditionsAndOverridesOnce(ref ListDelayRemove<Update> conditionalUpdates, ref Dictionary<Update, string> removedUpdates)
        {
            bool updateStateChanged = false;

            // Generate list of updates that can be available
            Record.LogInfo(this.Logger, "    Creating list of available updates");
            // The available list holds the updates that are not removed, plus their recursive
            // chains, so a condition can see chained updates as available.
            List<Update> updatesAvailable = new List<Update>();
            foreach (Update update in this.WorkingUpdates)
            {
                if (!removedUpdates.ContainsKey(update))
                {
                    updatesAvailable.AddRange(update.UpdateAndChainedUpdatesRecursive);
                }

                // The dependency lists are cleared even for removed updates. This stops clusters
                // from a previous pass from accumulating.
                update.RequiredDependencies.Clear();
                update.DependentDependencies.Clear();
                update.DisallowedDependencies.Clear();

                foreach (var chained in update.ChainedUpdatesRecursive)
                {
                    chained.RequiredDependencies.Clear();
                    chained.DependentDependencies.Clear();
                    chained.DisallowedDependencies.Clear();
                }
            }

            // Set available updates
            Record.LogInfo(this.Logger, "    Setting available updates in rules engine. There are {0} available updates.", updatesAvailable.Count);
            // The available updates are set again on every pass, because the removed set changes
            // between passes.
            this.RulesEngine.ClearInstallingInfo();
            this.RulesEngine.SetAvailableUpdates(updatesAvailable);

            // Evaluate conditions and gather results
            Record.LogInfo(this.Logger, "    Calling rules engine to evaluate all conditions");
            this.RulesEngine.EvaluateConditions(WsRulesEngineOptions.EvaluateAvailableNotInstalled);

            Record.LogInfo(this.Logger, "    Rules engine is done evaluating conditions");

            List<Update> updatesToRemove = new List<Update>();
            foreach (Update update in conditionalUpdates)
            {
                try
                {
                    // An update with no rules engine condition counts as allowed by its condition.
                    // From there only overrides can remove it.
                    bool overridden = true;
                    string reason = string.Empty;

                    if (update.HasRulesEngineConditions)
                    {
                        // The result is read with the same id under which AddRulesEngineConditions
                        // registered the condition.
                        overridden = this.RulesEngine.GetResult(update.Id);
                    }

                    if (overridden)
                    {
                        // Overrides can cause other updates to no longer be overridden during each iteration, but do not add additional
                        // overrides. So, remove any overriding updates that have already been removed.
                        var overridesThatAreActive = update.OverriddenBy.Except(removedUpdates.Keys);
                        if (overridesThatAreActive.Any())
                        {
                            overridden = false;
                            reason = StringUtils.FormatInvariant("Overridden by the following updates: {0}", string.Join(", ", overridesThatAreActive.Select(u => u.NameForLogging)));
                        }
                    }
                    else
                    {
                        reason = "Rules engine condition is false";
                    }

                    // Membership in removedUpdates can change in both directions on each pass.
                    // Every change sets updateStateChanged, which keeps the outer loop running.
                    if (!removedUpdates.ContainsKey(update))
                    {
                        // Update can be removed
                        if (!overridden)
                        {
                            if (update.IsChained)
                            {
                                reason = reason + " (Update is chained)";
                            }

                            removedUpdates.Add(update, reason);
                            updateStateChanged = true;
                        }
                    }
                    else
                    {
                        // Update can be added back
                        if (overridden)
                        {
                            removedUpdates.Remove(update);
                            updateStateChanged = true;
                        }
                    }

                    // The dependency clusters are rebuilt on every pass, because the pass above
                    // clears them for every working update and its chains.
                    this.EvaluateRequiredAndDisallowedUpdates(update);
                }
                catch (Exception ex)
                {
                    this.Report.LogError(ErrorCode.RulesEngineError, "UpdateEngine:EvaluateConditionsAndOverrides", false, ex,
                        "Error evaluating rules engine condition or override for update " + update.Id);
                    Record.ReportRemovedUpdate(this.Context, update, "Error evaluating rules engine condition or update override", true, false);
                    // A failure during the pass is handled the same way as a registration failure:
                    // report the update, drop it from the conditional list after the loop, and
                    // remove it with its chains.
                    conditionalUpdates.DelayRemove(update);
                    updatesToRemove.Add(update);
                }
            }
            if (updatesToRemove.Any())
            {
                conditionalUpdates.PerformRemove();

                List<Update> chainedRemoved = new List<Update>();
                this.updateManager.RemoveWorkingUpdates(updatesToRemove, chainedRemoved);
                Record.ReportRemovedUpdates(this.Context, chainedRemoved, "Chained to update with error evaluating rules engine condition or update override", true, false);
            }
            Record.LogInfo(this.Logger, "    Done evaluating rules engine conditions and update overrides for this iteration.");
            return updateStateChanged;
        }

        /// <summary>
        /// Only updates with rules-engine conditions get clusters. For each required bucket, one
        /// cluster owned by the update is shared by the update's required list and by each bucket
        /// member's dependent list. Each disallowed update gives two clusters, one in each
        /// direction. For example, buckets {[X, Y]} and disallowed [Z] on U give U one required
        /// cluster, which X and Y also hold, plus U→Z and Z→U clusters.
        /// </summary>
        private void EvaluateRequiredAndDisallowedUpdates(Update update)
        {
            if (update.HasRulesEngineConditions)
            {
                Dictionary<string, List<Update>> requiredDependencyBuckets;
                List<Update> disallowedDependencies;
                this.RulesEngine.GetRequiredUpdates(update.Id, out requiredDependencyBuckets, out disallowedDependencies);

                // Given a (not yet known) reason for a required update, build a cluster blocking all dependencies
                foreach (var dependencies in requiredDependencyBuckets.Values)
                {
                    // The same cluster object goes into several lists, so later edits to it, such
                    // as the replacements in CollectRecursiveDependencies, are seen from all of
                    // them.
                    var dependencyCluster = new DependencyCluster(update);
                    dependencyCluster.AddAntidependents(dependencies);

                    update.RequiredDependencies.Add(dependencyCluster);

                    // Let other updates know about the reverse dependency
                    foreach (Update dependency in dependencies)
                    {
                        dependency.DependentDependencies.Add(dependencyCluster);
                    }
                }

                // Given a (not yet known) reason for a disallowed update, build a cluster blocking all ways to enable the disallowed update
                foreach (var dependency in disallowedDependencies)
                {
                    // The first cluster blocks Z for U, and the second, built below, blocks U for
                    // Z, so the conflict can be resolved from either side.
                    var dependencyCluster = new DependencyCluster(update);
                    dependencyCluster.AddAntidependent(dependency);

                    update.DisallowedDependencies.Add(dependencyCluster);

                    // Let the disallowed update know that it can't be depended on
                    dependencyCluster = new DependencyCluster(dependency);
                    dependencyCluster.AddAntidependent(update);

                    dependency.DisallowedDependencies.Add(dependencyCluster);
                }
            }
        }

        /// <summary>
        /// Only direct chains are examined, not chains of chains. An update qualifies when it has a
        /// rules-engine condition or at least one overrider.
        /// </summary>
        static ListDelayRemove<Update> FindUpdatesWithConditionsOrOverrides(IEnumerable<Update> workingUpdates)
        {
            ListDelayRemove<Update> conditionalUpdates = new ListDelayRemove<Update>();
            foreach (Update update in workingUpdates)
            {
                if (update.HasRulesEngineConditions || update.OverriddenBy.Any())
                {
                    conditionalUpdates.Add(update);
                }

                // Chained updates are included because they are no longer in the working list but
                // can still be removed by conditions.
                foreach (Update chainedUpdate in update.ChainedUpdates)
                {
                    if (chainedUpdate.HasRulesEngineConditions || chainedUpdate.OverriddenBy.Any())
                    {
                        conditionalUpdates.Add(chainedUpdate);
                    }
                }
            }
            return conditionalUpdates;
        }

        /// <summary>
        /// Runs a separate rules-engine session for preconditions and conditional fields. It
        /// registers every condition, drops updates whose registration failed, evaluates once, and
        /// applies the results. It then removes the updates whose results failed and, in a critical
        /// check, the updates that are no longer critical.
        /// </summary>
        private void EvaluatePreconditionsAndConditionalFields(OptionsUpdateSearchType searchType)
        {
            this.Logger.Log("UpdateEngine.EvaluatePreconditionsAndConditionalFields", "Begin");

            // The engine is reset and re-primed here, so conditions registered during override
            // evaluation do not mix with this session.
            this.RulesEngine.Reset();
            this.RulesEngine.CollectSystemInformation(this.PackageSource);
            this.RulesEngine.ClearInstallingInfo();
            // Only the working updates are set as available, without their chains, unlike during
            // condition and override evaluation.
            this.RulesEngine.SetAvailableUpdates(this.WorkingUpdates);

            List<Update> updatesToRemove = new List<Update>();

            foreach (Update update in WorkingUpdates)
            {
                // All conditions are registered before the single EvaluateConditions call. Results
                // are read only after that evaluation.
                AddPreconditionsToRulesEngine(update, updatesToRemove);
                AddConditionalFieldsConditionToRulesEngine(update, updatesToRemove);
            }

            // Failures found while registering conditions are removed here, before evaluation.
            // updatesToRemove is not cleared afterwards, so the second removal below passes these
            // updates again.
            List<Update> chainedRemoved = new List<Update>();
            this.updateManager.RemoveWorkingUpdates(updatesToRemove, chainedRemoved);
            Record.ReportRemovedUpdates(this.Context, chainedRemoved, "Chained to update with error evaluating precondition or conditional field condition.", true, false);

            // One evaluation covers every registered precondition and conditional-field condition
            // of every remaining update.
            this.RulesEngine.EvaluateConditions(WsRulesEngineOptions.EvaluateAvailableNotInstalled);

            List<Update> nonCriticalUpdates = new List<Update>();
            foreach (Update update in WorkingUpdates)
            {
                ProcessPreconditionResults(update, updatesToRemove);
                ProcessConditionalFieldsCondition(update, updatesToRemove);

                // In a critical check, an update that stops being critical after its preconditions
                // and fields are applied is dropped here.
                if (searchType == OptionsUpdateSearchType.Critical && !update.Severity.IsCritical)
                {
                    // We seem to be encountering cases where updates that used to be critical become non-critical due to preconditions.
                    // Remove non-critical updates if doing a critical update check.
                    nonCriticalUpdates.Add(update);
                }
            }

            chainedRemoved.Clear();
            this.updateManager.RemoveWorkingUpdates(updatesToRemove, chainedRemoved);
            Record.ReportRemovedUpdates(this.Context, chainedRemoved, "Chained to update with error evaluating precondition or conditional field condition", true, false);

            // Updates dropped as non-critical are reported themselves, with no separate report for
            // their chains.
            this.updateManager.RemoveWorkingUpdates(nonCriticalUpdates);
            Record.ReportRemovedUpdates(this.Context, nonCriticalUpdates, "Update has become non-critical during a critical check", true, false);

            this.Logger.Log("UpdateEngine.EvaluatePreconditionsAndConditionalFields", "End");
        }

        /// <summary>
        /// Registers each precondition under its own id. An update is added to the removal list
        /// once for every precondition that fails, so two failing preconditions add it twice.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        private void AddPreconditionsToRulesEngine(Update update, IList<Update> updatesToRemove)
        {
            foreach (Precondition precondition in update.Preconditions)
            {
                try
                {
                    this.RulesEngine.AddCondition(precondition.Id, precondition.Conditions);
                }
                catch (Exception ex)
                {
                    // The update stays in the working list until the caller performs the removal.
                    updatesToRemove.Add(update);
                    this.Report.LogError(ErrorCode.UpdateParsingError, "UpdateEngine:EvaluatePreconditionsAndConditionalFields", false, ex,
                        "Error evaluating precondition for update " + update.Id);
                    Record.ReportRemovedUpdate(this.Context, update, "Error evaluating precondition", true, false);
                }
            }
        }

        /// <summary>
        /// A true precondition result adds an inhibitor notification built from the precondition's
        /// text and marks the precondition true. A false result leaves ConditionValue unchanged.
        /// Errors mark the update for removal.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        private void ProcessPreconditionResults(Update update, IList<Update> updatesToRemove)
        {
            foreach (Precondition precondition in update.Preconditions)
            {
                try
                {
                    if (this.RulesEngine.GetResult(precondition.Id))
                    {
                        var notification = new Notification(UpdateNotificationType.PreconditionNotice)
                        {
                            Title = precondition.Title,
                            Description = precondition.Text,
                            Url = precondition.Url,
                            Severity = precondition.Severity,
                            TargetApplication = NotificationTargetApplication.Inhibitor,
                        };
                        update.AddNotification(notification);

                        // Only the true case is written, so a value set by an earlier evaluation
                        // is not reset here.
                        precondition.ConditionValue = true;

                        this.Logger.LogInfo("    --- Precondition shown for " + update.NameForLogging + ": Rules engine condition is true.");
                    }
                }
                catch (Exception ex)
                {
                    updatesToRemove.Add(update);
                    this.Report.LogError(ErrorCode.UpdateParsingError, "UpdateEngine:EvaluatePreconditionsAndConditionalFields", false, ex,
                        "Error evaluating precondition for update " + update.Id);
                    Record.ReportRemovedUpdate(this.Context, update, "Error evaluating precondition", true, false);
                }
            }
        }

        /// <summary>
        /// Conditional-field sets with empty conditions are not registered.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        private void AddConditionalFieldsConditionToRulesEngine(Update update, IList<Update> updatesToRemove)
        {
            foreach (ConditionalFields conditionalFields in update.ConditionalFields)
            {
                try
                {
                    if (!string.IsNullOrEmpty(conditionalFields.Conditions))
                    {
                        this.RulesEngine.AddCondition(conditionalFields.Id, conditionalFields.Conditions);
                    }
                }
                catch (Exception ex)
                {
                    updatesToRemove.Add(update);
                    this.Report.LogError(ErrorCode.UpdateParsingError, "UpdateEngine:EvaluateConditionalFields", false, ex,
                        "Error evaluating conditional fields for update " + update.Id);
                    Record.ReportRemovedUpdate(this.Context, update, "Error evaluating conditional fields", true, false);
                }
            }
        }

        /// <summary>
        /// Restores the defaults, then applies the first conditional-field set whose rules-engine
        /// result is true, in list order. Errors mark the update for removal and the loop moves on
        /// to the next set.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        private void ProcessConditionalFieldsCondition(Update update, IList<Update> updatesToRemove)
        {
            // The defaults are restored first so that a stale override from an earlier evaluation
            // cannot remain. Only the first matching set of conditional fields is applied, because
            // of the break.
            update.RestoreConditionalFieldDefaults();

            foreach (ConditionalFields conditionalFields in update.ConditionalFields)
            {
                try
                {
                    // A set that throws here does not stop the loop, so a later set can still be
                    // applied to an update that is already marked for removal.
                    if (this.RulesEngine.GetResult(conditionalFields.Id))
                    {
                        update.ApplyConditionalFields(conditionalFields);
                        this.Logger.LogInfo("    --- Update " + update.NameForLogging + " has conditional fields overridden.");
                        break;
                    }
                }
                catch (Exception ex)
                {
                    updatesToRemove.Add(update);
                    this.Report.LogError(ErrorCode.UpdateParsingError, "UpdateEngine:EvaluateConditionalFields", false, ex,
                        "Error evaluating conditional fields for update " + update.Id);
                    Record.ReportRemovedUpdate(this.Context, update, "Error evaluating conditional fields", true, false);
                }
            }
        }

        /// <summary>
        /// The clusters of each directly chained update are folded into its base update. This makes
        /// the base update and its chains act as one unit for dependency resolution.
        /// </summary>
        static void CollectRecursiveDependencies(Update update)
        {
            // Only direct chains are merged. Each chained update's clusters are also added to the
            // base's lists, while the chained update still holds the same objects, so edits made
            // here are seen through both.
            foreach (var update2 in update.ChainedUpdates)
            {
                // Merge dependencies for an update with its chains

                // Required dependencies - allow the most permissive version, not versions which would still require the chains to be blocked
                foreach (var cluster in update2.RequiredDependencies)
                {
                    // The block cluster stays the same, since what is required is still required with a chained update
                    // The allow cluster changes, since the required updates might be more restrictive
                    cluster.ReplaceDependent(update);
                    update.RequiredDependencies.Add(cluster);
                }

                // Dependent dependencies - update the allow cluster to be just the base update, so a dependent update can depend on any of the bundle's chains
                foreach (var cluster in update2.DependentDependencies)
                {
                    // The block cluster changes, since a dependent update might depend on a different chain
                    // The allow cluster stays the same, since the only way to enable a dependent update is by enabling its dependencies
                    cluster.ReplaceAntidependent(update2, update);
                    update.DependentDependencies.Add(cluster);
                }

                // Disallowed dependencies - when adding to the chain, block this cluster and the chained block with any dependent updates
                foreach (var cluster in update2.DisallowedDependencies)
                {
                    // Add the expected disallowed cluster, if there are any dependents
                    cluster.ReplaceAntidependent(update2, update);
                    update.DisallowedDependencies.Add(cluster);

                    // The cluster we just added has one of its disallowed antecedents changed from the chain to
                    // the base update. We already know that we want to avoid that antecedent, so we don't really
                    // need to avoid the base update itself. But to resolve conflicting updates that went into
                    // the chain together, we need to block something that we actually desire. So we'll now make a
                    // cluster inverting the chain and the cluster we just added, to make  the chain undesirable.
                    if (cluster.BestAntidependent != null)
                    {
                        var newCluster = new DependencyCluster(cluster.BestAntidependent);
                        newCluster.AddAntidependent(update);
                        cluster.BestAntidependent.DisallowedDependencies.Add(newCluster);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Submits the engine report first, then the notify manager's report.
        /// </summary>
        public void SubmitReport()
        {
            this.Report.Submit();
            this.NotifyManager.SubmitReport();
        }

        /// <summary>
        /// A virtual method, so a subclass can replace how the ping is made. The base version asks
        /// the web pipeline.
        /// </summary>
        protected virtual PipelinePingStatus PingPipeline(UpdateCheckInvokerType checkInvokerType)
        {
            return this.Pipeline.PipelinePing(checkInvokerType);
        }

        /// <summary>
        /// Deletes the old state, then writes the staged catalogs, the notification response if one
        /// was recorded, and the state file listing the committed updates, serials, cache file
        /// names and check type. A catalog whose write fails is still named in the state, and a
        /// later LoadCachedCatalogs rejects the cache when that file cannot be loaded.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        public void SaveUpdateServiceState()
        {
            // Old state and catalog files are removed first, so files from an earlier check cannot
            // be mixed with the current ones.
            this.DeleteUpdateServiceSavedState();

            // The cache folder is created when it is absent, because the catalog writes that
            // follow need it.
            if (!Directory.Exists(this.Context.PluginCatalogCacheFolder))
            {
                Directory.CreateDirectory(this.Context.PluginCatalogCacheFolder);
            }

            // Each write has its own try block, so one failed file does not stop the others.
            foreach (KeyValuePair<string, string> file in this.pluginCacheFiles)
            {
                try
                {
                    File.WriteAllText(file.Key, file.Value);
                }
                catch (Exception ex)
                {
                    this.Report.LogError(ErrorCode.FileWriteError, "UpdateEngine.WritePluginCacheFilesToDisk",
                                         false, ex, "File.WriteAllText threw exception for file {0}.", file.Key);
                }
            }

            // The notification response is saved only when a Normal or All commit has recorded a
            // file name for it.
            if (!string.IsNullOrEmpty(notificationCacheFile))
            {
                this.NotifyManager.SaveNotificationResponse(notificationCacheFile);
            }
            // Only file names are stored. Loading rebuilds the full paths through
            // GetCatalogCachePath.
            EngineState.SaveStateFile(this.Context.SavedStateFileName, this.LastSuccessfulCheckType, this.Updates, this.SerialNumberManager.SerialNumbers.Values, this.pluginCacheFiles.Keys.Select(f => Path.GetFileName(f)), this.notificationCacheFile);
        }

        /// <summary>
        /// Deletes the state file and the catalog cache folder in separate try blocks, so a failure
        /// on one does not keep the other from being deleted.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        public void DeleteUpdateServiceSavedState()
        {
            try
            {
                FileUtils.ReallyDeleteFile(this.Context.SavedStateFileName);
            }
            catch (Exception ex)
            {
                this.Report.LogError(ErrorCode.SavedStateDeleteError, "UpdateEngine.DeleteUpdateServiceStateFile", false, ex,
                    "File.Delete threw exception for file {0}.", this.Context.SavedStateFileName);
            }

            try
            {
                FileUtils.ReallyDeleteDirectory(this.Context.PluginCatalogCacheFolder, true);
            }
            catch (Exception ex)
            {
                this.Report.LogError(ErrorCode.SavedStateDeleteError, "UpdateEngine.DeleteUpdateServiceSavedState", false, ex,
                    "Directory.Delete threw exception for directory '{0}'", this.Context.PluginCatalogCacheFolder);
            }
        }

        /// <summary>
        /// Returns null both when the file is missing and when it cannot be loaded. The load
        /// failure is logged, and the caller treats both cases as no cache.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        private EngineState LoadUpdateServiceStateFile()
        {
            string filename = this.Context.SavedStateFileName;
            if (!File.Exists(filename))
            {
                return null;
            }

            EngineState obj = null;
            try
            {
                obj = EngineState.LoadStateFile(filename);
            }
            catch (Exception ex)
            {
                this.Report.LogError(ErrorCode.SavedStateLoadError, "UpdateEngine.LoadUpdateServiceStateFile", false, ex,
                    "Failed to restore Update Service state.");
                return null;
            }

            return obj;
        }

        /// <summary>
        /// Parses every plugin's cached catalogs into an id map, starts a serial-number update, and
        /// rebuilds each saved update with its chains and inclusions in the working list. It then
        /// restores each serial's SSP status and products. Any exception clears the committed list,
        /// resets the check type to Unknown and returns false.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        private bool ApplySavedEngineState(EngineState state)
        {
            try
            {
                var availableUpdates = new Dictionary<string, Update>();
                foreach (IUpdatePlugin plugin in GetPlugins())
                {
                    // The same id appearing in two plugins' catalogs makes Dictionary.Add throw,
                    // which sends control to the catch and returns false.
                    foreach (var update in plugin.ParseCatalogs(this, true).Updates)
                    {
                        availableUpdates.Add(update.Id, update);
                    }
                }

                // The serial-number update is started with false here, while the live evaluation
                // path passes true.
                this.SerialNumberManager.StartSerialNumberUpdate(false);

                foreach (var updateState in state.Updates)
                {
                    // An id missing from the parsed catalogs throws KeyNotFoundException. The
                    // catch then discards the whole restored state.
                    Update update = availableUpdates[updateState.Id];
                    foreach (string id in updateState.ChainedUpdates)
                    {
                        update.AddChainedUpdate(availableUpdates[id]);
                    }

                    update.AddIncludingUpdates(updateState.IncludedUpdates.Select(id => availableUpdates[id]));
                    this.updateManager.AddWorkingUpdate(update);
                }

                foreach (var serialNumberState in state.SerialNumbers)
                {
                    // A saved serial with no status is restored with status Unknown.
                    this.SerialNumberManager.SetSspStatusForSerial(serialNumberState.Number, serialNumberState.Status.HasValue ? serialNumberState.Status.Value : SerialNumberSspStatus.Unknown, serialNumberState.SspExpiration);
                    this.SerialNumberManager.SetProductsForSerial(serialNumberState.Number, serialNumberState.Products);
                }

                // The check type is restored only after every update and serial has been applied.
                this.LastSuccessfulCheckType = state.CheckType;

                return true;
            }
            catch (Exception ex)
            {
                this.Report.LogError(ErrorCode.SavedStateLoadError, "UpdateEngine.ApplySavedEngineState", false, ex,
                    "Failed to restore Update Service state.");
                this.updateManager.ClearCommittedUpdates();
                this.LastSuccessfulCheckType = OptionsUpdateSearchType.Unknown;

                return false;
            }
        }

        /// <summary>
        /// The mutex object is disposed on return, so the result reports only whether the mutex
        /// could be acquired at that moment.
        /// </summary>
        public bool CanAcquireNIInstallerMutex()
        {
            using (NIInstallerMutex mutex = new NIInstallerMutex(this.Logger, this.Report))
            {
                return mutex.Acquire();
            }
        }
    }
}
