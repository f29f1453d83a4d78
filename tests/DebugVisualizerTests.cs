using System;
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
        [Theory]
        [InlineData(typeof(GraphVisualizer), typeof(GraphViewModel))]
        [InlineData(typeof(DigitalGraphVisualizer), typeof(DigitalGraphViewModel))]
        [InlineData(typeof(MixedGraphVisualizer), typeof(MixedGraphViewModel))]
        [InlineData(typeof(PolarGraphVisualizer), typeof(PolarGraphViewModel))]
        public void VisualizerIsRegisteredWithItsViewModel(Type visualizerType, Type viewModelType)
        {
            var visualizer = (BaseVisualizer)Activator.CreateInstance(visualizerType);
            Assert.IsType(viewModelType, visualizer.ViewModel);
            string name = (string)visualizerType.GetField("Name").GetValue(null);
            Assert.Contains(visualizerType.Assembly.GetCustomAttributes<DebuggerVisualizerAttribute>(),
                a => a.VisualizerTypeName == visualizerType.AssemblyQualifiedName && a.Description == name);
            // No object, no development host: the visualizer is not shown.
            visualizer.ShowDebugVisualizer(null);
        }
    }
}
