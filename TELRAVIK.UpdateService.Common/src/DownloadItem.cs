/*
 * Wraps an IDownloadable so that a download pipeline can read its name, URL, local path, checksum,
 * size and extraction settings and can fire its lifecycle callbacks. Every property and stage
 * method forwards to the wrapped object and keeps no state of its own. The one exception is
 * Statistics, which starts as a fresh empty DownloadStatistics for each item and can be replaced.
 * The stage methods map pipeline steps onto the downloadable's callbacks, and OnComplete is
 * reported as extraction complete.
 */
using System;

namespace TELRAVIK.UpdateService.Common
{
    public class DownloadItem
    {
        private IDownloadable Downloadable { get; set; }
        private DownloadStatistics statistics;

        /// <summary>
        /// The downloadable is stored as given; every member below reads through it, so a null
        /// argument only fails when a member is first used.
        /// </summary>
        public DownloadItem(IDownloadable downloadable)
        {
            Downloadable = downloadable;
            statistics = new DownloadStatistics();
        }
  
        public string Name { get { return Downloadable.DownloadName; } }
        public string Id { get { return Downloadable.Id; } }
        public string Url { get { return Downloadable.DownloadUrl; } }
        public string Local { get { return Downloadable.DownloadLocation; } }
        public string Checksum { get { return Downloadable.DownloadChecksum; } }
        public UInt64 Size { get { return Downloadable.DownloadSize; } }
        public bool DownloadVerified { get { return Downloadable.DownloadVerified; } }
        public bool DownloadUncompressed { get { return Downloadable.DownloadUncompressed; } }
        public string UncompressLocation { get { return Downloadable.UncompressLocation; } }
        public bool ReplaceUncompressLocation { get { return Downloadable.ReplaceUncompressLocation; } }

        /// <summary>
        /// Leaves the decision to the downloadable and passes the caller's validator through
        /// unchanged.
        /// </summary>
        public bool PreValidate(IFileValidation fileValidator)
        {
            return Downloadable.PreValidate(fileValidator);
        }

        public DownloadStatistics Statistics
        {
            get { return this.statistics; }
            set { this.statistics = value; }
        }

        // Download Item Events.

        public void OnBegin()
        {
            Downloadable.OnDownloadStageBegin();
        }

        public void OnDownload()
        {
            Downloadable.OnDownloadBegin();
        }
        public void OnError()
        {
            Downloadable.OnDownloadError();
        }
        public void OnCancel()
        {
            Downloadable.OnDownloadCancel();
        }
        public void OnDownloaded()
        {
            Downloadable.OnDownloadComplete();
        }
        public void OnVerification()
        {
            Downloadable.OnVerificationBegin();
        }
        public void OnVerified()
        {
            Downloadable.OnDownloadVerified();
        }
        public void OnExtraction()
        {
            Downloadable.OnExtractionBegin();
        }
        /// <summary>
        /// Finishing the item is signalled to the downloadable as the end of extraction.
        /// </summary>
        public void OnComplete()
        {
            Downloadable.OnExtractionComplete();
        }
    }
}
