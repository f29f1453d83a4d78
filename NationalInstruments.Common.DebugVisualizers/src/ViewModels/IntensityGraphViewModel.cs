namespace NationalInstruments.Common.DebugVisualizers.ViewModels
{
    /// <summary>
    /// View model for charts.
    /// </summary>
    public class IntensityGraphViewModel : BaseViewModel
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public IntensityGraphViewModel()
        {
        }
    }
}
