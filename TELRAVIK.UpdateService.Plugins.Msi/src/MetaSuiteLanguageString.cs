using System.Xml;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    /// <summary>
    /// Custom language based string
    /// </summary>
    public class MetaSuiteLanguageString
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MetaSuiteLanguageString()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MetaSuiteLanguageString(string language, string text)
        {
            this.Language = language;
            this.Text = text;
        }

        /// <summary>
        /// The string's language
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// The string's text
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Write out the contents in xml
        /// </summary>
        /// <param name="xmlWriter">The xml writer to output to</param>
        /// <param name="elementName">Name of the element to output</param>
        public void WriteXml(XmlWriter xmlWriter, string elementName)
        {
            // The caller chooses the element name, which lets the same type serve names,
            // descriptions and res files.
            RefUtils.Validate(xmlWriter, "xmlWriter");

            xmlWriter.WriteStartElement(elementName);
            xmlWriter.WriteAttributeString("language", this.Language);

            // The text is escaped as element content. A null value gives an empty element.
            xmlWriter.WriteString(this.Text);
            xmlWriter.WriteEndElement();
        }
    }
}
