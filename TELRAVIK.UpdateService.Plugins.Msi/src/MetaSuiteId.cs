using System.Xml;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    /// <summary>
    /// Configuration for the suites Id
    /// </summary>
    public class MetaSuiteId
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MetaSuiteId()
        {
        }

        /// <summary>
        /// Constructor that sets the Guid and version
        /// </summary>
        public MetaSuiteId(string guid, string version)
        {
            // The values are stored as given, with no check that the guid is a well-formed GUID.
            this.Guid = guid;
            this.Version = version;
        }

        /// <summary>
        /// Suite guid
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// Suite version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Write out the xml contents for the suite id
        /// </summary>
        public void WriteXml(XmlWriter xmlWriter)
        {
            RefUtils.Validate(xmlWriter, "xmlWriter");

            // The attribute name is the uppercase GUID, not Guid.
            xmlWriter.WriteStartElement("suiteId");
            xmlWriter.WriteAttributeString("GUID", this.Guid);
            xmlWriter.WriteAttributeString("version", this.Version);
            xmlWriter.WriteEndElement();
        }
    }
}
