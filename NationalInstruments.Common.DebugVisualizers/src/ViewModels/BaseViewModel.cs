namespace NationalInstruments.Common.DebugVisualizers.ViewModels
{
    /// <summary>
    /// Base for all view models.
    /// </summary>
    public abstract class BaseViewModel
    {
        /// <summary>
        /// Set by the visualizer's Show just before the window opens; null until then.
        /// </summary>
        private object _debugObject;

        /// <summary>
        /// Gets or sets the object being debugged.
        /// </summary>
        public object DebugObject
        {
            get { return _debugObject; }
            set { _debugObject = value; }
        }
    }
}
