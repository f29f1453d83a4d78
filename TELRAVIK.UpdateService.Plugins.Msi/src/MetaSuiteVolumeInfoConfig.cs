/*
 * Writes a "volumeInfo" element holding a single volume. VolumeLabel is used twice in it: as the
 * volumeLabel child and as the diskPrompt text.
 */
using System;
using System.Xml;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    public class MetaSuiteVolumeInfoConfig
    {
        public MetaSuiteVolumeInfoConfig()
        {
            VolumeLabel = String.Empty;
        }

        public MetaSuiteVolumeInfoConfig(string volumeLabel)
        {
            VolumeLabel = volumeLabel;
        }

        public string VolumeLabel { get; set; }

        public void WriteXml(XmlWriter xmlWriter)
        {
            RefUtils.Validate(xmlWriter, "xmlWriter");

            xmlWriter.WriteStartElement("volumeInfo");

            xmlWriter.WriteStartElement("volume");
            // The index is fixed at "1", so each call writes exactly one volume entry.
            xmlWriter.WriteAttributeString("index", "1");

            xmlWriter.WriteElementString("volumeLabel", VolumeLabel);
            xmlWriter.WriteStartElement("diskPrompt");
            xmlWriter.WriteAttributeString("language", "0009");
            // The prompt repeats the label text under a fixed language attribute.
            xmlWriter.WriteString(VolumeLabel);
            xmlWriter.WriteEndElement();

            // This closes "volume", and the next end closes "volumeInfo", in reverse of their
            // starts.
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }
    }
}
