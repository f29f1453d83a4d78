using System.Xml;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    /// <summary>
    /// Used by MetaSuiteBuilder to build a distribution locator
    /// </summary>
    public class DistLocatorConfig
    {
        /// <summary>
        /// Default construtor
        /// </summary>
        public DistLocatorConfig()
        {
            // The defaults here match the other constructor. Name and Version stay null until they
            // are set.
            Approver = string.Empty;
            Contact = string.Empty;
            NpiProjectNumber = "0";
            Phase = "prerelease";
            Verified = "yes";
            VolumeInputRoot = string.Empty;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DistLocatorConfig(string name, string version, string inputRoot)
        {
            // These defaults must stay in step with the parameterless constructor.
            Approver = string.Empty;
            Contact = string.Empty;
            NpiProjectNumber = "0";
            Phase = "prerelease";
            Verified = "yes";

            Name = name;
            Version = version;
            VolumeInputRoot = inputRoot;
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Contact
        /// </summary>
        public string Contact { get; set; }

        /// <summary>
        /// Approver
        /// </summary>
        public string Approver { get; set; }

        /// <summary>
        /// NPI project number
        /// </summary>
        public string NpiProjectNumber { get; set; }

        /// <summary>
        /// Phase
        /// </summary>
        public string Phase { get; set; }

        /// <summary>
        /// Verified
        /// </summary>
        public string Verified { get; set; }

        /// <summary>
        /// The root of the filesystem on the volume
        /// </summary>
        public string VolumeInputRoot { get; set; }

        /// <summary>
        /// Write out the xml contents based upon the distribution locator
        /// </summary>
        /// <param name="xmlWriter">The xmlWriter to write out the contents to</param>
        public void WriteXml(XmlWriter xmlWriter)
        {
            // Throws before anything is written if the writer is null.
            TELRAVIK.UpdateService.Common.RefUtils.Validate(xmlWriter, "xmlWriter");

            // Produces DistributionLocator containing NPI and Distribution, with Volume/InputRoot
            // nested inside Distribution. The three WriteEndElement calls at the end close Volume,
            // Distribution and DistributionLocator, in that order.
            xmlWriter.WriteStartElement("DistributionLocator");
            // The name and version attributes may be null here. WriteAttributeString writes a null
            // value as an empty attribute.
            xmlWriter.WriteAttributeString("name", Name);
            xmlWriter.WriteAttributeString("version", Version);
            xmlWriter.WriteAttributeString("contact", Contact);
            xmlWriter.WriteAttributeString("approver", Approver);

            xmlWriter.WriteStartElement("NPI");
            xmlWriter.WriteAttributeString("projectNum", NpiProjectNumber);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Distribution");
            xmlWriter.WriteAttributeString("phase", Phase);
            xmlWriter.WriteAttributeString("verified", Verified);

            xmlWriter.WriteStartElement("Volume");
            xmlWriter.WriteElementString("InputRoot", VolumeInputRoot);
            xmlWriter.WriteEndElement();

            // This closes Distribution. The locator element is closed next, so the nesting depends
            // on this order.
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }
    }
}
