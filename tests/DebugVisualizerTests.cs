using System.Diagnostics;
using System.Reflection;
using NationalInstruments.Common.DebugVisualizers.ViewModels;
using NationalInstruments.Common.DebugVisualizers.Visualizers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The visualizers as the debugger finds them. Show cannot run under Mono: its body names the WPF window,
    /// whose base class is in PresentationFramework, which Mono lacks, so the method does not compile there.
    /// </summary>
    public class DebugVisualizerTests
    {
        [Fact]
        public void VisualizerIsRegisteredWithItsViewModel()
        {
            var visualizer = new GraphVisualizer();
            Assert.IsType<GraphViewModel>(visualizer.ViewModel);
            Assert.Contains(typeof(GraphVisualizer).Assembly.GetCustomAttributes<DebuggerVisualizerAttribute>(),
                a => a.VisualizerTypeName == typeof(GraphVisualizer).AssemblyQualifiedName && a.Description == GraphVisualizer.Name);
        }
    }
}
