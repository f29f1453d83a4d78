using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.Plugins.EngineComponent;
using TELRAVIK.UpdateService.Plugins.Msi;
using TELRAVIK.UpdateService.Plugins.Firmware;
using TELRAVIK.UpdateService.Plugins.Information;
using TELRAVIK.UpdateService.Plugins.Package;

namespace TELRAVIK.UpdateService.UpdateEngine
{
    /// <summary>
    /// Loads the appropriate plugins for the engine.
    /// </summary>
    public class PluginManager : AstDisposable, IPluginManager
    {
        /// <summary>
        /// Always kept sorted by InstallOrder. AddPlugin sorts after every insert.
        /// </summary>
        private List<IUpdatePlugin> plugins;
        private IReport report;

        /// <summary>
        /// Creates a new plugin manager.
        /// </summary>
        /// <param name="report">The report for the plugin manager</param>
        public PluginManager(IReport report)
        {
            plugins = new List<IUpdatePlugin>();
            this.report = report;
            // Starts as an empty placeholder rather than null, so callers can use it before any
            // plugins are loaded and after they are reset.
            EngineComponents = EmptyEngineComponents.Instance;
        }

        /// <summary>
        /// Gets access to the list of plugins.
        /// </summary>
        public IEnumerable<IUpdatePlugin> Plugins
        {
            get
            {
                return plugins;
            }
        }

        /// <summary>
        /// Gets access to the engine components.
        /// </summary>
        public IEngineComponents EngineComponents { get; private set; }

        /// <summary>
        /// Disposes all the internal plugins in the plugin manager and resets the local list of plugins.
        /// </summary>
        public void ResetPlugins()
        {
            // Dispose of all the loaded plugins.  This will facilitate their cleanup.
            plugins.ForEach(plugin => Dispose(plugin));
            // Empty out the local list of plugins.
            plugins.Clear();

            // Goes back to the placeholder so that no disposed engine component plugin stays
            // reachable.
            EngineComponents = EmptyEngineComponents.Instance;
        }

        /// <summary>
        /// Loads the plugins.  The basic MSI, Firmware, Package, Information, and EngineComponent
        /// plugins are always loaded.
        /// </summary>
        /// <param name="engine">A handle back to the update engine itself so that the plugin manager can
        /// initialize the plugins properly.</param>
        /// <returns>True if successful, False if not.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to continue without loading a plugin if any kind of exception is thrown")]
        public virtual bool LoadPlugins(IUpdateEngine engine)
        {
            // Any failure stops loading the rest of the plugins. Plugins already added stay in the
            // list, and the method returns false.
            try
            {
                // We must load the EngineComponents plugin first, since all the other plugins depend on the
                // EngineComponent plugin for initialization.

                Create<EngineComponentPlugin>(plugin =>
                {
                    AddPlugin(plugin, engine);

                    // We need to remember this plugin separately.  We will use this to appropriately
                    // send messages to other plugins.
                    EngineComponents = plugin;
                });

                // Load the MSI plugin
                Create<MsiPlugin>(plugin =>
                {
                    AddPlugin(plugin, engine);
                });

                // Load the Firmware plugin
                Create<FirmwarePlugin>(plugin =>
                {
                    AddPlugin(plugin, engine);
                });

                // Load the Information plugin
                Create<InformationPlugin>(plugin =>
                {
                    AddPlugin(plugin, engine);
                });

                // Load the the Package plugin
                Create<PackagePlugin>(plugin =>
                {
                    AddPlugin(plugin, engine);
                });
            }
            catch (Exception e)
            {
                // If we hit an exception, record this error.
                Record.ReportError(report, ErrorCode.PluginLoadError, "PluginManager.LoadPlugins", true, e, "There was an error loading the plugins.");
                return false;
            }

            return true;
        }

        private void AddPlugin(IUpdatePlugin plugin, IUpdateEngine engine)
        {
            // Initialization happens before the plugin is added, so a plugin that fails to
            // initialize is never listed.
            plugin.Initialize(engine);
            AddPlugin(plugin);
        }

        /// <summary>
        /// Appends and sorts a plugin to the current plugin list.
        /// </summary>
        /// <param name="plugin">The plugin to add</param>
        public void AddPlugin(IUpdatePlugin plugin)
        {
            plugins.Add(plugin);
            // The list is sorted in full after every add to keep it in install order. List.Sort is
            // not stable, so plugins with equal InstallOrder may swap places.
            plugins.Sort(new Comparison<IUpdatePlugin>((left, right) => left.InstallOrder.CompareTo(right.InstallOrder)));
        }

        /// <summary>
        /// Disposes of the plugin manager's members.
        /// </summary>
        protected override void DisposeMembers()
        {
            base.DisposeMembers();
            // Plugins are disposed through ResetPlugins, which also clears the list and the engine
            // components reference.
            ResetPlugins();
        }
    }
}
