using System;
using System.IO;
using System.Xml;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    /// <summary>
    /// Used by MetaSuite builder to identify a distribution
    /// </summary>
    public class MetaSuiteInputDistributionConfig
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public MetaSuiteInputDistributionConfig()
        {
            // Dedupe defaults to false and Move to true. Both constructors must keep these
            // defaults.
            this.Dedupe = false;
            this.Move = true;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MetaSuiteInputDistributionConfig(string id, string name, string version, string path)
        {
            this.Id = id;
            this.Name = name;
            this.Version = version;
            this.Dedupe = false;
            this.Move = true;
            this.Path = path;
        }

        /// <summary>
        /// Distribution Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Distribution name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Dedupe
        /// </summary>
        public bool Dedupe { get; set; }

        /// <summary>
        /// Move
        /// </summary>
        public bool Move { get; set; }

        /// <summary>
        /// Path to the distribution locator
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Write out the xml contents based upon the update configuration
        /// </summary>
        /// <param name="xmlWriter">The xmlWriter to write out the contents to</param>
        public void WriteXml(XmlWriter xmlWriter)
        {
            RefUtils.Validate(xmlWriter, "xmlWriter");

            // The output is a single empty distribution element whose data is all in attributes.
            // XmlUtils formats the two bool attributes.
            xmlWriter.WriteStartElement("distribution");
            xmlWriter.WriteAttributeString("distId", this.Id);
            xmlWriter.WriteAttributeString("distName", this.Name);
            xmlWriter.WriteAttributeString("distVersion", this.Version);
            XmlUtils.WriteAttributeValue(xmlWriter, "dedupe", this.Dedupe);
            XmlUtils.WriteAttributeValue(xmlWriter, "move", this.Move);
            // This is the distribution locator string built by the caller, not a folder path.
            xmlWriter.WriteAttributeString("path", this.Path);
            xmlWriter.WriteEndElement();
        }
    }
}
