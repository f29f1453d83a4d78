using System.Diagnostics;
using NationalInstruments.Common.DebugVisualizers.Visualizers;

// Registers the visualizers with the debugger. The view models take the debugged object as any object
// (BaseViewModel.DebugObject), so each visualizer is offered for object.
[assembly: DebuggerVisualizer(typeof(GraphVisualizer), Target = typeof(object), Description = GraphVisualizer.Name)]
[assembly: DebuggerVisualizer(typeof(DigitalGraphVisualizer), Target = typeof(object), Description = DigitalGraphVisualizer.Name)]
[assembly: DebuggerVisualizer(typeof(MixedGraphVisualizer), Target = typeof(object), Description = MixedGraphVisualizer.Name)]
[assembly: DebuggerVisualizer(typeof(PolarGraphVisualizer), Target = typeof(object), Description = PolarGraphVisualizer.Name)]
