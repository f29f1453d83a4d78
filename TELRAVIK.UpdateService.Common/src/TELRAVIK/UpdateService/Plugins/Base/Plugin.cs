/*
 * Base behaviour for an update plugin: it builds and runs a catalog query on a web pipeline,
 * parses the returned catalogs into updates, and drives chosen updates through download,
 * validation and uncompression on separate worker threads before install. The expected order is
 * Initialize, CollectSystemInformation to build the query, DownloadCatalog to fetch a result into
 * WorkingCatalog, CommitWorkingCatalog and ParseCatalogs, then SetInstall for chosen updates
 * followed by Download, Validate, Uncompress and Install. UpdatesToDownload and UpdatesToInstall
 * hold the pending work, while the Finished and Error flags are written by worker threads and read
 * by callers, with IsBusy reporting whether any worker thread is still alive. Subclasses supply
 * query limits, extra query terms and XML parsing.
 */
namespace TELRAVIK.UpdateService.Plugins.Base {

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading;
    using System.Xml;
    using TELRAVIK.UpdateService.Common;

    /// <summary>
    /// Two plugins are equal by Equals(IUpdatePlugin) when both PluginType and UpdateMethod match,
    /// and GetHashCode hashes the same pair.
    /// </summary>
    public abstract class Plugin : AstDisposable, IUpdatePlugin, IDisposable, IEquatable<IUpdatePlugin> {

        /// <summary>
        /// Picked by SubmitAndMonitorQuery for a Critical search; every other search type uses
        /// QueryMaxHitsNonCritical.
        /// </summary>
        protected abstract uint QueryMaxHitsCritical {
            get;
        }

        protected abstract uint QueryMaxHitsNonCritical {
            get;
        }

        /// <summary>
        /// Called last inside the outer AND group opened by CollectSystemInformation, so any terms
        /// it adds are combined with the base terms.
        /// </summary>
        protected abstract void CollectPluginSpecificSystemInformation(OptionsUpdateSearchType searchType);

        public abstract Update ParseXml(XmlReader node);

        /// <summary>
        /// The two update lists stay null until ResetCatalog runs, which Initialize does, so
        /// IsWorkAssigned, InstallCount and the download methods need Initialize first.
        /// </summary>
        protected Plugin() {
            this.ServerDateTime = DateTime.Now;
            this.Catalogs = new List<string>();
        }

        protected IList<BasePipelineUpdate> UpdatesToDownload {
            get;
            private set;
        }

        protected IList<BasePipelineUpdate> UpdatesToInstall {
            get;
            private set;
        }

        /// <summary>
        /// Settable so a subclass can supply its own pipeline before Initialize, which only creates
        /// a default when this is still null.
        /// </summary>
        protected IWebPipeline Pipeline {
            get;
            set;
        }

        protected IDownloadManager Downloader {
            get;
            set;
        }

        protected Thread DownloadThread {
            get;
            set;
        }

        protected Thread UncompressThread {
            get;
            set;
        }

        protected Thread ValidationThread {
            get;
            set;
        }

        public IUpdateEngine Engine {
            get;
            protected set;
        }

        public bool IsReadyForInstall {
            get;
            protected set;
        }

        public DownloadStatus DownloadErrorStatus {
            get;
            protected set;
        }

        /// <summary>
        /// Checks thread liveness rather than the Finished flags; the worker methods set those
        /// flags in finally blocks before the thread exits, so a flag can read true while IsBusy is
        /// briefly still true.
        /// </summary>
        public virtual bool IsBusy {
            get {
                if (this.DownloadThread != null && this.DownloadThread.IsAlive) {
                    return true;
                }

                if (this.ValidationThread != null && this.ValidationThread.IsAlive) {
                    return true;
                }

                if (this.UncompressThread != null && this.UncompressThread.IsAlive) {
                    return true;
                }

                return false;
            }
        }

        public virtual string UpdateMethod {
            get {
                return "Base";
            }
        }

        public virtual string PluginType {
            get {
                return "Base";
            }
        }

        public virtual int InstallOrder {
            get {
                return 100;
            }
        }

        public bool ForceDownloadStatisticsLogging {
            get;
            set;
        }

        public IList<string> Catalogs {
            get;
            private set;
        }

        public string WorkingCatalog {
            get;
            private set;
        }

