/*
 * Holds a progress mode and item counters for a running operation and forwards them to the
 * presenter. ChangeMode calls the presenter only when the mode actually changes. ReportProgress
 * sends the current item, the item count and the given percent. Presenter must be assigned before
 * either call.
 */
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.UpdatePresentation
{
    /// <summary>
    /// Used to report the progress of updates to the end user.
    /// </summary>
    public class ProgressReport : IProgressReport
    {
        public ProgressReport()
        {
            this.CurrentMode = ProgressMode.None;
            this.ItemCount = 0;
            this.CurrentItem = 0;
        }

        public ProgressMode CurrentMode { get; protected set; }
        public int ItemCount { get; set; }
        public int CurrentItem { get; set; }
        public IUpdateServicePresenter Presenter { get; set; }

        public void ChangeMode(ProgressMode mode)
        {
            if (this.CurrentMode != mode)
            {
                this.Presenter.ChangeProgressMode(mode);
                this.CurrentMode = mode;
            }
        }

        public void ReportProgress(string itemId, int percentDone)
        {
            this.Presenter.ReportProgress(itemId, this.CurrentItem, this.ItemCount, percentDone);
        }
    }
}
