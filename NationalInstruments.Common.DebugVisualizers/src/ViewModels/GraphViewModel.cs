namespace NationalInstruments.Common.DebugVisualizers.ViewModels
{
    /// <summary>
    /// View model for charts.
    /// </summary>
    public class GraphViewModel : BaseViewModel
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public GraphViewModel()
        {
        }
    }
}
