using System.Windows;

namespace NationalInstruments.Common.DebugVisualizers.Visualizers
{
    /// <summary>
    /// Window that the visualizers open; its data context is the view model holding the debugged object.
    /// </summary>
    public partial class DebugVisualizerMainWindow : Window
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DebugVisualizerMainWindow()
        {
            InitializeComponent();
        }
    }
}
