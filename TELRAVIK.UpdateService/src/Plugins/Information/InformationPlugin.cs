namespace TELRAVIK.UpdateService.Plugins.Information
{
    #region Using directives

    using System;
    using System.Xml;
    using TELRAVIK.UpdateService.Common;
    using TELRAVIK.UpdateService.Plugins.Base;

    #endregion Using directives

    /// <summary>
    /// Plugin for informational updates: they are listed for the user to read and never
    /// downloaded or installed.
    /// </summary>
    public class InformationPlugin : Plugin
    {
        protected override uint QueryMaxHitsCritical { get { return 100; } }
        protected override uint QueryMaxHitsNonCritical { get { return 1000; } }

        public override string UpdateMethod
        {
            get { return "Information"; }
        }

        public override string PluginType
        {
            get { return "Information"; }
        }

        public override int InstallOrder
        {
            get { return 200; }
        }

        /// <summary>
        /// The base terms (content type, client, status, plugin type, criticality, locale) select
        /// the informational updates; nothing about this machine narrows them.
        /// </summary>
        protected override void CollectPluginSpecificSystemInformation(OptionsUpdateSearchType searchType)
        {
        }

        public override Update ParseXml(XmlReader node)
        {
            return InformationUpdate.FromXml(this, node, this.Engine.Context);
        }

        /// <summary>
        /// Informational updates are never queued for download or install.
        /// </summary>
        public override void SetInstall(Update update)
        {
        }
    }

    /// <summary>
    /// An informational update. It has no download, so it carries the InformationOnly warning.
    /// </summary>
    public class InformationUpdate : BasePipelineUpdate
    {
        protected InformationUpdate(IContext context, Action<Update> setInstallAction, Action<Update, Update> setChainedInstallAction)
            : base(context, setInstallAction, setChainedInstallAction)
        {
        }

        /// <summary>
        /// The plugin element carries nothing this update needs.
        /// </summary>
        protected override void ParsePluginXml(XmlReader node)
        {
            node.Close();
        }

        public static InformationUpdate FromXml(InformationPlugin plugin, XmlReader node, IContext context)
        {
            var update = new InformationUpdate(context, plugin.SetInstall, plugin.SetChainedInstall);
            update.ParseXml(node);
            return update;
        }
    }
}
