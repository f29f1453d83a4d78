/*
 * Holds figures for one download (duration, time, size, outcome flags and error code) and wraps
 * them with the download's URL in an EventArgs so that they can be passed to event handlers. Both
 * classes are plain mutable containers with no checks.
 */
using System;

namespace TELRAVIK.UpdateService.Common
{
    public class DownloadStatistics
    {
        public long Duration { get; set; }
        public DateTime Time { get; set; }
        public long Size { get; set; }
        public bool Success { get; set; }
        public bool Canceled { get; set; }
        public bool PreviouslyDownloaded { get; set; }
        public int ErrorCode { get; set; }
    }

    public class DownloadStatisticsEventArgs : EventArgs
    {
        private string url;
        private DownloadStatistics statistics;

        /// <summary>
        /// The statistics object is kept by reference, so handlers see any later changes made to
        /// it.
        /// </summary>
        public DownloadStatisticsEventArgs(string url, DownloadStatistics statistics)
        {
            this.url = url;
            this.statistics = statistics;
        }

        public string Url
        {
            get { return this.url; } 
            set { this.url = value; }
        }
        public DownloadStatistics Statistics
        {
            get { return this.statistics; }
            set { this.statistics = value; }
        }
    }
}
