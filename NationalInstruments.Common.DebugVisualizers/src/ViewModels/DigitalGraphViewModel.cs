namespace NationalInstruments.Common.DebugVisualizers.ViewModels
{
    /// <summary>
    /// View model for charts.
    /// </summary>
    public class DigitalGraphViewModel : BaseViewModel
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DigitalGraphViewModel()
        {
        }
    }
}
