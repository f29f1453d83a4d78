using System;
using System.Collections.Generic;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Owns the loaded IUpdatePlugin instances and the shared engine components. Disposing it
    /// disposes the plugins along with it.
    /// </summary>
    public interface IPluginManager : IDisposable
    {
        /// <summary>
        /// Loads all plugins located in the plugins directory
        /// </summary>
        /// <param name="engine">Instance of IUpdateEngine to pass to the plugin initialize function</param>
        /// <returns>whether plugins were loaded successfully or not</returns>
        bool LoadPlugins(IUpdateEngine engine);

        /// <summary>
        /// Manually adds a plugin
        /// </summary>
        /// <param name="plugin">plugin to add</param>
        void AddPlugin(IUpdatePlugin plugin);

        /// <summary>
        /// Property to expose loaded plugins
        /// </summary>
        IEnumerable<IUpdatePlugin> Plugins { get; }

        /// <summary>
        /// Gets non-plugin components shared across the Update Service application
        /// </summary>
        IEngineComponents EngineComponents { get; }

        /// <summary>
        /// Signals the plugin manager to tell all plugins to reset to a default state.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Reset", Justification = "Reset makes sense for this method name. It signals resetting all or some of the plugins.")]
        void ResetPlugins();
    }
}
