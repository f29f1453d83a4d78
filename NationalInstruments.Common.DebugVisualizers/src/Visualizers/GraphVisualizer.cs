using Microsoft.VisualStudio.DebuggerVisualizers;
using NationalInstruments.Common.DebugVisualizers.ViewModels;

namespace NationalInstruments.Common.DebugVisualizers.Visualizers
{
    /// <summary>
    /// Provides data visualizers that show object data in appropriate format.
    /// </summary>
    public class GraphVisualizer : BaseVisualizer
    {
        /// <summary>
        /// Name of the GraphVisualizer.
        /// </summary>
        public const string Name = "Graph Visualizer";

        /// <summary>
        /// Constructor.
        /// </summary>
        public GraphVisualizer()
        {
            // Must be set before the debugger calls Show, since Show only binds the window when a
            // view model exists.
            ViewModel = new GraphViewModel();
        }

        /// <summary>
        /// Show the visualizer in an appropriate format.
        /// </summary>
        /// <param name="objectToVisualize">Object being visualized.</param>
        public override void ShowDebugVisualizer(object objectToVisualize)
        {
            // A null object is ignored, because the development host needs an object to pass to
            // the visualizer.
            if (objectToVisualize != null)
            {
                // The host runs this visualizer type outside the debugger, so the object goes
                // through the same object provider path as in a debugging session.
                VisualizerDevelopmentHost visualizerHost = new VisualizerDevelopmentHost(objectToVisualize, typeof(GraphVisualizer));
                visualizerHost.ShowVisualizer();
            }
        }
    }
}
