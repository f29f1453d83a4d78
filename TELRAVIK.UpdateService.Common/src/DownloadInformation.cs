/*
 * Carries a snapshot of one item's download progress: its place in a batch, its name and id, bytes
 * downloaded, time remaining and status. The percentage has two modes. It is either computed from
 * downloaded bytes over the item's size or reported size, or fixed to a value set directly.
 * Setting PercentageComplete selects the fixed mode, and setting ItemSize or ReportedSize switches
 * back to computing. Clone copies the private mode fields as well as the public values, so a copy
 * reports the same percentage as its source.
 */
using System;

namespace TELRAVIK.UpdateService.Common
{
    public class DownloadInformation : ICloneable
    {
        /// <summary>
        /// True while the percentage is derived from the sizes; false once a caller assigns
        /// PercentageComplete directly.
        /// </summary>
        private bool calculateProgress = true;
        private int progress = 0;
        private ulong size = 0;
        private ulong reportedSize = 0;
 
        public int ItemNumber { get; set; }
        public int TotalNumber { get; set; }
        public string ItemName { get; set; }
        public string Id { get; set; }
        public System.TimeSpan ItemTimeRemaining { get; set;}
        public UInt64 ItemSizeDownloaded { get; set; }
        public DownloadStatus Status { get; set; }
        public int StatusCode { get; set; }

        public object Clone()
        {
            DownloadInformation copy = new DownloadInformation {
                ItemNumber = this.ItemNumber,
                TotalNumber = this.TotalNumber,
                ItemName = this.ItemName,
                Id = this.Id,
                ItemTimeRemaining = this.ItemTimeRemaining,
                ItemSizeDownloaded = this.ItemSizeDownloaded,
                Status = this.Status,
                StatusCode = this.StatusCode,
                calculateProgress = this.calculateProgress,
                progress = this.progress,
                size = this.size,
                reportedSize = this.reportedSize
            };

            return copy;
        }

        public UInt64 ItemSize
        {
            get
            {
                return this.size;
            }
            set
            {
                this.calculateProgress = true;
                this.size = value;
            }
        }

        public UInt64 ReportedSize
        {
            get
            {
                return this.reportedSize;
            }
            set
            {
                this.calculateProgress = true;
                this.reportedSize = value;
            }
        }

        public bool IsProgressKnown()
        {
            // Progress is known when a fixed percentage was set, or when either size is nonzero,
            // so the division in PercentageComplete never uses a zero divisor.
            return !calculateProgress || this.ItemSize > 0 || this.ReportedSize != 0;
        }

        public int PercentageComplete
        {
            get
            {
                if (calculateProgress)
                {
                    // ItemSize takes priority over ReportedSize as the divisor; for example, 250
                    // of 1000 bytes gives 25. Convert.ToInt32 rounds to the nearest integer, and
                    // the result is not clamped to 100.
                    return IsProgressKnown()
                           ? Convert.ToInt32(Convert.ToDouble(ItemSizeDownloaded) / Convert.ToDouble(ItemSize != 0 ? ItemSize : ReportedSize) * 100)
                           : 0;
                }

                return this.progress;
            }
            set
            {
                this.calculateProgress = false;
                this.progress = value;
            }
        }
    }
}
