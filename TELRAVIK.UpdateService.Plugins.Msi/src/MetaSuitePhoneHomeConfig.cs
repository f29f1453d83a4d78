using System.Xml;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    /// <summary>
    /// MetSuite phone home configuration
    /// </summary>
    public class MetaSuitePhoneHomeConfig
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MetaSuitePhoneHomeConfig()
        {
            // By default the state is 0 and the option is not visible. The values are written as
            // child elements, not as attributes.
            this.DefaultState = 0;
            this.Visible = false;
        }

        /// <summary>
        /// Default state
        /// </summary>
        public int DefaultState { get; set; }

        /// <summary>
        /// Is the phone home option visible
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Write out the xml contents for file systems
        /// </summary>
        public void WriteXml(XmlWriter xmlWriter)
        {
            RefUtils.Validate(xmlWriter, "xmlWriter");

            xmlWriter.WriteStartElement("PhoneHome");

            XmlUtils.WriteElementValue(xmlWriter, "defaultState", this.DefaultState);
            XmlUtils.WriteElementValue(xmlWriter, "visible", this.Visible);

            xmlWriter.WriteEndElement();
        }
    }
}
