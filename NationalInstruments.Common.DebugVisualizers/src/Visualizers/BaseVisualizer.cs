using Microsoft.VisualStudio.DebuggerVisualizers;
using NationalInstruments.Common.DebugVisualizers.ViewModels;
using System;

namespace NationalInstruments.Common.DebugVisualizers.Visualizers
{
    /// <summary>
    /// Provides data visualizers that show object data in appropriate format.
    /// </summary>
    public abstract class BaseVisualizer : DialogDebuggerVisualizer
    {
        /// <summary>
        /// Null until a derived constructor assigns it; Show checks for null rather than requiring
        /// it.
        /// </summary>
        private BaseViewModel _viewModel;

        /// <summary>
        /// Show the visualizer in an appropriate format.
        /// </summary>
        /// <param name="objectToVisualize">Object being visualized.</param>
        public abstract void ShowDebugVisualizer(object objectToVisualize);

        /// <summary>
        /// Gets or sets the view model of the control.
        /// </summary>
        public BaseViewModel ViewModel
        {
            get { return _viewModel; }
            set { _viewModel = value; }
        }
        /// <summary>
		/// Entry point for the custom UI hosted in the debugger in a new window.
		/// </summary>
		/// <param name="windowService">IDialogVisualizerService instance used for communication with the debugger.</param>
		/// <param name="objectProvider">IVisualizerObjectProvider that is used to get the data to visualize.</param>
        protected override void Show(IDialogVisualizerService windowService, IVisualizerObjectProvider objectProvider)
        {
            if (windowService == null)
            {
                throw new ArgumentNullException("windowService");
            }
            if (objectProvider == null)
            {
                throw new ArgumentNullException("objectProvider");
            }
            // Create dialog box window and show it.
            DebugVisualizerMainWindow debugVisualizerWindow = new DebugVisualizerMainWindow();
            // With no view model the window opens with no data context, so its bindings show
            // nothing; every derived visualizer sets one in its constructor.
            if (ViewModel != null)
            {
                // Set view model object for the data-bindings.
                ViewModel.DebugObject = objectProvider.GetObject();
                debugVisualizerWindow.DataContext = ViewModel;
            }

            // ShowDialog throws InvalidOperationException when no owner window can host the
            // dialog; swallowing it means the visualizer silently shows nothing instead of failing
            // the debugger.
            try
            {
                // Show the debugger.
                debugVisualizerWindow.ShowDialog();
            }
            catch (System.InvalidOperationException)
            {
                // Cannot show dialog without parent, swallow the exception.
            }
        }
    }
}
