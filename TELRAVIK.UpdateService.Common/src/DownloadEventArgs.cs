using System;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// State of a download and of the validate/uncompress steps that follow it.
    /// </summary>
    public enum DownloadStatus
    {
        Downloading,
        DownloadComplete,
        Canceled,
        Error,
        FileNotFound,
        NotEnoughSpace,
        Unauthorized,
        ServerOverloaded,
        Validating,
        ValidationComplete,
        Uncompressing,
        UncompressingComplete
    }

    /// <summary>
    /// Called by a plugin when all of its downloads are done.
    /// </summary>
    public delegate void DownloadFinished();

    public delegate void DownloadProgressEventHandler(object sender, DownloadEventArgs e);

    public delegate void DownloadStatisticsEventHandler(object sender, DownloadStatisticsEventArgs e);

    /// <summary>
    /// Progress of one download; the no-argument form means the progress is unknown.
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
        public DownloadEventArgs()
        {
        }

        public DownloadEventArgs(ulong completeFileSize, ulong downloadedSize, ulong ticksPerByte)
        {
            CompleteFileSize = completeFileSize;
            DownloadedSize = downloadedSize;
            // The remaining bytes at the rate measured so far.
            TimeRemaining = completeFileSize > downloadedSize
                ? TimeSpan.FromTicks((long)Math.Min((completeFileSize - downloadedSize) * (double)ticksPerByte, TimeSpan.MaxValue.Ticks))
                : TimeSpan.Zero;
        }

        public ulong CompleteFileSize { get; private set; }

        public ulong DownloadedSize { get; private set; }

        public TimeSpan TimeRemaining { get; private set; }
    }
}
