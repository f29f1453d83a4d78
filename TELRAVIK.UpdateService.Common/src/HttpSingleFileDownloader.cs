/*
 * Transfers one URL through an IWebPipeline, polling its status every 100 ms and raising progress
 * events while it watches a cancel flag. It finishes with a statistics event followed by a
 * completion event. AsyncDownload runs the same work on a thread-pool thread, so every event is
 * then raised there. The error and cancel flags are only ever set, never cleared, so they describe
 * the whole lifetime of an instance.
 */
using System;
using System.Threading;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Common
{
    public class HttpSingleFileDownloader
    {
        private bool canceled;
        private bool isError;
        private bool isErrorFatal;
        private IWebPipeline pipeline;
        private IReport report;
        private ILogger logger;
        public event DownloadProgressEventHandler ProgressChanged;
        public event EventHandler DownloadComplete;
        public event DownloadStatisticsEventHandler DownloadStatisticsEvent;
        /// <summary>
        /// Holds the pipeline status that ended the download when it was one of the three failure
        /// statuses checked in Download, and stays at its default otherwise.
        /// </summary>
        public DownloadStatus DownloadErrorStatus { get; protected set; }

        public HttpSingleFileDownloader(IWebPipeline pipeline, IReport report, ILogger logger)
        {
            this.pipeline = pipeline;
            this.report = report;
            this.logger = logger;
        }


        /// <summary>
        /// Only sets a flag. The polling loop sees it on its next pass, cancels the pipeline and
        /// leaves the loop.
        /// </summary>
        public void Cancel()
        {
            canceled = true;
        }

        private void OnDownloadComplete()
        {
            if (DownloadComplete != null)
            {
                DownloadComplete(this, new EventArgs());
            }
        }

        private void ReportStatistics(string url, DownloadStatistics statistics)
        {
            if (DownloadStatisticsEvent != null)
            {
                DownloadStatisticsEvent(this, new DownloadStatisticsEventArgs(url, statistics));
            }
        }

        public void Download(string url)
        {
            Download(url, "");
        }

        /// <summary>
        /// Statistics are filled only when the loop ends normally; an exception leaves them at
        /// their defaults and sets both error flags. The finally block always raises the statistics
        /// event and then completion, in that order, so listeners receive the statistics before the
        /// completion handler runs.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported")]
        public void Download(string url, string destination)
        {
            DownloadStatistics statistics = new DownloadStatistics();
            try
            {
                DownloadInformation info = new DownloadInformation();
                logger.Log("HttpSingleFileDownloader.Download", "calling pipeline.DownloadStart() for " + destination);

                pipeline.DownloadStart(url, destination);

                DateTime start = DateTime.Now;
                pipeline.DownloadCheck(info);
                ulong originalRead = info.ItemSizeDownloaded;
                while (info.Status == DownloadStatus.Downloading)
                {
                    UIUtils.ThreadSleep(100);
                    long ticksPerByte = 0;
                    if (info.ItemSizeDownloaded != originalRead)
                    {
                        // Average elapsed ticks per byte since the first check, guarded against
                        // dividing by zero before any new bytes arrive. For example, 20,000,000
                        // ticks (2 s) over 1,000,000 new bytes gives 20.
                        ticksPerByte = (DateTime.Now.Ticks - start.Ticks) / ((long)(info.ItemSizeDownloaded - originalRead));
                    }
                    if (info.IsProgressKnown())
                    {
                        RaiseProgressChanged(info.ItemSizeDownloaded, info.ItemSize, (ulong)ticksPerByte);
                    }
                    else
                    {
                        RaiseProgressChangedUnknown();
                    }
                    // Checked after progress is raised, so a cancel takes effect within one 100 ms
                    // poll.
                    if (canceled)
                    {
                        info.Status = DownloadStatus.Canceled;
                        pipeline.DownloadCancel();
                        break;
                    }
                    pipeline.DownloadCheck(info);
                }
                // Any other status that ends the loop, such as completion or cancel, leaves the
                // error flags clear.
                if(info.Status == DownloadStatus.Error || info.Status == DownloadStatus.NotEnoughSpace || info.Status == DownloadStatus.FileNotFound)
                {
                    DownloadErrorStatus = info.Status;
                    isError = true;
                    isErrorFatal = true;
                    logger.Log("HttpSingleFileDownloader.Download", "DownloadCheck returned an error!");
                    logger.Log("HttpSingleFileDownloader.Download", "Pipeline status code: " + info.StatusCode.ToStringInvariant("X"));
                }
                logger.Log("HttpSingleFileDownloader.Download", "calling pipeline.ResetPipeline() for " + destination);
                // Runs whether the loop ended by completion, error or cancel, but not when an
                // exception skipped it.
                pipeline.ResetPipeline();
                statistics.Canceled = canceled;
                statistics.Duration = DateTime.Now.Ticks - start.Ticks;
                statistics.Time = report.ServerDate;
                statistics.Size = (long)info.ItemSize;
                statistics.Success = (info.Status == DownloadStatus.DownloadComplete);
            }
            catch (Exception e)
            {
                isError = true;
                isErrorFatal = true;
                Record.ReportError(report, ErrorCode.Download_ErrorDownloading, "HttpSingleFileDownloader:Download", addtolog: true, innerException: e,
                    message: "Exception while downloading");
            }
            finally
            {
                ReportStatistics(url, statistics);
                OnDownloadComplete();
            }
        }

        public void AsyncDownload(string url)
        {
            ThreadPool.QueueUserWorkItem(WaitCallbackMethod, new string[] { url, "" });
        }

        public void AsyncDownload(string url, string destinationFolder)
        {
            ThreadPool.QueueUserWorkItem(WaitCallbackMethod, new string[] { url, destinationFolder });
        }

        /// <summary>
        /// Unpacks the url and destination array built by AsyncDownload, and ignores data of any
        /// other type.
        /// </summary>
        private void WaitCallbackMethod(object data)
        {
            string[] downloadData = data as string[];
            if (downloadData != null)
            {
                Download(downloadData[0], downloadData[1]);
            }
        }

        private void RaiseProgressChanged(ulong current, ulong target, ulong ticksPerByte)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new DownloadEventArgs(target, current, ticksPerByte));
            }
        }

        private void RaiseProgressChangedUnknown()
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new DownloadEventArgs());
            }
        }
        /// <summary>
        /// Returns if the downloader has failed
        /// </summary>
        public bool IsError()
        {
            return isError;
        }
        public bool IsErrorFatal()
        {
            return isErrorFatal;
        }
        /// <summary>
        /// Returns if the downloader has been canceled
        /// </summary>
        public bool IsCanceled()
        {
            return canceled;
        }
    }
}
