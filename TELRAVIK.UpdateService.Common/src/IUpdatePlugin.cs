using System;
using System.Collections.Generic;
using System.Threading;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// A custom signature for finished uncompressing event.
    /// </summary>
    /// <remarks>The event was created instead of using the more common approach of
    /// overriding methods, in the interest of high information hiding.</remarks> 
    public delegate void UncompressFinished();

    /// <summary>
    /// A custom signature for finished installing, and rebooting state flag, event.
    /// </summary>
    /// <remarks>The event was created instead of using the more common approach of
    /// overriding methods, in the interest of high information hiding.</remarks> 
    public delegate void InstallFinished(bool interactive, bool rebooting, bool needsReboot);

    /// <summary>
    /// Interface which abstracts all implementation details of plugin behavior.
    /// </summary>
    /// <remarks>
    /// This interface must not be bypassed for the sake of reducing code by shortcutting through the PluginManager.
    /// The reasoning behind that is that other components call back into IUpdateEngine, which forwards everything
    /// to IUpdatePlugin.
    /// </remarks>
    public interface IUpdatePlugin : IDisposable, IEquatable<IUpdatePlugin>
    {
        /// <summary>
        /// Called with the engine before any other member is used.
        /// </summary>
        void Initialize(IUpdateEngine engine);

        /// <summary>
        /// Clears the catalog state held by the plugin.
        /// </summary>
        void ResetCatalog();

        /// <summary>
        /// Informs the plugin that CheckForUpdates was canceled.
        /// </summary>
        void CheckForUpdatesCanceled();

        /// <summary>
        /// Resets download state; the two flags match IUpdateEngine.ResetDownloads.
        /// </summary>
        void ResetDownloading(bool resetDownloadList, bool resetInstallList);

        /// <summary>
        /// Type name of the plugin.
        /// </summary>
        string PluginType { get; }

        /// <summary>
        /// Update method of the plugin.
        /// </summary>
        string UpdateMethod { get; }

        /// <summary>
        /// Position of this plugin's installs relative to the other plugins'.
        /// </summary>
        int InstallOrder { get; }

        /// <summary>
        /// Downloads the catalog for the given search type; can be stopped through
        /// cancellationToken.
        /// </summary>
        DownloadCatalogResult DownloadCatalog(OptionsUpdateSearchType searchType, CancellationToken cancellationToken);

        /// <summary>
        /// When loadingCachedCatalog is true, catalogs come from the cache instead of a fresh
        /// download.
        /// </summary>
        CatalogParseResult ParseCatalogs(IUpdateEngine engine, bool loadingCachedCatalog = false);

        /// <summary>
        /// Catalogs known to the plugin.
        /// </summary>
        IList<String> Catalogs { get; }

        /// <summary>
        /// Catalog currently being worked on; it does not replace the committed one until
        /// CommitWorkingCatalog is called.
        /// </summary>
        string WorkingCatalog { get; }

        /// <summary>
        /// Makes the working catalog the committed one.
        /// </summary>
        void CommitWorkingCatalog();

        /// <summary>
        /// Downloads the catalog that describes the update with this id.
        /// </summary>
        string DownloadCatalogForUpdate(string id);

        /// <summary>
        /// Returns the subset of updates that applies to the given search type.
        /// </summary>
        IEnumerable<Update> EvaluateUpdates(IEnumerable<Update> updates, OptionsUpdateSearchType searchType);

        /// <summary>
        /// Cached counterpart of EvaluateUpdates, returning only success or failure.
        /// </summary>
        bool EvaluateCachedUpdates(IEnumerable<Update> updates, OptionsUpdateSearchType searchType);

        /// <summary>
        /// Processes which of the given updates are included.
        /// </summary>
        void ProcessUpdateInclusion(IEnumerable<Update> updates);

        /// <summary>
        /// Puts the plugin into the paused state.
        /// </summary>
        void SetPaused();

        /// <summary>
        /// Selects the update for install.
        /// </summary>
        void SetInstall(Update update);

        /// <summary>
        /// Marks chained to be installed together with chainedTo.
        /// </summary>
        void SetChainedInstall(Update chained, Update chainedTo);

        /// <summary>
        /// suiteFolder is the folder downloads go into; see IUpdateEngine.SuiteFolder.
        /// </summary>
        void PrepareDownloadAndInstall(String suiteFolder);

        /// <summary>
        /// Downloads the plugin's parts
        /// </summary>
        void Download(DownloadFinished downloadFinished);

        /// <summary>
        /// Performs validation of any downloaded objects
        /// </summary>
        /// <param name="preValidate">Prevalidates even if all object haven't begun downloading and passes all files over to validation object to be picked off in FinishedDownloading.</param>
        void Validate(bool preValidate, ValidationFinished validationFinished);

        /// <summary>
        /// Uncompresses any downloaded objects
        /// </summary>
        void Uncompress(UncompressFinished uncompressFinished);

        /// <summary>
        /// Performs the install
        /// </summary>
        /// <param name="interactive">interface is displayed</param>
        /// <param name="installFinished">callback</param>
        void Install(bool interactive, InstallFinished installFinished);

        /// <summary>
        /// Returns whether cleanup succeeded.
        /// </summary>
        bool CleanUpInstall();

        /// <summary>
        /// Must run before Install so each installer knows its operation.
        /// </summary>
        void StageInstall(String suiteFolder, bool interactive);

        /// <summary>
        /// Cancels downloading
        /// </summary>
        void Cancel();

        /// <summary>
        /// Cancels downloading, or installing
        /// </summary>
        void CancelCatalog();

        /// <summary>
        /// True once all of this plugin's downloads are done.
        /// </summary>
        bool FinishedDownloading { get; }

        /// <summary>
        /// True if a download failed.
        /// </summary>
        bool ErrorDownloading { get; }

        /// <summary>
        /// True if validation failed.
        /// </summary>
        bool ErrorValidating { get; }

        /// <summary>
        /// True if uncompressing failed.
        /// </summary>
        bool ErrorUncompressing { get; }

        /// <summary>
        /// True if the failure will also stop later downloads from succeeding.
        /// </summary>
        bool FatalErrorDownloading { get; }

        /// <summary>
        /// True once validation is done.
        /// </summary>
        bool FinishedValidating { get; }

        /// <summary>
        /// Forces every item to be validated again before installing.
        /// </summary>
        void ResetValidation();

        /// <summary>
        /// True once uncompressing is done.
        /// </summary>
        bool FinishedUncompressing { get; }

        /// <summary>
        /// This method determines what updates are downloading and there progress.
        /// </summary>
        /// <returns>DownloadInformation populated with the current progress of running downloads</returns>        
        DownloadInformation GatherDownloadInformation();

        /// <summary>
        /// Flag which indicates that processing is done
        /// </summary>
        bool FinishedInstalling { get; }

        /// <summary>
        /// The true server-time the update started processing updates.
        /// </summary>
        DateTime ServerDateTime { get; set; }

        /// <summary>
        /// Rerieves the current instance's install history.
        /// </summary>
        IEnumerable<InstallHistoryEntry> InstallHistory { get; }

        /// <summary>
        /// This method triggers the necessary objects in the plugin to run and queries for their latest state.
        /// </summary>
        void CollectSystemInformation(OptionsUpdateSearchType searchType);

        /// <summary>
        /// Allows the plugin to be more agressive in logging success statistics for downloads.
        /// </summary>
        bool ForceDownloadStatisticsLogging { get; set; }

        /// <summary>
        /// Deletes all updates that were currently being downloaded or were done downloading when process is canceled.
        /// </summary>
        void DiscardIncompleteUpdates();

        /// <summary>
        /// Whether an update has entered a state that should be saved to disk if we abnormally terminate
        /// </summary>
        bool IsReadyForInstall { get; }

        /// <summary>
        /// Returns if there are any updates worth checking, not just SSPs
        /// </summary>
        /// <returns>Whether system had programs installed that needed/had SSP</returns>
        bool IsWorkAssigned();

        /// <summary>
        /// Returns the status of the last error while downloading
        /// </summary>
        DownloadStatus DownloadErrorStatus { get; }

        /// <summary>
        /// Returns true if the download plugin is working on something.
        /// </summary>
        bool IsBusy { get; }

        /// <summary>
        /// Returns the number of items that get installed by this plugin.
        /// </summary>
        int InstallCount { get; }
    }
}