        public bool FinishedInstalling {
            get;
            protected set;
        }

        public DateTime ServerDateTime {
            get;
            set;
        }

        public bool FinishedDownloading {
            get;
            protected set;
        }

        public bool ErrorDownloading {
            get;
            protected set;
        }

        public bool ErrorUncompressing {
            get;
            protected set;
        }

        public bool ErrorValidating {
            get;
            protected set;
        }

        public bool FatalErrorDownloading {
            get;
            protected set;
        }

        public bool FinishedUncompressing {
            get;
            protected set;
        }

        public bool FinishedValidating {
            get;
            protected set;
        }

        public virtual IEnumerable<InstallHistoryEntry> InstallHistory {
            get {
                // A new empty list on each call; subclasses that track history override this.
                return new List<InstallHistoryEntry>();
            }
        }

        public virtual int InstallCount {
            get {
                return this.UpdatesToInstall.Count;
            }
        }

        /// <summary>
        /// Leaves the plugin idle: every Finished flag true, every Error flag false and not ready
        /// to install, with empty work lists from ResetCatalog.
        /// </summary>
        public virtual void Initialize(IUpdateEngine engine) {
            RefUtils.Validate(engine, "engine");

            this.Engine = engine;
            // The null-coalescing keeps a pipeline or downloader a subclass set beforehand; the
            // downloader is built on the same pipeline and the engine's report and logger.
            this.Pipeline = this.Pipeline ?? new WebPipeline(engine.Context);
            this.Downloader = this.Downloader ?? new HttpResumeDownloadManager(this.Pipeline, engine.Report, engine.Logger);

            this.ResetCatalog();

            this.IsReadyForInstall = false;
            this.FinishedInstalling = true;
            this.FinishedDownloading = true;
            this.FinishedValidating = true;
            this.FinishedUncompressing = true;
            this.ErrorDownloading = false;
            this.ErrorValidating = false;
            this.ErrorUncompressing = false;
            this.FatalErrorDownloading = false;
            this.ForceDownloadStatisticsLogging = false;
        }

        public bool Equals(IUpdatePlugin other) {
            // With a null other both names are compared against null, so the result is false
            // unless this plugin's own names are null.
            if (this.PluginType == (other != null ? other.PluginType : null)) {
                return this.UpdateMethod == (other != null ? other.UpdateMethod : null);
            }

            return false;
        }

        public override int GetHashCode() {
            // Combines the two names Equals compares, so equal plugins always produce the same
            // hash.
            return 17 * (23 + this.PluginType.GetHashCode()) * (23 + this.UpdateMethod.GetHashCode());
        }

        public bool IsWorkAssigned() {
            return this.UpdatesToDownload.Count != 0 || this.UpdatesToInstall.Count != 0;
        }

        protected override void DisposeMembers() {
            base.DisposeMembers();
            // The pipeline is released only on explicit Dispose and only when its runtime type
            // implements IDisposable.
            AstDisposable.Dispose(this.Pipeline as IDisposable);
        }

        /// <summary>
        /// Replaces the lists with new instances instead of clearing them and leaves the
        /// Downloader's queue untouched; ResetDownloading is the variant that also clears queued
        /// downloads.
        /// </summary>
        public virtual void ResetCatalog() {
            this.UpdatesToDownload = new List<BasePipelineUpdate>();
            this.UpdatesToInstall = new List<BasePipelineUpdate>();
            this.IsReadyForInstall = false;
        }

        public virtual void CheckForUpdatesCanceled() {
        }

        public virtual void ResetDownloading(bool resetDownloadList, bool resetInstallList) {
            if (resetDownloadList) {
                this.Downloader.ClearDownloads();
                this.UpdatesToDownload = new List<BasePipelineUpdate>();
            }

            if (resetInstallList) {
                this.UpdatesToInstall = new List<BasePipelineUpdate>();
            }

            // Finished flags are recomputed from what remains: resetting only the download list
            // while two updates wait for install gives FinishedDownloading true and
            // FinishedInstalling false.
            this.FinishedDownloading = this.UpdatesToDownload.Count == 0;
            this.FinishedInstalling = this.FinishedDownloading && this.UpdatesToInstall.Count == 0;
            this.ErrorDownloading = false;
            this.ErrorValidating = false;
            this.ErrorUncompressing = false;
            this.FatalErrorDownloading = false;
            this.ForceDownloadStatisticsLogging = false;
        }

