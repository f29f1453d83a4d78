using System.IO;
using System.Xml;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    /// <summary>
    /// MetaSuite dialog configuration
    /// </summary>
    public class MetaSuiteDialogs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MetaSuiteDialogs()
        {
            // By default only the license dialog is enabled. MetaSuiteConfigCreator overrides
            // these values for both silent and interactive suites.
            this.Welcome = false;
            this.InstallationOption = false;
            this.SerialNumber = false;
            this.ProductList = false;
            this.Directory = false;
            this.UserInfo = false;
            this.License = true;
            this.NICertificate = false;
            this.WinFastStartup = false;
            this.Registration = false;
            this.ConfirmStart = false;
            this.FeatureInfo = false;
            this.End = false;
        }

        /// <summary>
        /// Does the Welcome dialog appear
        /// </summary>
        public bool Welcome { get; set; }

        /// <summary>
        /// Does the installation option dialog appear
        /// </summary>
        public bool InstallationOption { get; set; }

        /// <summary>
        /// Does the serial number dialog appear
        /// </summary>
        public bool SerialNumber { get; set; }

        /// <summary>
        /// Does the product list dialog appear
        /// </summary>
        public bool ProductList { get; set; }

        /// <summary>
        /// Does the directory dialog appear
        /// </summary>
        public bool Directory { get; set; }

        /// <summary>
        /// Does the user info dialog appear
        /// </summary>
        public bool UserInfo { get; set; }

        /// <summary>
        /// Does the license dialog appear
        /// </summary>
        public bool License { get; set; }

        /// <summary>
        /// Does the TELRAVIK certificate dialog appear
        /// </summary>
        public bool NICertificate { get; set; }

        /// <summary>
        /// Does the Win fast startup dialog appear
        /// </summary>
        public bool WinFastStartup { get; set; }

        /// <summary>
        /// Does the Registration dialog appear
        /// </summary>
        public bool Registration { get; set; }

        /// <summary>
        /// Does the confirm start dialog appear
        /// </summary>
        public bool ConfirmStart { get; set; }

        /// <summary>
        /// Does the feature info dialog appear
        /// </summary>
        public bool FeatureInfo { get; set; }

        /// <summary>
        /// Does the end dialog appear
        /// </summary>
        public bool End { get; set; }

        /// <summary>
        /// Write out the xml contents for the dialogs element
        /// </summary>
        /// <param name="xmlWriter">The xml writer to output to</param>
        public void WriteXml(XmlWriter xmlWriter)
        {
            RefUtils.Validate(xmlWriter, "xmlWriter");

            // Every dialog is written with an explicit enable attribute, so a disabled dialog is
            // still listed with enable set to false. The order of the elements is fixed.
            xmlWriter.WriteStartElement("dialogs");

            xmlWriter.WriteStartElement("dlgWelcome");
            XmlUtils.WriteAttributeValue(xmlWriter, "enable", this.Welcome);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("dlgInstallationOption");
            XmlUtils.WriteAttributeValue(xmlWriter, "enable", this.InstallationOption);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("dlgSerialNumber");
            XmlUtils.WriteAttributeValue(xmlWriter, "enable", this.SerialNumber);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("dlgProductList");
            XmlUtils.WriteAttributeValue(xmlWriter, "enable", this.ProductList);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("dlgDirectory");
            XmlUtils.WriteAttributeValue(xmlWriter, "enable", this.Directory);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("dlgUserInfo");
            XmlUtils.WriteAttributeValue(xmlWriter, "enable", this.UserInfo);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("dlgLicense");
            XmlUtils.WriteAttributeValue(xmlWriter, "enable", this.License);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("dlgNICertificate");
            XmlUtils.WriteAttributeValue(xmlWriter, "enable", this.NICertificate);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("dlgWinFastStartup");
            XmlUtils.WriteAttributeValue(xmlWriter, "enable", this.WinFastStartup);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("dlgRegistration");
            XmlUtils.WriteAttributeValue(xmlWriter, "enable", this.Registration);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("dlgConfirmStart");
            XmlUtils.WriteAttributeValue(xmlWriter, "enable", this.ConfirmStart);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("dlgFeatureInfo");
            XmlUtils.WriteAttributeValue(xmlWriter, "enable", this.FeatureInfo);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("dlgEnd");
            XmlUtils.WriteAttributeValue(xmlWriter, "enable", this.End);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }
    }
}
