#region Using directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using TELRAVIK.UpdateService.Common;

#endregion

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    /// <summary>
    /// Contains classes that map to and facilitate the serialization of the
    /// MetaSuite extended options XML schema.
    /// </summary>
    public static class MetaSuiteOptions
    {
        /// <summary>
        /// This class holds information about all of the suite options
        /// that can be set in an MSIBuilder's file.
        /// </summary>
        public class SuiteOptions
        {
            /// <summary>
            /// Gets or sets the number of distro tasks that should execute
            /// simultaneously when copying files into the distribution disks.
            /// </summary>
            [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Num", Justification = "Using the name as it exists in MetaSuite options.")]
            public int MultithreadedPerformanceNumDistroCopies { get; set; }

            /// <summary>
            /// Gets or sets the number of checksum tasks that should execute
            /// simultaneously when running the checksum build step.
            /// </summary>
            [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Num", Justification = "Using the name as it exists in MetaSuite options.")]
            public int MultithreadedPerformanceNumChecksums { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="SuiteOptions"/>
            /// class with the options set to their defaults.
            /// </summary>
            public SuiteOptions()
            {
                // Both counts start at one, so a default build runs checksum and distro copy tasks
                // one at a time. No range check is made here or in WriteXml, which means zero or
                // negative values are written out unchanged.
                MultithreadedPerformanceNumChecksums = 1;
                MultithreadedPerformanceNumDistroCopies = 1;
            }

            /// <summary>
            /// Writes the suite options to the specified <see cref="XmlWriter"/>.
            /// </summary>
            /// <param name="xmlWriter">
            /// The <see cref="XmlWriter"/> to which the suite options will
            /// be written.
            /// </param>
            public void WriteXml(XmlWriter xmlWriter)
            {
                // The null check runs before anything is written, so a null writer fails without
                // leaving a half-opened suiteOptions element behind.
                RefUtils.Validate(xmlWriter, "xmlWriter");

                // The two counts live in a nested multithreadedPerformance element under
                // suiteOptions rather than as attributes of suiteOptions itself.
                xmlWriter.WriteStartElement("suiteOptions");

                xmlWriter.WriteStartElement("multithreadedPerformance");
                // This writes numDistroCopies before numChecksums, which is the reverse of the
                // order the properties are declared in the class.
                XmlUtils.WriteAttributeValue(xmlWriter, "numDistroCopies", MultithreadedPerformanceNumDistroCopies);
                XmlUtils.WriteAttributeValue(xmlWriter, "numChecksums", MultithreadedPerformanceNumChecksums);
                // Each end element must match the order of the start elements above it. Moving a
                // start or end call would change the nesting that gets written.
                xmlWriter.WriteEndElement(); // </multithreadedPerformance>
                xmlWriter.WriteEndElement(); // </suiteOptions>
            }
        }

        /// <summary>
        /// This class maintains information about the options that apply to
        /// all distributions.
        /// </summary>
        public class Options
        {
            /// <summary>
            /// Gets a dictionary containing all of the properties and their
            /// values as defined in the MSI-Builder file under the "Options"
            /// menu item. These properties apply to all distributions.
            /// </summary>
            public Dictionary<string, string> Properties { get; private set; }

            /// <summary>
            /// Initializes a new instance of the
            /// <see cref="Options"/> class.
            /// </summary>
            public Options()
            {
                // The setter is private, so callers fill this dictionary in place and can never
                // replace it or set it to null. Keys are compared with the default case-sensitive
                // string comparer, so two names differing only by case are kept as separate
                // entries.
                Properties = new Dictionary<string, string>();
            }

            /// <summary>
            /// Writes the options to the specified <see cref="XmlWriter"/>.
            /// </summary>
            /// <param name="xmlWriter">
            /// The <see cref="XmlWriter"/> to which the options will
            /// be written.
            /// </param>
            /// <exception cref="System.ArgumentNullException">
            /// The specified <see cref="XmlWriter"/> is null.
            /// </exception>
            /// <exception cref="XmlException">
            /// An error occurred when attempting to write to the specified
            /// <see cref="XmlWriter"/>.
            /// </exception>
            public void WriteXml(XmlWriter xmlWriter)
            {
                // The null check runs before the options element is opened, so a failure leaves
                // the writer untouched.
                RefUtils.Validate(xmlWriter, "xmlWriter");

                xmlWriter.WriteStartElement("options");

                // Entries are written in the dictionary's enumeration order, which is not
                // guaranteed to be the order in which properties were added. An empty dictionary
                // still produces an empty options element.
                foreach (KeyValuePair<string, string> propertyWithValue in Properties)
                {
                    // Each property becomes its own propertyForAllDists element carrying name and
                    // value attributes. For example, two dictionary entries produce two sibling
                    // elements inside options.
                    xmlWriter.WriteStartElement("propertyForAllDists");
                    // A null value is not rejected here, so what gets written for a null property
                    // value depends on XmlWriter. The keys cannot be null because the dictionary
                    // rejects null keys.
                    xmlWriter.WriteAttributeString("name", propertyWithValue.Key);
                    xmlWriter.WriteAttributeString("value", propertyWithValue.Value);
                    xmlWriter.WriteEndElement(); // </propertyForAllDists>
                }

                xmlWriter.WriteEndElement(); // </options>
            }
        }

        /// <summary>
        /// This class maintains information about the options that control
        /// build steps.
        /// </summary>
        public class BuildStepOptions
        {
            #region Create CAT Report

            /// <summary>
            /// Gets or sets a value indicating whether to create
            /// a CAT report.
            /// </summary>
            [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "CAT", Justification = "Preserving 3-letter acronym")]
            public bool CreateCATReport
            {
                get;
                set;
            }

            #endregion

            #region Copy Autorun.inf

            /// <summary>
            /// Gets or sets a value indicating whether to copy
            /// autorun.inf.
            /// </summary>
            public bool CopyAutorunInf
            {
                get;
                set;
            }

            #endregion

            #region Create Checksum File

            /// <summary>
            /// Gets or sets a value indicating whether to create
            /// checksum files.
            /// </summary>
            public bool CreateChecksumFile
            {
                get;
                set;
            }

            #endregion

            #region Dedupe Products

            /// <summary>
            /// Gets or sets a value indicating whether to de-duplicate
            /// newly created products.
            /// </summary>
            public bool DedupeProducts
            {
                get;
                set;
            }

            #endregion

            #region Copy .NET Framework 4.0

            /// <summary>
            /// Gets or sets a value indicating whether to disable the
            /// copying of the .NET Framework 4.0.
            /// </summary>
            public bool DisableDotNet40Copy
            {
                get;
                set;
            }

            #endregion

            /// <summary>
            /// Initializes a new instance of the <see cref="BuildStepOptions"/>
            /// class with the build step options set to their defaults.
            /// </summary>
            public BuildStepOptions()
            {
                CreateCATReport = false;
                CopyAutorunInf = false;
                CreateChecksumFile = false;
                DedupeProducts = false;
                // This is the only build step flag that defaults to true. Because the flag is
                // phrased as a disable, the default means the .NET Framework 4.0 copy is skipped
                // unless a caller sets this to false.
                DisableDotNet40Copy = true;
            }

            /// <summary>
            /// Writes the build step options to the specified <see cref="XmlWriter"/>.
            /// </summary>
            /// <param name="xmlWriter">
            /// The <see cref="XmlWriter"/> to which the build step options will
            /// be written.
            /// </param>
            /// <exception cref="System.ArgumentNullException">
            /// The specified <see cref="XmlWriter"/> is null.
            /// </exception>
            /// <exception cref="XmlException">
            /// An error occurred when attempting to write to the specified
            /// <see cref="XmlWriter"/>.
            /// </exception>
            public void WriteXml(XmlWriter xmlWriter)
            {
                RefUtils.Validate(xmlWriter, "xmlWriter");

                // Every flag is always written, including those still at their defaults. This
                // means the output never depends on the reader's own defaults.
                xmlWriter.WriteStartElement("buildStepOptions");

                // Each step is a child element with a single enable attribute, emitted in a fixed
                // order: createCATReport, copyAutorunInf, createChecksumFile, dedupeProducts,
                // disableDotNet40Copy.
                xmlWriter.WriteStartElement("createCATReport");
                XmlUtils.WriteAttributeValue(xmlWriter, "enable", CreateCATReport);
                xmlWriter.WriteEndElement(); // </createCATReport>

                xmlWriter.WriteStartElement("copyAutorunInf");
                XmlUtils.WriteAttributeValue(xmlWriter, "enable", CopyAutorunInf);
                xmlWriter.WriteEndElement(); // </copyAutorunInf>

                xmlWriter.WriteStartElement("createChecksumFile");
                XmlUtils.WriteAttributeValue(xmlWriter, "enable", CreateChecksumFile);
                xmlWriter.WriteEndElement(); // </createChecksumFile>

                xmlWriter.WriteStartElement("dedupeProducts");
                XmlUtils.WriteAttributeValue(xmlWriter, "enable", DedupeProducts);
                xmlWriter.WriteEndElement(); // </dedupeProducts>

                // The attribute is named "enable" even though the flag is a disable. So
                // enable="true" here means the copy is turned off, which inverts the sense used by
                // the sibling elements.
                xmlWriter.WriteStartElement("disableDotNet40Copy");
                XmlUtils.WriteAttributeValue(xmlWriter, "enable", DisableDotNet40Copy);
                xmlWriter.WriteEndElement(); // </disableDotNet40Copy>

                xmlWriter.WriteEndElement(); // </buildStepOptions>
            }
        }
    }
}