        /// <summary>
        /// An equal update already queued is removed from both the list and the Downloader and then
        /// re-added, so it ends up last; when the Downloader rejects it, it is absent from both.
        /// </summary>
        protected virtual void AddUpdateToDownload(BasePipelineUpdate update) {
            if (this.UpdatesToDownload.Contains(update)) {
                this.UpdatesToDownload.Remove(update);
                this.Downloader.RemoveDownload(update);
            }

            if (this.Downloader.AddDownload(update)) {
                this.UpdatesToDownload.Add(update);
            }
        }

        /// <summary>
        /// Removing an equal entry first keeps the list free of repeats and moves a re-added update
        /// to the end.
        /// </summary>
        protected virtual void AddUpdateToInstall(BasePipelineUpdate update) {
            if (this.UpdatesToInstall.Contains(update)) {
                this.UpdatesToInstall.Remove(update);
            }

            this.UpdatesToInstall.Add(update);
        }

        protected virtual void AddUpdatesToInstall(IEnumerable<BasePipelineUpdate> updates) {
            foreach (BasePipelineUpdate update in RefUtils.EmptyIfNull(updates)) {
                this.AddUpdateToInstall(update);
            }
        }

        /// <summary>
        /// Clears the pipeline and wraps every base term plus the plugin-specific terms in one AND
        /// group. DownloadCatalog submits whatever query the pipeline holds and resets it
        /// afterwards, so this must run before each DownloadCatalog.
        /// </summary>
        public virtual void CollectSystemInformation(OptionsUpdateSearchType searchType) {
            this.Pipeline.ResetPipeline();
            this.Pipeline.QueryOpenGroup(WsContentQueryType.And);

            this.AddContentTypeToQuery();
            this.AddTargetClientToQuery();
            this.AddStatusToQuery();
            this.AddPluginTypeToQuery();
            this.AddSearchTypeToQuery(searchType);
            this.AddLocaleToQuery();
            this.CollectPluginSpecificSystemInformation(searchType);

            this.Pipeline.QueryCloseGroup();
        }

        protected virtual void AddContentTypeToQuery() {
            this.Pipeline.QueryAddTerm("contentType", "UPDATE");
        }

        protected virtual void AddTargetClientToQuery() {
            // In old-query mode the targetClient group is left out entirely rather than sent
            // empty.
            if (!this.Engine.Context.UseOldQuery) {
                this.Pipeline.QueryOpenGroup(WsContentQueryType.Or);
                this.Pipeline.QueryAddTerm("targetClient", "Update Service");
                this.Pipeline.QueryAddTerm("targetClient", "BOTH");
                this.Pipeline.QueryCloseGroup();
            }
        }

        protected virtual void AddStatusToQuery() {
            // Outside internal testing the query always asks for live content only.
            if (!this.Engine.Context.IsInternalTesting) {
                this.Pipeline.QueryAddTerm("status", "live");
                return;
            }

            IEnumerable<string> statusList = this.Engine.Context.StatusQueryList;

            // Falls back to live and inWork when the list is empty or its first entry is null or
            // empty; a list of an empty string followed by another status therefore drops that
            // status as well.
            if (!statusList.Any() || string.IsNullOrEmpty(statusList.First())) {
                statusList = new List<string>() { "live", "inWork" };
            }

            this.Pipeline.QueryOpenGroup(WsContentQueryType.Or);

            foreach (string status in statusList) {
                this.Pipeline.QueryAddTerm("status", status);
            }

            this.Pipeline.QueryCloseGroup();
        }

        protected virtual void AddPluginTypeToQuery() {
            this.Pipeline.QueryAddTerm("pluginType", this.PluginType);
        }

        protected virtual void AddSearchTypeToQuery(OptionsUpdateSearchType searchType) {
            // Critical and NonCritical each add one critical term; any other search type adds
            // none, so both kinds of update match.
            if (searchType == OptionsUpdateSearchType.Critical) {
                this.Pipeline.QueryAddTerm("critical", "true");
                return;
            }

            if (searchType == OptionsUpdateSearchType.NonCritical) {
                this.Pipeline.QueryAddTerm("critical", "false");
            }
        }

