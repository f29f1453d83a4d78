using System.Collections.Generic;
using System.Xml;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    /// <summary>
    /// Used by MetaSuite builder to describe the actual suite configuration
    /// </summary>
    public class MetaSuiteConfig
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MetaSuiteConfig()
        {
            // Every child object is created here, so WriteXml can dereference each of them without
            // checking for null.
            this.Distributions = new List<MetaSuiteDistribution>();
            this.Dialogs = new MetaSuiteDialogs();
            this.CustomText = new List<MetaSuiteCustomText>();
            this.VolumeInfo = new MetaSuiteVolumeInfoConfig();
            this.Localization = new MetaSuiteLocalization();
            this.Options = new MetaSuiteOptions.Options();
            this.PhoneHome = new MetaSuitePhoneHomeConfig();
            this.PersistSuiteInfoToRegistry = false;
        }

        /// <summary>
        /// All the distributions making up the suite
        /// </summary>
        public IList<MetaSuiteDistribution> Distributions { get; private set; }

        /// <summary>
        /// The dialogs
        /// </summary>
        public MetaSuiteDialogs Dialogs { get; set; }

        /// <summary>
        /// The volume info
        /// </summary>
        public MetaSuiteVolumeInfoConfig VolumeInfo { get; set; }

        /// <summary>
        /// Localization configuration
        /// </summary>
        public MetaSuiteLocalization Localization { get; set; }

        /// <summary>
        /// Custom text for the installer
        /// </summary>
        public IList<MetaSuiteCustomText> CustomText { get; private set;}

        /// <summary>
        /// Options to set
        /// </summary>
        public MetaSuiteOptions.Options Options { get; set; }

        /// <summary>
        /// Phone homfe configuration
        /// </summary>
        public MetaSuitePhoneHomeConfig PhoneHome { get; set; }

        /// <summary>
        /// Should we persist suite info to the registry?
        /// </summary>
        public bool PersistSuiteInfoToRegistry { get; set; }

        /// <summary>
        /// Write out the xml contents for the nisuite xml portion of the MetaSuite Builder
        /// </summary>
        /// <param name="xmlWriter">The xml writer to output to</param>
        public void WriteXml(XmlWriter xmlWriter)
        {
            RefUtils.Validate(xmlWriter, "xmlWriter");

            // The child order is fixed: distributions, dialogs, volume info, localization, custom
            // text, options, phone home and then the registry flag.
            xmlWriter.WriteStartElement("nisuiteXml");

            foreach (var dist in this.Distributions)
            {
                dist.WriteXml(xmlWriter);
            }

            this.Dialogs.WriteXml(xmlWriter);
            this.VolumeInfo.WriteXml(xmlWriter);
            this.Localization.WriteXml(xmlWriter);

            foreach (var text in this.CustomText)
            {
                text.WriteXml(xmlWriter);
            }

            this.Options.WriteXml(xmlWriter);
            this.PhoneHome.WriteXml(xmlWriter);

            XmlUtils.WriteElementValue(xmlWriter, "persistSuiteInfoToRegistry", this.PersistSuiteInfoToRegistry);

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Converts an TELRAVIK Update service software type to a MetaBuilderConfig distribution type
        /// </summary>
        /// <param name="type">The UpdateSoftwareType</param>
        /// <returns>The distribution type</returns>
        public static string SoftwareTypeToDistributionType(UpdateSoftwareType type)
        {
            // UpdateSoftwareType.RunTime maps to the hyphenated "Run-Time". Suite maps to an empty
            // string, and callers skip setting a type for suites. Any value not listed here falls
            // back to "Other".
            switch (type)
            {
                case UpdateSoftwareType.Ade:
                    return "ADE";
                case UpdateSoftwareType.Application:
                    return "Application";
                case UpdateSoftwareType.Module:
                    return "Module";
                case UpdateSoftwareType.Toolkit:
                    return "Toolkit";
                case UpdateSoftwareType.Driver:
                    return "Driver";
                case UpdateSoftwareType.RunTime:
                    return "Run-Time";
                case UpdateSoftwareType.Utility:
                    return "Utility";
                case UpdateSoftwareType.API:
                    return "API";
                case UpdateSoftwareType.Firmware:
                    return "Firmware";
                case UpdateSoftwareType.Reference:
                    return "Reference";
                case UpdateSoftwareType.Other:
                    return "Other";
                case UpdateSoftwareType.Suite:
                    return string.Empty;
                default:
                    return "Other";
            }
        }
    }
}
