namespace NationalInstruments.Common.DebugVisualizers.ViewModels
{
    /// <summary>
    /// View model for charts.
    /// </summary>
    public class PolarGraphViewModel : BaseViewModel
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public PolarGraphViewModel()
        {
        }
    }
}