        protected virtual void AddLocaleToQuery() {
            // Matches content for either the supported pipeline locale string or the current
            // locale string.
            this.Pipeline.QueryOpenGroup(WsContentQueryType.Or);
            this.Pipeline.QueryAddTerm("locale", LocaleUtils.CurrentSupportedLocaleStringForPipelineQuery);
            this.Pipeline.QueryAddTerm("locale", LocaleUtils.CurrentLocaleString);
            this.Pipeline.QueryCloseGroup();
        }

        protected virtual void SubmitAndMonitorQuery(OptionsUpdateSearchType searchType, CancellationToken cancellationToken) {
            // Any search type other than Critical takes the non-critical limit.
            uint maxHits = searchType == OptionsUpdateSearchType.Critical ? this.QueryMaxHitsCritical : this.QueryMaxHitsNonCritical;

            this.Pipeline.QuerySubmit(maxHits, 0u);

            try {
                // Polls until the query reports completion, checking the token only between polls,
                // so a cancel is noticed after the current check and wait finish.
                while (!this.Pipeline.QueryCheck(100u)) {
                    cancellationToken.ThrowIfCancellationRequested();
                    UIUtils.ThreadSleep(1000);
                }
            } catch (OperationCanceledException) {
                // Cancels the remote query and empties the pipeline before rethrowing, so a retry
                // must rebuild the query with CollectSystemInformation.
                this.Pipeline.QueryCancel();
                this.Pipeline.ResetPipeline();
                throw;
            }
        }

        /// <summary>
        /// Moves a non-empty working catalog into Catalogs and blanks it, so a second call before
        /// the next DownloadCatalog adds nothing.
        /// </summary>
        public void CommitWorkingCatalog() {
            if (!string.IsNullOrEmpty(this.WorkingCatalog)) {
                this.Catalogs.Add(this.WorkingCatalog);
                this.WorkingCatalog = string.Empty;
            }
        }

