/*
 * Downloads a set of queued items over HTTP one after another, and also offers synchronous passes
 * that checksum and unzip them, keeping one shared DownloadInformation that callers poll through
 * GatherDownloadInformation. Items are keyed by URL in downloadList. StartDownload walks that
 * dictionary with a stored enumerator and hands each item to a fresh HttpSingleFileDownloader.
 * That downloader's completion event, raised on a thread-pool thread, checks the result and starts
 * the next item. The chain stops at the first error or cancel, and Finished becomes true only
 * after the last item when no error was recorded. StartValidating and StartUncompressing reuse the
 * same enumerator and counter, so each pass restarts them.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TELRAVIK.UpdateService.Common
{
    public class HttpResumeDownloadManager : IDownloadManager
    {
        /// <summary>
        /// Keyed by each downloadable's DownloadUrl, and AddDownload refuses a second item with the
        /// same URL. Adding or removing entries while a pass is walking downloadListEnumerator
        /// makes its next MoveNext throw, as Dictionary enumerators do.
        /// </summary>
        private Dictionary<string, DownloadItem> downloadList;
        private bool downloadFinished;
        private bool downloadErrored;
        private bool downloadErrorFatal;
        private bool downloadCanceled;
        /// <summary>
        /// Zero-based position of the current item in the active pass. GatherDownloadInformation
        /// reports it plus one, and FindNextDownload compares it with the item count to decide
        /// whether another item remains.
        /// </summary>
        private int downloadCurrentNumber;
        /// <summary>
        /// Shared by the download, validation and uncompression passes. Its Current is the item
        /// that the completion handler and GatherDownloadInformation refer to, so only one pass
        /// should run at a time.
        /// </summary>
        private IEnumerator<DownloadItem> downloadListEnumerator;
        /// <summary>
        /// Replaced with a new instance for each item that is downloaded, so CancelDownload only
        /// reaches the one handling the current item.
        /// </summary>
        private HttpSingleFileDownloader downloader;
        /// <summary>
        /// The same object is returned by every GatherDownloadInformation call and is updated in
        /// place, including by the progress handler on the download thread.
        /// </summary>
        private DownloadInformation info;
        private IReport report;
        private ILogger logger;
        private IWebPipeline pipeline;
        /// <summary>
        /// This field and uncompressor are created by StartValidating and StartUncompressing and
        /// kept afterwards, so CancelDownload and GatherDownloadInformation can still reach them.
        /// </summary>
        private IFileValidation validator;
        private IFileCompression uncompressor;

        public HttpResumeDownloadManager(IWebPipeline pipeline, IReport report, ILogger logger)
        {
            this.pipeline = pipeline;
            this.report = report;
            this.logger = logger;

            downloadList = new Dictionary<string, DownloadItem>();
            info = new DownloadInformation();
            info.TotalNumber = 0;
            info.ItemNumber = 0;
        }

        public DownloadStatus DownloadErrorStatus { get; protected set; }

        /// <summary>
        /// Returns false for a null downloadable or for one whose URL is already queued, and leaves
        /// the existing item in place.
        /// </summary>
        public bool AddDownload(IDownloadable downloadable)
        {
            if (downloadable == null || downloadList.ContainsKey(downloadable.DownloadUrl))
                return false;

            DownloadItem item = new DownloadItem(downloadable);
            downloadList.Add(downloadable.DownloadUrl, item);
            return true;
        }

        public void RemoveDownload(IDownloadable downloadable)
        {
            if (downloadable == null)
                return;

            downloadList.Remove(downloadable.DownloadUrl);
        }

        /// <summary>
        /// Resets the list and every status flag so the manager can be reused. DownloadErrorStatus
        /// and the shared info object keep their last values.
        /// </summary>
        public void ClearDownloads()
        {
            downloadList.Clear();
            downloadListEnumerator = null;
            downloadCurrentNumber = 0;
            downloadFinished = false;
            downloadErrored = false;
            downloadErrorFatal = false;
            downloadCanceled = false;
        }

        /// <summary>
        /// Does nothing for an empty list. Only the first item starts here, on the caller's thread,
        /// and each later item is started from the previous one's completion handler. If every item
        /// is already verified, the skips run synchronously and Finished is set before this
        /// returns.
        /// </summary>
        public void StartDownload()
        {
            if (downloadList.Count > 0)
            {
                downloadCurrentNumber = 0;
                downloadListEnumerator = downloadList.Values.GetEnumerator();
                downloadListEnumerator.MoveNext();
                DownloadItem(downloadListEnumerator.Current);
            }
        }

        /// <summary>
        /// Refreshes name, id, size and position from the current item on each call; with no
        /// current item these become empty or zero. For example, during the second of three items
        /// ItemNumber is 2 and TotalNumber is 3. While validating, sizes come from the validator;
        /// while uncompressing, the percentage comes from the uncompressor and the remaining time
        /// is zero.
        /// </summary>
        public DownloadInformation GatherDownloadInformation()
        {
            info.ItemName = ((downloadListEnumerator == null || downloadListEnumerator.Current == null) ? string.Empty : downloadListEnumerator.Current.Name);
            info.Id = ((downloadListEnumerator == null || downloadListEnumerator.Current == null) ? string.Empty : downloadListEnumerator.Current.Id);
            info.ReportedSize = ((downloadListEnumerator == null || downloadListEnumerator.Current == null) ? 0 : downloadListEnumerator.Current.Size);
            info.ItemNumber = downloadCurrentNumber + 1;
            info.TotalNumber = downloadList.Count;
            if(info.Status == DownloadStatus.Validating && validator != null)
            {
                if(validator.Validating)
                {
                    info.ItemSizeDownloaded = (ulong)validator.ValidatedSize;
                    info.ItemSize = (ulong)validator.TotalSize;
                    info.ItemTimeRemaining = TimeSpan.FromMilliseconds(0);
                }
                else
                {
                    info.PercentageComplete = -1;
                }
            }
            if (info.Status == DownloadStatus.Uncompressing && uncompressor != null)
            {
                info.PercentageComplete = uncompressor.PercentDone;
                info.ItemTimeRemaining = TimeSpan.FromMilliseconds(0);
            }
            return info;
        }

        /// <summary>
        /// An item that is already downloaded and validated is skipped by moving straight to the
        /// next one, which can recurse through FindNextDownload across a run of verified items.
        /// Otherwise the manager's handlers are subscribed to a new downloader and the transfer is
        /// queued on the thread pool, so the handlers run off the caller's thread.
        /// </summary>
        private void DownloadItem(DownloadItem item)
        {
            if (item.DownloadVerified)
            {
                Record.Log(logger, "HTTPResumeDownloadManager.DownloadItem", "Item already downloaded and validated.");
                FindNextDownload();
                return;
            }
            Record.Log(logger, "HTTPResumeDownloadManager.DownloadItem", "Downloading to " + item.Local);
            item.OnDownload();

            downloader = new HttpSingleFileDownloader(pipeline, report, logger);
            downloader.DownloadComplete += downloader_DownloadedComplete;
            downloader.ProgressChanged += downloader_ProgressChanged;
            downloader.DownloadStatisticsEvent += downloader_Statistics;
            downloader.AsyncDownload(item.Url, item.Local);
        }

        /// <summary>
        /// Returns null for a URL that was never added, otherwise the statistics last stored for
        /// that item.
        /// </summary>
        public DownloadStatistics GetDownloadStatistics(string url)
        {
            if (downloadList.ContainsKey(url))
                return downloadList[url].Statistics;
            return null;
        }

        /// <summary>
        /// Looks the item up by the URL the downloader was given, which is item.Url. The indexer
        /// throws if that URL is not a key of downloadList.
        /// </summary>
        private void downloader_Statistics(object sender, DownloadStatisticsEventArgs e)
        {
            DownloadItem item = downloadList[e.Url];
            item.Statistics = e.Statistics;
        }

        /// <summary>
        /// Copies byte counts and remaining time into the shared info on the download thread.
        /// Callers see them at their next GatherDownloadInformation.
        /// </summary>
        private void downloader_ProgressChanged(object sender, DownloadEventArgs e)
        {
            info.ItemSizeDownloaded = e.DownloadedSize;
            info.ItemSize = e.CompleteFileSize;
            info.ItemTimeRemaining = e.TimeRemaining;
        }

        /// <summary>
        /// Runs once per item on the download thread after the downloader finishes. The checks are
        /// ordered: downloader error first (copying its status and fatality), then cancel, then a
        /// missing local file, then a zero-length one. Each failure marks the current item and
        /// returns without calling FindNextDownload, so the chain stops there. Only an existing,
        /// non-empty file is marked downloaded and leads on to the next item.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported")]
        private void downloader_DownloadedComplete(object sender, EventArgs e)
        {
            Record.Log(logger, "HTTPResumeDownloadManager.downloader_DownloadedComplete", "Begin");
            if (downloader.IsError())
            {
                Record.Log(logger, "HTTPResumeDownloadManager.downloader_DownloadedComplete", "downloader.IsError() returned true!");
                downloadErrored = true;
                DownloadErrorStatus = downloader.DownloadErrorStatus;
                downloadErrorFatal = downloader.IsErrorFatal();
                downloadCanceled = downloader.IsCanceled();
                downloadListEnumerator.Current.OnError();
                return;
            }
            if (downloader.IsCanceled())
            {
                // Downloader canceled
                downloadCanceled = true;
                downloadErrored = downloader.IsError();
                downloadErrorFatal = downloader.IsErrorFatal();
                downloadListEnumerator.Current.OnCancel();
                return;
            }
            if (!File.Exists(downloadListEnumerator.Current.Local))
            {
                // File does not exist.
                downloadErrored = true;
                downloadErrorFatal = true;
                downloadListEnumerator.Current.OnError();
                Record.ReportError(report, ErrorCode.Download_FileDoesNotExist, "HTTPResumeDownloadManager.downloader_DownloadedComplete", addtolog: true, innerException: null,
                    message: "File does not exist after downloading: {0}", parameters: downloadListEnumerator.Current.Url);
                return;

            }
            // A zero-length file is deleted so it is not left at the item's path. A failed delete
            // is reported without logging, and the item still counts as a fatal error.
            if(new FileInfo(downloadListEnumerator.Current.Local).Length <= 0)
            {
                // File empty, this sometimes happens when something went wrong during the download
                try
                {
                    File.Delete(downloadListEnumerator.Current.Local);
                }
                catch (Exception ioE)
                {
                    Record.ReportError(
                        report,
                        ErrorCode.Download_ErrorDeletingFile,
                        "HttpResumeDownloadManager.downloader_DownloadedComplete",
                        false, // don't add to log - this is a pass-through error
                        ioE,
                        "Exception occurred while attempting to delete download file");
                }
                downloadErrored = true;
                downloadErrorFatal = true;
                downloadListEnumerator.Current.OnError();
                Record.ReportError(report, ErrorCode.Download_FileEmpty, "HttpResumeDownloadManager.downloader_DownloadedComplete", addtolog: true, innerException: null,
                    message: "File is empty after downloading: {0}", parameters: downloadListEnumerator.Current.Url);
                return;
            }
            downloadListEnumerator.Current.OnDownloaded();
            FindNextDownload();
        }

        /// <summary>
        /// Starts the next item when one remains, otherwise ends the pass. For example, with 3
        /// items and downloadCurrentNumber at 1, 3 &gt; 2 holds, so the pass moves to index 2. At
        /// index 2, 3 &gt; 3 fails and Finished is set to true unless an error was recorded.
        /// </summary>
        private void FindNextDownload()
        {
            if (downloadList.Count > downloadCurrentNumber + 1)
            {
                downloadCurrentNumber++;
                downloadListEnumerator.MoveNext();
                DownloadItem(downloadListEnumerator.Current);
                return;
            }
            // Set download finished true if no errors have occured
            downloadFinished = !downloadErrored;
        }

        /// <summary>
        /// Only signals whichever helpers have been created. The downloader checks its flag about
        /// every 100 ms, so the manager's IsCanceled is set later, by the completion handler on the
        /// download thread.
        /// </summary>
        public void CancelDownload()
        {
            Record.Log(logger, "HTTPResumeDownloadManager.CancelDownload", "Begin");
            if(downloader != null)
            {
                Record.LogInfo(logger, "    calling downloader.Cancel()");
                downloader.Cancel();
            }
            if(validator != null)
            {
                Record.LogInfo(logger, "    calling validator.Cancel()");
                validator.Cancel();
            }
            if(uncompressor != null)
            {
                Record.LogInfo(logger, "    calling uncompressor.Cancel()");
                uncompressor.Cancel();
            }
        }

        public bool Finished
        {
            get
            {
                return downloadFinished;
            }
        }
        /// <summary>
        /// IsError and IsErrorFatal are set by the completion handler and by Validate. None of
        /// these flags is cleared except by ClearDownloads.
        /// </summary>
        public bool IsError
        {
            get
            {
                return downloadErrored; ;
            }
        }
        public bool IsErrorFatal
        {
            get
            {
                return downloadErrorFatal; ;
            }
        }
        public bool IsCanceled
        {
            get
            {
                return downloadCanceled;
            }
        }

        /// <summary>
        /// Checks every item not yet verified with a new MD5 validator, and stops early only when
        /// Validate reports a cancel. With preValidate, failures are reported and the item is
        /// prepared for download; without it, a bad or missing file throws out of this method.
        /// </summary>
        public void StartValidating(bool preValidate)
        {
            validator = new MD5FileValidation();
            info.TotalNumber = downloadList.Count;
            downloadCurrentNumber = 0;
            downloadListEnumerator = downloadList.Values.GetEnumerator();
            while (downloadListEnumerator.MoveNext())
            {
                try
                {
                    DownloadItem item = downloadListEnumerator.Current;
                    if (item.DownloadVerified)
                    {
                        continue;
                    }

                    item.OnVerification();

                    info.Status = DownloadStatus.Validating;
                    info.ItemSize = 0;
                    if (!Validate(item, preValidate))
                    {
                        break;
                    }
                }
                finally
                {
                    // Placed in finally so the counter also advances for skipped items, when
                    // Validate throws and when the loop breaks.
                    downloadCurrentNumber++;
                }
            }
        }

        /// <summary>
        /// Returns false only when the validator was canceled; otherwise it returns true or throws.
        /// During pre-validation, an item that passes its own PreValidate check is accepted without
        /// a checksum. A local file is hashed only when its length equals item.Size, so a partial
        /// file skips hashing and is marked with OnBegin. Without pre-validation, any existing file
        /// is always checksummed.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported")]
        private bool Validate(DownloadItem item, bool preValidate)
        {
            bool fileExists = false;
            bool fileValid = false;
            try
            {
                if (preValidate && item.PreValidate(validator))
                {
                    info.Status = DownloadStatus.UncompressingComplete;
                    return true;
                }

                FileInfo fileInfo = new FileInfo(item.Local);
                fileExists = File.Exists(item.Local);
                if (fileExists)
                {
                    if (!preValidate || item.Size == (ulong)fileInfo.Length)
                    {
                        Record.LogInfo(logger, "Checksum: " + item.Local);
                        fileValid = validator.Validate(item.Local, item.Checksum);
                        Record.LogInfo(logger, "Checksum complete");
                    }
                }
                if (validator.Canceled)
                {
                    // Wrap up if validation is canceled
                    info.Status = DownloadStatus.Canceled;
                    Record.LogInfo(logger, "   calling item.OnCancel");
                    item.OnCancel();
                    return false;
                }
                else
                {
                    // If valid, continue to next download.
                    if (fileValid)
                    {
                        if (preValidate)
                        {
                            Record.LogInfo(logger, "    File already exists, and checksum matches. Skipping download.");
                            DownloadStatistics statistics = new DownloadStatistics();
                            statistics.PreviouslyDownloaded = true;
                            // Records that the item was reused rather than transferred, so its
                            // statistics show PreviouslyDownloaded.
                            downloadList[item.Url].Statistics = statistics;
                        }

                        info.Status = DownloadStatus.ValidationComplete;
                        item.OnVerified();
                    }
                    // If we are pre-validating, report progress
                    else if (preValidate)
                    {
                        if (fileExists)
                        {
                            Record.LogInfo(logger, "    File checksum does not match. Preparing to download again.");
                        }
                        else
                        {
                            Record.LogInfo(logger, "    File does not exist. Preparing to download.");
                        }
                        info.Status = DownloadStatus.ValidationComplete;
                        item.OnBegin();
                    }
                    // Otherwise return an error.  The checksum does not match
                    else
                    {
                        if (fileExists)
                        {
                            Record.LogInfo(logger, "    Checksum does not match!");
                        }
                        else
                        {
                            Record.LogInfo(logger, "    File does not exist!");
                        }
                        // The mismatching or missing file is removed before the error is raised. A
                        // failed delete is reported without logging and does not stop the error.
                        try
                        {
                            File.Delete(item.Local);
                        }
                        catch (Exception ioE)
                        {
                            Record.ReportError(
                                report,
                                ErrorCode.Download_ErrorDeletingFile,
                                "HttpResumeDownloadManager.Validate",
                                false, // don't add to log - this is a pass-through error
                                ioE,
                                "Exception occurred while attempting to delete download file");
                        }
                        downloadErrored = true;
                        downloadErrorFatal = true;
                        item.Statistics.Success = false;
                        item.OnError();
                        Record.ReportError(report, ErrorCode.Download_ChecksumFailed, "HttpResumeDownloadManager.Validate", addtolog: true, innerException: null,
                            message: "Checksum match failed: {0}", parameters: item.Url);
                        info.Status = DownloadStatus.Error;
                        item.OnError();
                        // This exception is caught by the handler below, which marks the item
                        // again and rethrows it to StartValidating's caller.
                        throw new UpdateServiceNonFatalException(ErrorType.DownloadError, "Checksum match failed");
                    }
                }
            }
            catch (Exception e)
            {
                // Without pre-validation, every exception, including the checksum failure thrown
                // above, is rethrown after the item is marked. During pre-validation it is
                // reported without logging and swallowed, and the method falls through to return
                // true so the next item is checked.
                if (!preValidate)
                {
                    info.Status = DownloadStatus.Error;
                    item.OnError();
                    throw;
                }
                // Report an error if we are pre-validating
                else
                {
                    Record.ReportError(report, ErrorCode.Download_ErrorDownloading, "HttpResumeDownloadManager.Validate", false, e, "An error occurred while pre-validating an item.");
                }
            }
            return true;
        }

        /// <summary>
        /// Unzips each item not yet uncompressed into its UncompressLocation with a new zip helper,
        /// on the caller's thread. Any exception ends the pass and propagates, and a cancel returns
        /// early. Unlike the validation pass, the counter advances only for items actually
        /// processed.
        /// </summary>
        public void StartUncompressing()
        {
            uncompressor = new ZipFileCompression();
            info.TotalNumber = downloadList.Count;
            downloadCurrentNumber = 0;
            downloadListEnumerator = downloadList.Values.GetEnumerator();
            while (downloadListEnumerator.MoveNext())
            {
                DownloadItem item = downloadListEnumerator.Current;
                if (!item.DownloadUncompressed)
                {
                    Record.LogInfo(logger, "   uncompress update " + (downloadCurrentNumber + 1).ToString());
                    Record.LogInfo(logger, "       name=" + item.Name);
                    item.OnExtraction();

                    info.Status = DownloadStatus.Uncompressing;
                    info.PercentageComplete = 0;
                    try
                    {
                        if (item.ReplaceUncompressLocation && Directory.Exists(item.UncompressLocation))
                        {
                            // We do not delete the directory, because the next process might not have delete permissions.
                            FileUtils.ReallyDeleteDirectory(new DirectoryInfo(item.UncompressLocation), removeContentsOnly: true);
                        }
                        if (!Directory.Exists(item.UncompressLocation))
                            Directory.CreateDirectory(item.UncompressLocation);
                        Record.LogInfo(logger, "   calling uncompressor.Uncompress");
                        // A missing archive is only logged here. Uncompress is still called, and
                        // any exception it throws goes through the cleanup below.
                        if (!File.Exists(item.Local))
                            Record.LogInfo(logger, "File does not exist: ", item.Local);
                        uncompressor.Uncompress(item.Local, item.UncompressLocation);
                        Record.LogInfo(logger, "   uncompressor.Uncompress complete");
                    }
                    catch
                    {
                        // On failure, a location this item was allowed to replace is removed
                        // entirely, including the directory itself, unlike the contents-only clear
                        // above.
                        if (item.ReplaceUncompressLocation && Directory.Exists(item.UncompressLocation))
                        {
                            FileUtils.ReallyDeleteDirectory(new DirectoryInfo(item.UncompressLocation), removeContentsOnly: false);
                        }
                        info.Status = DownloadStatus.Error;
                        item.OnError();
                        throw;
                    }

                    if (uncompressor.Canceled)
                    {
                        // Wrap up if uncompression is canceled
                        info.Status = DownloadStatus.Canceled;
                        item.OnCancel();
                        return;
                    }
                    else
                    {
                        info.Status = DownloadStatus.UncompressingComplete;
                        item.OnComplete();
                    }
                    downloadCurrentNumber++;
                }
            }
        }
    }
}
