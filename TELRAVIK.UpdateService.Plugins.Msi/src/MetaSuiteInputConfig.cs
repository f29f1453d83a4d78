using System.Collections.Generic;
using System.IO;
using System.Xml;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    /// <summary>
    /// Configuration used by the MetaSuite builder
    /// </summary>
    public class MetaSuiteBuilderConfig
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MetaSuiteBuilderConfig()
        {
            // Each config gets a fresh random GUID, so two builds never share a suite id. The
            // version is fixed at 1.0.0.
            this.SuiteId = new MetaSuiteId(System.Guid.NewGuid().ToString(), "1.0.0");
            this.Distributions = new List<MetaSuiteInputDistributionConfig>();
            this.SuiteOptions = new MetaSuiteOptions.SuiteOptions();
            this.BuildStepOptions = new MetaSuiteOptions.BuildStepOptions();
            this.InputFiles = new MetaSuiteInputFilesConfig();
            this.NiSuiteXml = new MetaSuiteConfig();
        }

        /// <summary>
        /// SuiteId
        /// </summary>
        public MetaSuiteId SuiteId { get; set; }

        /// <summary>
        /// Output folder that the final suite will reside in
        /// </summary>
        public string OutputFolder { get; set; }

        /// <summary>
        /// Collection of distributions to import
        /// </summary>
        public IList<MetaSuiteInputDistributionConfig> Distributions { get; private set; }

        /// <summary>
        /// Location to get input EULAs from
        /// </summary>
        public string LegalDepot { get; set; }

        /// <summary>
        /// Suite Options
        /// </summary>
        public MetaSuiteOptions.SuiteOptions SuiteOptions { get; set; }

        /// <summary>
        /// Build step options
        /// </summary>
        public MetaSuiteOptions.BuildStepOptions BuildStepOptions { get; set; }

        /// <summary>
        /// Input File options
        /// </summary>
        public MetaSuiteInputFilesConfig InputFiles { get; set; }

        /// <summary>
        /// Content of the actual NISuite XML that is embedded into the suite for user dialog rendering
        /// </summary>
        public MetaSuiteConfig NiSuiteXml { get; set; }

        /// <summary>
        /// Write out the xml contents based on the update config
        /// </summary>
        /// <param name="xmlWriter">The xmlWriter to write out the contents to</param>
        public void WriteXml(XmlWriter xmlWriter)
        {
            RefUtils.Validate(xmlWriter, "xmlWriter");

            // The child order is fixed: suiteId, outputFolder, the distribution elements,
            // legalDepot, suite options, build step options, inputFiles and nisuiteXml.
            xmlWriter.WriteStartElement("suiteBuilderDefinition");
            this.SuiteId.WriteXml(xmlWriter);
            xmlWriter.WriteElementString("outputFolder", this.OutputFolder);

            foreach (var dist in this.Distributions)
            {
                dist.WriteXml(xmlWriter);
            }

            // If no depot was found and no installed path was known, this is written as an empty
            // legalDepot element.
            xmlWriter.WriteElementString("legalDepot", this.LegalDepot);

            this.SuiteOptions.WriteXml(xmlWriter);
            this.BuildStepOptions.WriteXml(xmlWriter);
            this.InputFiles.WriteXml(xmlWriter);
            this.NiSuiteXml.WriteXml(xmlWriter);

            xmlWriter.WriteEndElement();
        }
    }

    /// <summary>
    /// Input file config
    /// </summary>
    public class MetaSuiteInputFilesConfig
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MetaSuiteInputFilesConfig()
        {
            // MetaUtils starts empty, so the sourcePath element is always written, even when no
            // path was set.
            this.MetaUtils = string.Empty;
        }
        /// <summary>
        /// Meta Utils input
        /// </summary>
        public string MetaUtils { get; set; }

        /// <summary>
        /// Write out the contents in xml
        /// </summary>
        public void WriteXml(XmlWriter xmlWriter)
        {
            RefUtils.Validate(xmlWriter, "xmlWriter");

            // The output is the sourcePath element nested inside metaUtils, which is nested inside
            // inputFiles.
            xmlWriter.WriteStartElement("inputFiles");
            xmlWriter.WriteStartElement("metaUtils");
            xmlWriter.WriteElementString("sourcePath", this.MetaUtils);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }
    }
}
