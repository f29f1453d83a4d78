/*
 * Serializes one distribution as a "distribution" XML element. The id goes in an attribute and
 * inputRoot and distributionType become child elements. Each name and description entry then
 * writes itself, followed by the install state's own XML, before the element closes. The
 * constructor creates the lists and install state that WriteXml iterates over and calls.
 */
using System.Collections.Generic;
using System.Xml;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    public class MetaSuiteDistribution
    {
        public MetaSuiteDistribution()
        {
            // Names and Descriptions have private setters, so callers add to these lists rather
            // than replace them, and an empty list writes no elements.
            Names = new List<MetaSuiteLanguageString>();
            Descriptions = new List<MetaSuiteLanguageString>();

            InstallState = new MetaSuiteDistributionInstallState();
        }

        public string Id { get; set; }

        public string InputRoot { get; set; }

        public string DistributionType { get; set; }

        public IList<MetaSuiteLanguageString> Names { get; private set; }

        public IList<MetaSuiteLanguageString> Descriptions { get; private set; }

        public MetaSuiteDistributionInstallState InstallState { get; set; }

        public void WriteXml(XmlWriter xmlWriter)
        {
            RefUtils.Validate(xmlWriter, "xmlWriter");

            xmlWriter.WriteStartElement("distribution");
            xmlWriter.WriteAttributeString("id", Id);

            xmlWriter.WriteElementString("inputRoot", InputRoot);
            xmlWriter.WriteElementString("distributionType", DistributionType);

            // Every name is written before any description, in list order, so the output groups
            // entries by kind rather than by language.
            foreach (MetaSuiteLanguageString metaSuiteLanguageName in Names)
            {
                metaSuiteLanguageName.WriteXml(xmlWriter, "name");
            }

            foreach (MetaSuiteLanguageString metaSuiteLanguageDescription in Descriptions)
            {
                metaSuiteLanguageDescription.WriteXml(xmlWriter, "description");
            }

            InstallState.WriteXml(xmlWriter);

            xmlWriter.WriteEndElement();
        }
    }
}
