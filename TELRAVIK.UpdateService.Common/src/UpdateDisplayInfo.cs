using System;
using System.Xml;

namespace TELRAVIK.UpdateService.Common
{
    [Serializable]
    public class UpdateDisplayInfo
    {
        public UpdateDisplayInfo() { }

        public UpdateDisplayInfo(string template, string baseProductName, string baseProductVersion)
        {
            Template = template;
            BaseProductName = baseProductName;
            BaseProductVersion = baseProductVersion;
        }

        public UpdateDisplayInfo(UpdateDisplayInfo displayInfo)
        {
            RefUtils.Validate(displayInfo, nameof(displayInfo));

            Template = displayInfo.Template;
            BaseProductName = displayInfo.BaseProductName;
            BaseProductVersion = displayInfo.BaseProductVersion;
        }

        /// <summary>
        /// Template to format the update name, for example "NI Platform Support Files for NI-DAQmx for {product} 8.3 f1"
        /// </summary>
        public string Template { get; set; }

        /// <summary>
        /// Format is <baseProduct name="NI LabVIEW" version="8.5.0 f1"> or any variation
        /// </summary>
        public string BaseProductName { get; set; }

        /// <summary>
        /// Format is <baseProduct name="NI LabVIEW" version="8.5.0 f1"> or any variation
        /// </summary>
        public string BaseProductVersion { get; set; }

        public static UpdateDisplayInfo FromXml(XmlReader reader)
        {
            var displayInfo = new UpdateDisplayInfo();
            displayInfo.ParseXml(reader);
            return displayInfo;
        }

        private void ParseXml(XmlReader reader)
        {
            // Moves onto the first node, which is read for the template attribute; GetAttribute
            // returns null if the attribute is absent.
            reader.Read();

            Template = reader.GetAttribute("template");

            // Reads to the end of the reader; if there are several baseProduct elements, the last
            // one wins.
            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.Element) &&
                    reader.Name.Equals("baseProduct", StringComparison.Ordinal))
                {
                    BaseProductName = reader.GetAttribute("name");
                    BaseProductVersion = reader.GetAttribute("version");
                }
            }

            // The reader is closed here, so callers cannot use it afterwards.
            reader.Close();
        }
    }
}
