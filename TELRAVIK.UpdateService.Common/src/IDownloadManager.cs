using System.Linq;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Contract for a queue of IDownloadable items that are downloaded, then validated, then
    /// uncompressed. StartValidating and StartUncompressing block until every file is done, so
    /// callers should not run them on a UI thread. After CancelDownload, the downloads cannot be
    /// resumed.
    /// </summary>
    public interface IDownloadManager
    {
        /// <summary>
        /// Adds an item to the list of downloadable objects
        /// </summary>
        /// <param name="downloadable">The item to be added</param>
        bool AddDownload(IDownloadable downloadable);

        /// <summary>
        /// Removes an item from the list of downloadable objects
        /// </summary>
        /// <param name="downloadable">The item to be removed</param>
        void RemoveDownload(IDownloadable downloadable);

        /// <summary>
        /// Removes all items from the list of downloadable objects
        /// </summary>
        void ClearDownloads();

        /// <summary>
        /// Starts downloading things.
        /// </summary>
        void StartDownload();

        /// <summary>
        /// Assembles information about everything that's downloading.
        /// </summary>
        /// <returns>An object containing various statistics related to the downloads.</returns>
        DownloadInformation GatherDownloadInformation();

        /// <summary>
        /// Cancel downloading.  All downloads will be cancelled and it will not be possible to resume.
        /// </summary>
        void CancelDownload();

        /// <summary>
        /// Tells whether all downloads are complete
        /// </summary>
        bool Finished { get; }

        /// <summary>
        /// Tells whether there is an error downloading anything
        /// </summary>
        bool IsError { get; }

        /// <summary>
        /// Tells whether we detected errors that will prevent future downloads from succeeding.
        /// </summary>
        bool IsErrorFatal { get; }

        /// <summary>
        /// Tells whether downloading was cancelled
        /// </summary>
        bool IsCanceled { get; }

        /// <summary>
        /// Returns download statistics for the given URL
        /// </summary>
        /// <param name="url">URL to find download statistics for</param>
        /// <returns>DownloadStatistics object</returns>
        DownloadStatistics GetDownloadStatistics(string url);

        /// <summary>
        /// Starts uncompressing archives. Will block until all files are uncompressed.
        /// </summary>
        void StartUncompressing();

        /// <summary>
        /// Starts validating downloaded files. Will block until all files are validated.
        /// </summary>
        /// <param name="preValidate">Validates, but only if pre-validation methods are provided</param>
        void StartValidating(bool preValidate);

        /// <summary>
        /// The status of the last error while downloading
        /// </summary>
        DownloadStatus DownloadErrorStatus { get; }
    }
}
