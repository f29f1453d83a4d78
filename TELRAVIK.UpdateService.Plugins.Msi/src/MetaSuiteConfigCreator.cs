using System.Collections.Generic;
using System.Xml;

using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    /// <summary>
    /// This class is designed to convert a subset of the Update Service update info data structures into input for the MetaSuite Builder.
    /// The MetaSuite Builder is used to generate Windows Installer MSI-based embedded installers.
    /// </summary>
    public class MetaSuiteConfigCreator
    {
        /// <summary>
        /// The MetaSuite Builder configuration
        /// </summary>
        public MetaSuiteBuilderConfig Config { get; private set; }
        
        // What languages are available
        private static string[] metaSuiteLanguages = new string[] { "0007", "0009", "0012", "0017", "0018", "2052" };

        /// <summary>
        /// Construct a MetaSuiteConfigCreator
        /// </summary>
        /// <param name="updates">List of Update Service updates for which to create MetaSuite input</param>
        /// <param name="outputFolder">Path of the folder that will contain the output of the MetaSuite Builder</param>
        /// <param name="volumeLabel">The label of the output MSI suite</param>
        /// <param name="interactive">Determines whether the suite installer is interactive or silent by default</param>
        /// <param name="engine">Host engine, used for log and report</param>
        /// <param name="eulaDepotFinder">Used to locate the EULA depot in the updates</param>
        public MetaSuiteConfigCreator(IEnumerable<MsiUpdate> updates, string outputFolder, string volumeLabel, bool interactive, IUpdateEngine engine, EulaDepotFinder eulaDepotFinder)
        {
            // Both engine and eulaDepotFinder are required. Null or missing updates are treated as
            // an empty list.
            RefUtils.Validate(engine, "engine");
            RefUtils.Validate(eulaDepotFinder, "eulaDepotFinder");

            this.Config = new MetaSuiteBuilderConfig();

            this.Config.OutputFolder = outputFolder;
            this.Config.NiSuiteXml.VolumeInfo.VolumeLabel = volumeLabel;

            // This property records the builder version in the suite that is produced.
            this.Config.NiSuiteXml.Options.Properties.Add("NIUPDATESERVICEBUILTSUITE", engine.Context.UpdateServiceVersionLong.ToString());

            foreach (MsiUpdate update in RefUtils.EmptyIfNull(updates))
            {
                Record.LogInfo(engine.Logger, "      Adding update to suite config: {0}", update.NameForLogging);

                // Set up the dist locator
                var distributionLocatorString = update.CreateDistributionLocator();

                // Set up the dist locator config
                var updateVersion = new AstVersion(update.DistributionVersion);
                // The distribution version is normalized through AstVersion before it is written
                // to the builder input.
                this.Config.Distributions.Add(new MetaSuiteInputDistributionConfig(update.Id, update.ExtractedFolderName, updateVersion.ToString(), distributionLocatorString));

                // Now we update the distribution section of the TELRAVIK Suite XML file
                var isOptional = update.InstallCustomizationAllowed && update.InstallCustomizationEnabled;
                // The optional flag becomes the install state. A value of true gives Custom and
                // false gives Default.
                var suiteDistribution = CreateDistribution(update, isOptional);
                this.Config.NiSuiteXml.Distributions.Add(suiteDistribution);

                if (update.EulaDepot != null)
                {
                    // Each update's depot competes for the best version. The path of the winning
                    // depot is resolved after the loop.
                    eulaDepotFinder.FindEulaDepot(update.UncompressLocation, update.EulaDepot);
                }
            }
            
            // In silent mode, only the License, NICertificate, FeatureInfo and End dialogs remain
            // enabled.
            this.Config.NiSuiteXml.Dialogs.Welcome = interactive;
            this.Config.NiSuiteXml.Dialogs.Directory = interactive;
            this.Config.NiSuiteXml.Dialogs.ProductList = interactive;
            this.Config.NiSuiteXml.Dialogs.License = true;
            this.Config.NiSuiteXml.Dialogs.NICertificate = true;
            this.Config.NiSuiteXml.Dialogs.WinFastStartup = interactive;
            this.Config.NiSuiteXml.Dialogs.ConfirmStart = interactive;
            this.Config.NiSuiteXml.Dialogs.FeatureInfo = true;
            this.Config.NiSuiteXml.Dialogs.End = true;

            // Get MetaUtils install path for input files
            var metaUtilsLatest = new LaunchConditionEvaluationMsi(engine.Context);
            this.Config.InputFiles.MetaUtils = metaUtilsLatest.MsiPath;

            // Add the window label based upon the engine's update service
            var windowTitle = new MetaSuiteCustomTextString(engine.ResourceUtils.UpdateServiceName, "STR_GLOBAL_WINDOWTITLE");
            // Both custom strings use the same service name, one as the window title and one as
            // the welcome text.
            var windowTitle2 = new MetaSuiteCustomTextString(engine.ResourceUtils.UpdateServiceName, "STR_INIT_WELCOME");

            // Every language in the table is declared as supported and gets the same two custom
            // strings. CreateDistribution also uses this list, so each distribution gets one name
            // and one description per language.
            foreach (var language in metaSuiteLanguages)
            {
                this.Config.NiSuiteXml.Localization.SupportedLanguages.Add(language);
                var customText = new MetaSuiteCustomText(language);
                customText.Strings.Add(windowTitle);
                customText.Strings.Add(windowTitle2);

                this.Config.NiSuiteXml.CustomText.Add(customText);
            }

            // This must run after the update loop so that every depot has already been considered.
            // It may extract a zip to disk.
            this.Config.LegalDepot = eulaDepotFinder.FindEulaDepot();
        }

        /// <summary>
        /// Dump the MetaSuite configuration to an StringWriter. The StringWriter can be 
        /// subsequently wrapped in a StringReader to supply the internal MetaSuite data.
        /// </summary>
        /// <param name="xmlWriter">Empty <see cref="XmlWriter">XmlWriter</see></param>
        public void WriteXml(XmlWriter xmlWriter)
        {
            this.Config.WriteXml(xmlWriter);
        }

        /// <summary>
        /// The "interactive" parameter here receives the isOptional flag, not the suite's
        /// interactive setting.
        /// </summary>
        private static MetaSuiteDistribution CreateDistribution(MsiUpdate update, bool interactive)
        {
            var dist = new MetaSuiteDistribution();

            dist.Id = update.Id;
            dist.InputRoot = update.LocationInSuite;

            // Suite updates get no distribution type. SoftwareTypeToDistributionType would return
            // an empty string for them.
            if (update.SoftwareType != UpdateSoftwareType.Suite)
            {
                dist.DistributionType = MetaSuiteConfig.SoftwareTypeToDistributionType(update.SoftwareType);
            }

            foreach (var language in metaSuiteLanguages)
            {
                dist.Names.Add(new MetaSuiteLanguageString(language, update.DisplayName));
                dist.Descriptions.Add(new MetaSuiteLanguageString(language, update.Description));
            }

            if (interactive)
            {
                dist.InstallState.Value = MetaSuiteDistributionInstallState.InstallState.Custom;
            }
            else
            {
                dist.InstallState.Value = MetaSuiteDistributionInstallState.InstallState.Default;
            }

            return dist;
        }
    }
}
