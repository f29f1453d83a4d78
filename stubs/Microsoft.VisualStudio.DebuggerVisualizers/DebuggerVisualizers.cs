// Stand-in for Visual Studio's debugger visualizer API (Microsoft.VisualStudio.DebuggerVisualizers), plain:
// the debugger's side is only what lets a visualizer be shown on an object outside a debugging session.
using System;

namespace Microsoft.VisualStudio.DebuggerVisualizers
{
    /// <summary>
    /// The debugger's services to a visualizer's dialog.
    /// </summary>
    public interface IDialogVisualizerService
    {
    }

    /// <summary>
    /// Hands the visualizer the object being debugged.
    /// </summary>
    public interface IVisualizerObjectProvider
    {
        object GetObject();
    }

    /// <summary>
    /// Base of the visualizers that show a modal dialog.
    /// </summary>
    public abstract class DialogDebuggerVisualizer
    {
        protected internal abstract void Show(IDialogVisualizerService windowService, IVisualizerObjectProvider objectProvider);
    }

    /// <summary>
    /// Shows a visualizer on an object without a debugger.
    /// </summary>
    public class VisualizerDevelopmentHost
    {
        private readonly object _objectToVisualize;
        private readonly Type _visualizer;

        public VisualizerDevelopmentHost(object objectToVisualize, Type visualizer)
        {
            _objectToVisualize = objectToVisualize;
            _visualizer = visualizer;
        }

        public void ShowVisualizer()
        {
            var visualizer = (DialogDebuggerVisualizer)Activator.CreateInstance(_visualizer);
            visualizer.Show(new DialogService(), new ObjectProvider(_objectToVisualize));
        }

        private class DialogService : IDialogVisualizerService
        {
        }

        private class ObjectProvider : IVisualizerObjectProvider
        {
            private readonly object _object;

            public ObjectProvider(object obj)
            {
                _object = obj;
            }

            public object GetObject()
            {
                return _object;
            }
        }
    }
}
