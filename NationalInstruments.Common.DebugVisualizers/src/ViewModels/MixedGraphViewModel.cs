namespace NationalInstruments.Common.DebugVisualizers.ViewModels
{
    /// <summary>
    /// View model for charts.
    /// </summary>
    public class MixedGraphViewModel : BaseViewModel
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public MixedGraphViewModel()
        {
        }
    }
}
