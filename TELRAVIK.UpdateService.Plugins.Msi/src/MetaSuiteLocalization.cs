/*
 * Collects the localization settings for the suite builder and writes them as one localization
 * element. Callers fill the three lists through their getters, since the setters are private, and
 * may set ForceLanguage. WriteXml then emits the children in a fixed order: supported languages,
 * the optional forced language, standard res files, then custom res files.
 */
using System.Collections.Generic;
using System.Xml;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    /// <summary>
    /// Localization configuration for the MetaSuite builder
    /// </summary>
    public class MetaSuiteLocalization
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MetaSuiteLocalization()
        {
            // The lists start empty rather than null, so WriteXml can loop over them without
            // checks. An unfilled list writes no child elements.
            this.SupportedLanguages = new List<string>();
            this.ForceLanguage = string.Empty;
            this.StandardResFiles = new List<MetaSuiteLanguageString>();
            this.CustomResFiles = new List<MetaSuiteLanguageString>();
        }

        /// <summary>
        /// Supoprted languages
        /// </summary>
        public IList<string> SupportedLanguages { get; private set; }

        /// <summary>
        /// Force language
        /// </summary>
        public string ForceLanguage { get; set; }

        /// <summary>
        /// Standard res files
        /// </summary>
        public IList<MetaSuiteLanguageString> StandardResFiles { get; private set; }

        /// <summary>
        /// Custom res files
        /// </summary>
        public IList<MetaSuiteLanguageString> CustomResFiles { get; private set; }

        /// <summary>
        /// Write out the contents to xml
        /// </summary>
        public void WriteXml(XmlWriter xmlWriter)
        {
            RefUtils.Validate(xmlWriter, "xmlWriter");

            xmlWriter.WriteStartElement("localization");

            foreach (var lang in this.SupportedLanguages)
            {
                xmlWriter.WriteElementString("supportedLanguage", lang);
            }

            // Both null and the empty default skip this element, so forceLanguage appears only
            // when a value was set.
            if (!string.IsNullOrEmpty(this.ForceLanguage))
            {
                xmlWriter.WriteElementString("forceLanguage", this.ForceLanguage);
            }

            foreach (var res in this.StandardResFiles)
            {
                // Each entry becomes a standardResFile element with a language attribute and its
                // Text as content. The custom list below reuses the same writer under a different
                // element name.
                res.WriteXml(xmlWriter, "standardResFile");
            }

            foreach (var res in this.CustomResFiles)
            {
                res.WriteXml(xmlWriter, "customResFile");
            }

            xmlWriter.WriteEndElement();
        }
    }
}
