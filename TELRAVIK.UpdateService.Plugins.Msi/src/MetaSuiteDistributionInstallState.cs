using System.Xml;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    /// <summary>
    /// Configuration for setting a distributions default InstallState
    /// </summary>
    public class MetaSuiteDistributionInstallState
    {
        /// <summary>
        /// Default constructor
        /// </summary>
		public MetaSuiteDistributionInstallState()
        {
            // Default is the initial state. MetaSuiteConfigCreator switches it to Custom when
            // installs are customizable.
            this.Value = InstallState.Default;
            this.OverwriteEntitlement = true;
        }

        /// <summary>
        /// Install states
        /// </summary>
        public enum InstallState
        {
            /// <summary>
            /// Custom
            /// </summary>
            Custom,

            /// <summary>
            /// Default
            /// </summary>
            Default,

            /// <summary>
            /// NoInstall
            /// </summary>
            NoInstall,
        }

        /// <summary>
        /// Value
        /// </summary>
        public InstallState Value { get; set; }

        /// <summary>
        /// Overwrite entitlments
        /// </summary>
        public bool OverwriteEntitlement { get; set; }

        /// <summary>
        /// Write out the xml contents for the file system configuration
        /// </summary>
        /// <param name="xmlWriter">The xml writer to output to</param>
        public void WriteXml(XmlWriter xmlWriter)
        {
            RefUtils.Validate(xmlWriter, "xmlWriter");

            xmlWriter.WriteStartElement("defaultInstallState");
            XmlUtils.WriteAttributeValue(xmlWriter, "overwriteEntitlement", this.OverwriteEntitlement);

            // The "G" format writes the enum member name, for example "Custom". Renaming a member
            // changes the output.
            xmlWriter.WriteString(this.Value.ToString("G"));
            xmlWriter.WriteEndElement();
        }
    }
}
