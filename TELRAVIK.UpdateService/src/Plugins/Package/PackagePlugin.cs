namespace TELRAVIK.UpdateService.Plugins.Package
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Xml;
    using TELRAVIK.UpdateService.Common;
    using TELRAVIK.UpdateService.Plugins.Base;

    #endregion Using directives

    /// <summary>
    /// Plugin for the upgradable packages of the package manager's critical feeds. Its catalog is
    /// built from IPackageSource instead of the web query, and the package manager downloads and
    /// installs the packages itself.
    /// </summary>
    public class PackagePlugin : Plugin
    {
        protected override uint QueryMaxHitsCritical { get { return 0; } }
        protected override uint QueryMaxHitsNonCritical { get { return 0; } }

        public override string UpdateMethod
        {
            get { return "Package"; }
        }

        public override string PluginType
        {
            get { return "Package"; }
        }

        public override int InstallOrder
        {
            get { return 40; }
        }

        /// <summary>
        /// The catalog is built locally in DownloadCatalog, so no query terms are added.
        /// </summary>
        protected override void CollectPluginSpecificSystemInformation(OptionsUpdateSearchType searchType)
        {
        }

        /// <summary>
        /// Writes the upgradable packages as one catalog. The feeds are critical feeds, so a
        /// search for non-critical updates finds none.
        /// </summary>
        public override DownloadCatalogResult DownloadCatalog(OptionsUpdateSearchType searchType, CancellationToken cancellationToken)
        {
            try
            {
                // Cleared first so that repeated searches replace the catalog instead of adding to
                // it.
                this.Catalogs.Clear();
                // A non-critical search still writes a catalog, one with status code 0 and an
                // empty body, rather than none.
                IEnumerable<Common.Types.Package> packages = searchType == OptionsUpdateSearchType.NonCritical
                    ? Enumerable.Empty<Common.Types.Package>() : this.Engine.PackageSource.GetUpgradablePackages();
                this.Catalogs.Add(WriteCatalog(packages));
                return DownloadCatalogResult.Success;
            }
            catch (Exception ex)
            {
                this.Engine.Report.LogError(ErrorCode.PluginBase_DownloadCatalogFailed, "PackagePlugin.DownloadCatalog", true, ex, "Exception loading upgradable packages");
                return DownloadCatalogResult.Failure;
            }
        }

        private static string WriteCatalog(IEnumerable<Common.Types.Package> packages)
        {
            using (var text = new StringWriter())
            {
                // The writer must be disposed, and so flushed, before text.ToString. That is why
                // the return comes after this inner using.
                using (XmlWriter writer = XmlWriter.Create(text))
                {
                    writer.WriteStartElement("anyRoot");
                    writer.WriteStartElement("header");
                    writer.WriteStartElement("status");
                    writer.WriteAttributeString("code", "0");
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement("body");
                    foreach (var package in packages)
                    {
                        writer.WriteStartElement("update");
                        writer.WriteElementString("productName", package.DisplayName);
                        // For example, Name "foo" and Version "1.2" give ID "foo=1.2". Install
                        // passes this same name=version form to the package manager.
                        writer.WriteElementString("ID", package.Name + "=" + package.Version);
                        writer.WriteElementString("displayVersion", package.DisplayVersion);
                        // Every package is written as critical, matching the critical feeds it
                        // comes from.
                        writer.WriteElementString("critical", "true");
                        writer.WriteStartElement("softwareType");
                        writer.WriteAttributeString("code", package.Section ?? string.Empty);
                        writer.WriteEndElement();
                        writer.WriteElementString("requiresSSP", "false");
                        writer.WriteElementString("description", package.Description ?? string.Empty);
                        // InvariantCulture keeps the size free of culture-specific digits and
                        // separators.
                        writer.WriteElementString("downloadSize", package.Size.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        // These two elements are the ones PackageUpdate.ParsePluginXml requires.
                        writer.WriteStartElement("plugin");
                        writer.WriteElementString("packageName", package.Name);
                        writer.WriteElementString("packageVersion", package.Version);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                return text.ToString();
            }
        }

        public override Update ParseXml(XmlReader node)
        {
            return PackageUpdate.FromXml(this, node, this.Engine.Context);
        }

        /// <summary>
        /// Packages need no download here: a selected one goes straight to the install list.
        /// </summary>
        public override void SetInstall(Update update)
        {
            var packageUpdate = RefUtils.Validate(update, nameof(update)) as PackageUpdate;
            // An update of another plugin type gives null from the as cast and is refused.
            if (packageUpdate == null)
            {
                throw new ArgumentException("PackagePlugin.SetInstall: Update " + update.Id + " not found in this plugin.");
            }

            // A newly selected update leaves this plugin with work pending again.
            this.FinishedInstalling = false;
            this.AddUpdateToInstall(packageUpdate);
            packageUpdate.OnStateChangePending();
        }

        /// <summary>
        /// Hands the selected packages, as name=version, to the package manager in one install; throws
        /// when it does not install them, as the MSI plugin does.
        /// </summary>
        public override void Install(bool interactive, InstallFinished installFinished)
        {
            List<PackageUpdate> updates = this.UpdatesToInstall.OfType<PackageUpdate>().ToList();
            // With nothing selected, the package manager is not launched, yet installFinished is
            // still called.
            if (updates.Count > 0)
            {
                updates.ForEach(update => update.OnInstallationBegin());
                // Each id is quoted. For example, ids "a=1" and "b=2" give: install "a=1" "b=2".
                string arguments = "install " + string.Join(" ", updates.Select(update => "\"" + update.Id + "\""));
                this.Engine.Logger.Log("PackagePlugin.Install", "Launching package manager: " + this.Engine.Context.NiPkgExe + " " + arguments);
                // Starts at -1, so a launch that throws counts as a failure. launchError is null
                // when the process ran but returned non-zero.
                int returnCode = -1;
                Exception launchError = null;
                try
                {
                    returnCode = new LaunchProcess().Launch(this.Engine.Context.NiPkgExe, arguments, true, false, interactive, false);
                }
                catch (Exception ex)
                {
                    Record.ReportError(this.Engine.Report, ErrorCode.InstallFailed, "PackagePlugin.Install", true, ex, "Could not start the package manager");
                    launchError = ex;
                }

                this.Engine.Logger.LogInfo("    Package manager returned " + returnCode);
                // One process installs all the packages, so they all share a single outcome.
                updates.ForEach(update => update.State = returnCode == 0 ? UpdateState.InstallationComplete : UpdateState.ErrorInstalling);
                if (returnCode != 0)
                {
                    // This throws after the states are set, but before FinishedInstalling and
                    // installFinished, so the callback is not made on failure.
                    throw new UpdateServiceException(launchError, ErrorType.InstallExecutionError, "The package manager did not install the packages");
                }
            }

            // The reboot flags are always false for packages.
            this.FinishedInstalling = true;
            RefUtils.DoIfValid(installFinished, () => installFinished(interactive, false, false));
        }
    }

    /// <summary>
    /// An upgradable package, named by package name and version.
    /// </summary>
    public class PackageUpdate : BasePipelineUpdate
    {
        protected PackageUpdate(IContext context, Action<Update> setInstallAction, Action<Update, Update> setChainedInstallAction)
            : base(context, setInstallAction, setChainedInstallAction)
        {
        }

        public string PackageName { get; private set; }

        public string PackageVersion { get; private set; }

        /// <summary>
        /// The package manager downloads the package, so the missing download URL does not make
        /// the update information only.
        /// </summary>
        public override void EvaluateUpdateWarnings(bool includeChildUpdates, ISet<string> processedUpdates, ISerialNumberManager serialNumberManager, IUpdateOptions options)
        {
            base.EvaluateUpdateWarnings(includeChildUpdates, processedUpdates, serialNumberManager, options);
            // Applied after the base evaluation, which would otherwise keep InformationOnly for
            // the missing download URL.
            this.Warnings &= ~UpdateWarnings.InformationOnly;
        }

        protected override void ParsePluginXml(XmlReader node)
        {
            var elements = new XmlUtils.RequiredElements(node.Name, "packageName", "packageVersion");
            while (node.Read())
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    elements.Found(node.Name);
                    switch (node.Name)
                    {
                        case "packageName": this.PackageName = node.ReadString(); break;
                        case "packageVersion": this.PackageVersion = node.ReadString(); break;
                    }
                }
            }

            elements.Validate();
            node.Close();
        }

        public static PackageUpdate FromXml(PackagePlugin plugin, XmlReader node, IContext context)
        {
            var update = new PackageUpdate(context, plugin.SetInstall, plugin.SetChainedInstall);
            update.ParseXml(node);
            return update;
        }
    }
}
