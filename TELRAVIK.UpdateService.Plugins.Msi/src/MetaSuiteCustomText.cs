using System.Collections.Generic;
using System.Xml;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    /// <summary>
    /// Represents used by the MetaSuiteBuilder to set custom text for a specific language
    /// </summary>
    public class MetaSuiteCustomText
    {
        /// <summary>
        /// Default construtor
        /// </summary>
        public MetaSuiteCustomText()
        {
            this.Strings = new List<MetaSuiteCustomTextString>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MetaSuiteCustomText(string language)
        {
            this.Strings = new List<MetaSuiteCustomTextString>();
            this.Language = language;
        }

        /// <summary>
        /// Default collections of Strings
        /// </summary>
        public IList<MetaSuiteCustomTextString> Strings { get; private set; }

        /// <summary>
        /// Language
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Write out the xml contents based upon the custom text
        /// </summary>
        /// <param name="xmlWriter">The xmlWriter to write out the contents to</param>
        public void WriteXml(XmlWriter xmlWriter)
        {
            // The output is a customText element with a language attribute and one string child
            // per entry, written in list order.
            RefUtils.Validate(xmlWriter, "xmlWriter");

            xmlWriter.WriteStartElement("customText");
            // A null Language, which the parameterless constructor leaves, is written as an empty
            // attribute.
            xmlWriter.WriteAttributeString("language", this.Language);

            foreach (var str in this.Strings)
            {
                str.WriteXml(xmlWriter);
            }

            xmlWriter.WriteEndElement();
        }
    }

    /// <summary>
    /// Used to set text for a given item
    /// </summary>
    public class MetaSuiteCustomTextString
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MetaSuiteCustomTextString(string text, string item)
        {
            this.Text = text;
            this.Item = item;
        }

        /// <summary>
        /// The item
        /// </summary>
        public string Item { get; set; }

        /// <summary>
        /// The text
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Write out the xml contents based upon the custom text string
        /// </summary>
        /// <param name="xmlWriter">Xml writer</param>
        public void WriteXml(XmlWriter xmlWriter)
        {
            // The output is a string element with an item attribute, and Text as its content.
            RefUtils.Validate(xmlWriter, "xmlWriter");

            xmlWriter.WriteStartElement("string");
            xmlWriter.WriteAttributeString("item", this.Item);

            // WriteString escapes markup characters, and a null Text produces an empty element.
            xmlWriter.WriteString(this.Text);
            xmlWriter.WriteEndElement();
        }
    }
}
