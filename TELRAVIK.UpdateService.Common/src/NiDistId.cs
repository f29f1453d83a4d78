using System;
using System.Xml;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Defines the nidistid.xml configuration file.
    /// </summary>
    [Serializable]
    public class NiDistId
    {
        /// <summary>
        /// Creates a new instance of the NiDistId class.
        /// </summary>
        public NiDistId()
        {
            // Starts unconfigured, so Valid is false until Load finds a nidistid root.
            Reset();
        }

        /// <summary>
        /// Gets or sets the distribution GUID of the distribution.
        /// </summary>
        public AstGuid Id { get; set; }

        /// <summary>
        /// Gets or sets the metadata repository GUID of the distribution.
        /// </summary>
        public AstGuid PackageGuid { get; set; }

        /// <summary>
        /// Gets or sets a "x.y.z.wwww" version string for the distribution.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets a language code string for the distribution.
        /// </summary>
        public string Lang { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the distribution has been configured.
        /// </summary>
        public bool Configured { get; set; }

        /// <summary>
        /// Gets a value indicating whether the nidistid data is in a valid state.
        /// </summary>
        public bool Valid
        {
            // PackageGuid is not part of validity; a distribution without it still counts as
            // valid.
            get { return Configured && !AstGuid.IsNullOrEmpty(Id) && !string.IsNullOrEmpty(Version) && !string.IsNullOrEmpty(Lang); }
        }

        /// <summary>
        /// Resets the structure to a default state.
        /// </summary>
        public void Reset()
        {
            Id = AstGuid.Empty;
            PackageGuid = AstGuid.Empty;
            Version = string.Empty;
            Lang = string.Empty;
            Configured = false;
        }

        /// <summary>
        /// Loads the distribution data from the given reader and closes it.
        /// </summary>
        /// <param name="rootNode">Reader positioned before the root element.</param>
        public void Load(XmlReader rootNode)
        {
            Reset();
            if (rootNode == null)
            {
                return;
            }

            // A single Read is expected to land on the root element; a leading declaration or
            // whitespace node fails the name check and leaves the object reset.
            rootNode.Read();

            // The match is case-sensitive. On a mismatch, Configured stays false but the reader is
            // still closed.
            if (rootNode.Name.Equals("nidistid"))
            {
                Configured = true;
                Id = new AstGuid(rootNode.GetAttribute("DistributionGUID"));
                PackageGuid = new AstGuid(rootNode.GetAttribute("DistPackageGUID"));
                // A missing attribute yields null here, not the empty string set by Reset; Valid
                // treats both as invalid.
                Version = rootNode.GetAttribute("DistributionVersion");
                Lang = rootNode.GetAttribute("DistributionLanguage");
            }

            rootNode.Close();
        }
    }
}