        public virtual string DownloadCatalogForUpdate(string id) {
            return string.Empty;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported.")]
        public virtual DownloadCatalogResult DownloadCatalog(OptionsUpdateSearchType searchType, CancellationToken cancellationToken) {
            try {
                // Committed catalogs are kept only for a NonCritical search after a successful
                // Critical check, letting both results be parsed together; a Critical search, for
                // instance, always starts from an empty list.
                if (searchType != OptionsUpdateSearchType.NonCritical || this.Engine.LastSuccessfulCheckType != OptionsUpdateSearchType.Critical) {
                    this.Catalogs.Clear();
                }

                this.Engine.Logger.Log("Plugins.Base.Plugin.DownloadCatalog", "Calling SubmitAndMonitorQuery");
                this.SubmitAndMonitorQuery(searchType, cancellationToken);
                this.Engine.Logger.LogInfo("    SubmitAndMonitorQuery completed");
                this.Engine.Logger.LogInfo("    Getting result string");

                // The result is kept apart from Catalogs until CommitWorkingCatalog, though
                // ParseCatalogs reads it either way.
                this.WorkingCatalog = this.Pipeline.QueryResult();
                this.Pipeline.ResetPipeline();

                return DownloadCatalogResult.Success;
            } catch (OperationCanceledException) {
                this.Engine.Logger.LogInfo("    SubmitAndMonitorQuery was cancelled");
                throw;
            } catch (Exception ex) {
                this.Engine.Report.LogError(ErrorCode.PluginBase_DownloadCatalogFailed, "Plugins.Base.Plugin:DownloadCatalog", true, ex, "Exception querying for updates");
                return DownloadCatalogResult.Failure;
            } finally {
                this.Engine.Logger.Log("Plugins.Base.Plugin.DownloadCatalog", "End ");
            }
        }

        /// <summary>
        /// Parses every committed catalog and then the working catalog, skipping empty ones. Each
        /// update lands in one bucket: rejected and counted, compatible and needed and returned, or
        /// reported as removed. For a catalog holding one rejected, one needed and one incompatible
        /// update the result has one update, a rejected count of one, and both flags true.
        /// </summary>
        public CatalogParseResult ParseCatalogs(IUpdateEngine engine, bool loadingCachedCatalog) {
            RefUtils.Validate(engine, "engine");

            List<Update> updates = new List<Update>();
            int rejectedCount = 0;
            bool hasRemovedUpdates = false;
            bool hasIncompatibleUpdates = false;

            foreach (string catalog in this.Catalogs.Concat(new string[] { this.WorkingCatalog })) {
                if (string.IsNullOrEmpty(catalog)) {
                    continue;
                }

                foreach (Update update in UpdateCatalog.FromXml(catalog, engine, this).Updates) {
                    // Rejection is tested first, so a rejected update never sets
                    // hasRemovedUpdates.
                    if (update.IsRejected) {
                        Record.ReportRemovedUpdate(this.Engine.Context, update, "Update was rejected", true, false);
                        rejectedCount++;
                    } else if (update.IsCompatible && update.NeedUpdate()) {
                        updates.Add(update);
                    } else {
                        hasRemovedUpdates = true;

                        // A compatible update for which NeedUpdate returns false takes the other
                        // branch and is reported with the no-plugin reason.
                        if (!update.IsCompatible) {
                            hasIncompatibleUpdates = true;
                            Record.ReportRemovedUpdate(engine.Context, update, "Update requires a newer version of TELRAVIK Update Service", true, true);
                        } else {
                            Record.ReportRemovedUpdate(engine.Context, update, "Update does not have a plugin", true, false);
                        }
                    }
                }
            }

            return new CatalogParseResult(updates, rejectedCount, hasRemovedUpdates, hasIncompatibleUpdates);
        }

        public virtual IEnumerable<Update> EvaluateUpdates(IEnumerable<Update> updates, OptionsUpdateSearchType searchType) {
            return Enumerable.Empty<Update>();
        }

        public virtual bool EvaluateCachedUpdates(IEnumerable<Update> updates, OptionsUpdateSearchType searchType) {
            return true;
        }

        public virtual void ProcessUpdateInclusion(IEnumerable<Update> updates) {
        }

        /// <summary>
        /// Only notifies each queued update of a cancel; stopping the Downloader itself is done by
        /// Cancel.
        /// </summary>
        public virtual void SetPaused() {
            foreach (BasePipelineUpdate update in this.UpdatesToDownload) {
                update.OnDownloadCancel();
            }
        }

        public virtual void SetInstall(Update update) {
            RefUtils.Validate(update, "update");

            // Only BasePipelineUpdate instances can be queued, so any other Update type raises
            // ArgumentException.
            BasePipelineUpdate pipelineUpdate = update as BasePipelineUpdate;

            if ((object)pipelineUpdate == null) {
                throw new ArgumentException("Plugins.Base.Plugin.SetInstall: Update " + update.Id + " not found in this plugin.");
            }

            // The Pending bit is masked off, so an update whose state is InstallationComplete plus
            // Pending is also skipped.
            UpdateState state = update.State & ~UpdateState.Pending;

            // Clearing all four Finished flags marks the plugin as having work again before the
            // update is queued and flagged pending.
            if (state != UpdateState.InstallationComplete) {
                this.FinishedDownloading = false;
                this.FinishedValidating = false;
                this.FinishedUncompressing = false;
                this.FinishedInstalling = false;
                this.AddUpdateToDownload(pipelineUpdate);
                pipelineUpdate.OnStateChangePending();
            }
        }

        public virtual void SetChainedInstall(Update chained, Update chainedTo) {
            RefUtils.Validate(chained, "chained");
            RefUtils.Validate(chainedTo, "chainedTo");

            // A missing chainedTo is only logged as an error, not thrown, and the chained update
            // is still queued.
            if (!this.UpdatesToDownload.Cast<Update>().Contains(chainedTo) && !this.UpdatesToInstall.Cast<Update>().Contains(chainedTo)) {
                this.Engine.Report.LogError(ErrorCode.PluginBase_SetChainedInstallError, "Plugins.Base.Plugin.SetChainedInstall", false, null, "Must call SetInstall for update " + chainedTo.Id + " before calling SetChainedUpdate for update " + chained.Id);
            }

            this.SetInstall(chained);
        }

        /// <summary>
        /// Uncompress locations are prepared before suite locations, each across both work lists.
        /// </summary>
        public virtual void PrepareDownloadAndInstall(string suiteFolder) {
            this.PrepareUncompressPaths();
            this.PrepareSuitePaths(suiteFolder);
        }

        protected virtual void PrepareUncompressPaths() {
            string inProgressDir = this.Engine.Context.InProgressDir;
            List<string> usedLocations = new List<string>();

            // Union drops repeats, so an update in both lists is prepared once, and usedLocations
            // lets each update avoid locations already taken by earlier ones; empty results are
            // not recorded.
            foreach (BasePipelineUpdate update in this.UpdatesToDownload.Union(this.UpdatesToInstall)) {
                string location = update.PrepareUncompressLocation(inProgressDir, usedLocations);

                if (!string.IsNullOrEmpty(location)) {
                    usedLocations.Add(location);
                }
            }
        }

        protected virtual void PrepareSuitePaths(string suiteFolder) {
            List<string> usedLocations = new List<string>();

            foreach (BasePipelineUpdate update in this.UpdatesToDownload.Union(this.UpdatesToInstall)) {
                string location = update.PrepareSuiteLocation(suiteFolder, "Updates", usedLocations);

                if (!string.IsNullOrEmpty(location)) {
                    usedLocations.Add(location);
                }
            }
        }

        public virtual void StageInstall(string suiteFolder, bool interactive) {
        }

        public virtual void Install(bool interactive, InstallFinished installFinished) {
            // The base plugin installs nothing; it only marks installing finished and passes
            // interactive and two false flags to the callback.
            this.FinishedInstalling = true;
            RefUtils.DoIfValid(installFinished, () => installFinished(interactive, false, false));
        }

        public virtual bool CleanUpInstall() {
            return true;
        }

        public virtual void Cancel() {
            this.Downloader.CancelDownload();
        }

        public virtual void ResetValidation() {
            // Only clears FinishedValidating when the Downloader reports at least one download, so
            // with nothing queued validation stays finished.
            if (this.GatherDownloadInformation().TotalNumber > 0) {
                this.FinishedValidating = false;
            }
        }

        public virtual DownloadInformation GatherDownloadInformation() {
            if (this.Downloader != null) {
                return this.Downloader.GatherDownloadInformation();
            }

            // Before Initialize creates a Downloader, callers get an Error status with an empty id
            // and zero percent.
            return new DownloadInformation() { Id = string.Empty, Status = DownloadStatus.Error, PercentageComplete = 0 };
        }

        protected void LogDownloadStatistics() {
            if (this.UpdatesToDownload.Count > 0) {
                foreach (BasePipelineUpdate update in this.UpdatesToDownload) {
                    // Statistics are looked up by download URL and logged only for files not
                    // downloaded before.
                    DownloadStatistics statistics = this.Downloader.GetDownloadStatistics(update.DownloadUrl);

                    if (!statistics.PreviouslyDownloaded) {
                        this.Engine.Context.Statistics.LogDownloadedUpdate(update.Id, statistics);
                    }
                }
            }
        }

        public virtual void Download(DownloadFinished downloadFinished) {
            this.CleanupCachedDownloads();

            // With nothing to download the callback runs at once on the caller's thread and no
            // thread starts; with a null callback nothing happens at all.
            if (this.UpdatesToDownload.Count <= 0 && downloadFinished != null) {
                downloadFinished();
                return;
            }

            if (this.UpdatesToDownload.Count > 0) {
                // Flags are cleared before the monitor thread starts so Finished readers see work
                // in progress immediately.
                this.FinishedUncompressing = false;
                this.FinishedDownloading = false;
                this.StartDownloads();
                this.DownloadThread = new Thread(this.MonitorDownloadThread);
                // The callback travels as the thread parameter and is cast back in
                // MonitorDownloadThread.
                this.DownloadThread.Start(downloadFinished);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported.")]
        private void MonitorDownloadThread(object downloadFinished) {
            try {
                // The loop ends on error, completion or cancel; a cancel without error is handled
                // like success below.
                while (!this.Downloader.IsError && !this.Downloader.Finished && !this.Downloader.IsCanceled) {
                    UIUtils.ThreadSleep(500);
                }

                if (!this.Downloader.IsError) {
                    this.LogDownloadStatistics();
                } else {
                    this.Engine.Logger.Log("Plugins.Base.Plugin.MonitorDownloadThread", "this.downloader.IsError returned true!");

                    // After an error statistics are logged only for a fatal error or when
                    // ForceDownloadStatisticsLogging is set.
                    if (this.Downloader.IsErrorFatal || this.ForceDownloadStatisticsLogging) {
                        this.LogDownloadStatistics();
                    }
                }

                this.ErrorDownloading = this.Downloader.IsError;
                this.FatalErrorDownloading = this.Downloader.IsErrorFatal;

                if (this.ErrorDownloading) {
                    // DownloadErrorStatus keeps its previous value when there is no error.
                    this.DownloadErrorStatus = this.Downloader.DownloadErrorStatus;
                }
            } catch (Exception ex) {
                // An exception from monitoring itself counts as a fatal download error.
                this.ErrorDownloading = true;
                this.FatalErrorDownloading = true;
                this.Engine.Report.LogError(ErrorCode.PluginBase_MonitorDownloadError, "Plugins.Base.Plugin:MonitorDownloadThread", true, ex, "Error in download");
            } finally {
                // Runs whatever happened, so the callback always fires, on the monitor thread
                // rather than the caller's.
                this.FinishedDownloading = true;

                if (downloadFinished != null) {
                    ((DownloadFinished)downloadFinished)();
                }
            }
        }

        protected virtual void StartDownloads() {
            this.Downloader.StartDownload();
        }

        protected virtual void CleanupCachedDownloads() {
        }

        public virtual void Validate(bool preValidate, ValidationFinished validationFinished) {
            this.Engine.Logger.Log("Plugins.Base.Plugin.Validate", "Begin");

            // Bundled because a thread start takes a single object argument.
            ValidationArgs args = new ValidationArgs() { ValidationFinished = validationFinished, PreValidate = preValidate };

            // Returns right away; completion is signalled through FinishedValidating and the
            // callback.
            this.ValidationThread = new Thread(this.ValidationMethod);
            this.ValidationThread.Start(args);

            this.Engine.Logger.Log("Plugins.Base.Plugin.Validate", "End");
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported.")]
        private void ValidationMethod(object argsObj) {
            ValidationArgs args = (ValidationArgs)argsObj;

            this.Engine.Logger.Log("Plugins.Base.Plugin.ValidationMethod", "Begin");

            try {
                this.Downloader.StartValidating(args.PreValidate);
            } catch (Exception ex) {
                this.ErrorValidating = true;
                this.Engine.Report.LogError(ErrorCode.PluginBase_ValidationError, "Plugins.Base.Plugin:ValidationMethod", true, ex, "General Error in validation");
            } finally {
                // Validation counts as finished and the callback gets PreValidate even when
                // validation threw; callers check ErrorValidating.
                this.FinishedValidating = true;

                if (args.ValidationFinished != null) {
                    args.ValidationFinished(args.PreValidate);
                }
            }

            this.Engine.Logger.Log("Plugins.Base.Plugin.ValidationMethod", "End");
        }

        public virtual void Uncompress(UncompressFinished uncompressFinished) {
            // Like Validate, returns at once and reports completion from the worker thread.
            this.UncompressThread = new Thread(this.UncompressMethod);
            this.UncompressThread.Start(uncompressFinished);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported.")]
        private void UncompressMethod(object uncompressFinished) {
            try {
                this.Downloader.StartUncompressing();
            } catch (Exception ex) {
                this.ErrorUncompressing = true;
                this.Engine.Report.LogError(ErrorCode.PluginBase_UncompressError, "Plugins.Base.Plugin:UncompressMethod", true, ex, "General Error in uncompress");
            } finally {
                this.FinishedUncompressing = true;
                // Even after a failed uncompress the plugin is marked ready and every queued
                // download is copied into the install list, so callers must check
                // ErrorUncompressing; the download list itself is not cleared.
                this.IsReadyForInstall = true;
                this.AddUpdatesToInstall(this.UpdatesToDownload);
                this.UncompressCompleted();

                if (uncompressFinished != null) {
                    ((UncompressFinished)uncompressFinished)();
                }
            }
        }

        protected virtual void UncompressCompleted() {
        }

        public virtual void CancelCatalog() {
            // Unlike the token cancel in SubmitAndMonitorQuery, this does not reset the pipeline.
            this.Pipeline.QueryCancel();
        }

        public virtual void DiscardIncompleteUpdates() {
        }

        private class ValidationArgs {

            public ValidationFinished ValidationFinished {
                get;
                set;
            }

            public bool PreValidate {
                get;
                set;
            }
        }
    }
}
