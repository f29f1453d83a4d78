using System.Text.RegularExpressions;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Components allow many conditions to be created that support varying TELRAVIK products and versions.
    /// Components can be based off of the guid of the item, or where the guid cannot be found element id, or file name.
    /// Components can also provide min and max version numbers which get/set from enum values in order to check against strings
    /// that are received from queries into the system in relation to the product version being updated.
    /// </summary>
    public class NotificationComponentText
    {
        /// <summary>
        /// Only set through Guid, so IdentifyingInfo is always rebuilt when the GUID changes.
        /// </summary>
        private AstGuid guid;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationComponentText"/> class.
        /// </summary>
        public NotificationComponentText()
        {
            Reset(string.Empty);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationComponentText"/> class with a specified name.
        /// </summary>
        /// <param name="name">Initial name of component.</param>
        public NotificationComponentText(string name)
        {
            Reset(name);
        }

        /// <summary>
        /// Gets or sets get/set the guid based on the string guid in the updateinfo.xml.
        /// This also parses any guid with a custom appended version information to allow for version ranges.
        /// </summary>
        public AstGuid Guid
        {
            get { return guid; }
            set
            {
                guid = value;
                // Deriving from the value keeps IdentifyingInfo in step; assigning IdentifyingInfo
                // directly afterwards breaks that link.
                IdentifyingInfo = ExtractIdentifyingInfo(value);
            }
        }

        /// <summary>
        /// Gets or sets the name, either specified as an element id or a symbol name to look up.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the minimum version of the component to allow this condition to pass.
        /// </summary>
        public string MinVersion { get; set; }

        /// <summary>
        /// Gets or sets the maximum version of the component to allow this condition to pass.
        /// </summary>
        public string MaxVersion { get; set; }

        /// <summary>
        /// Gets or sets flag to indicate whether the matches check should be an inversion of the resulting value
        /// from a match check. This allows for inverting a check that expected a component to be there to invert
        /// the expected behavior on the condition that the other checks all were successful.
        /// </summary>
        public bool Inverted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this component matches the current system.
        /// </summary>
        public bool MatchesConditions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the component matches the parent update.
        /// This flag is used to exclude components that identify the update during checks against queries.
        /// </summary>
        public bool MatchesParentUpdate { get; set; }

        /// <summary>
        /// Gets information about the current item in the Guid section.
        /// In future updateInfo.xml empty Guids are allowed,  
        /// and the name of the file may be filled in with the id then being retrieved by searching.
        /// </summary>
        public IdentifyingInfoType IdentifyingInfo { get; set; }

        /// <summary>
        /// Sets this component to a default state, with an optionally specified name.
        /// </summary>
        /// <param name="name">The name of the component.</param>
        public void Reset(string name = "")
        {
            Name = name;
            Guid = AstGuid.Empty;
            // "-1" serves as the "no bound" marker for both limits.
            MinVersion = "-1";
            MaxVersion = "-1";
            Inverted = false;
            // Overwrites the value that the Guid setter just derived from the empty GUID.
            IdentifyingInfo = new IdentifyingInfoType();
            MatchesConditions = false;
            MatchesParentUpdate = false;
        }

        /// <summary>
        /// Gets a value indicating whether the component's identifying information matches the given product ID.
        /// </summary>
        /// <param name="componentId">The product ID to check for a match.</param>
        /// <returns>
        /// true if the component's identifying information matches the specified productId; otherwise, false.
        /// </returns>
        public bool HasComponentId(AstGuid componentId)
        {
            if (Guid.Equals(componentId))
            {
                return true;
            }

            // Also matches the bare GUID part of a GUID with a version range, so a component keyed
            // "{g}1.0-2.0" matches g.
            return IdentifyingInfo != null && IdentifyingInfo.Guid != (string)null && IdentifyingInfo.Guid.Equals(componentId);
        }

        /// <summary>
        /// Extracts the structured identifying information from the AstGuid passed in.
        /// </summary>
        /// <param name="id">A GUID that was assigned from the inherited text value in the xml node.</param>
        /// <returns>The GUID, low and high partial version of the string attached to the GUID passed into the function.</returns>
        private static IdentifyingInfoType ExtractIdentifyingInfo(AstGuid id)
        {
            IdentifyingInfoType dst = new IdentifyingInfoType();
            // Expects "{guid}min-max". For example, "{abc}1.0-2.5" yields the GUID "{abc}",
            // minimum 1.0 and maximum 2.5. The first hyphen after the braces splits the range.
            Regex idRegEx = new Regex(@"(\{[^\}]*\})([^-]*)-(.*)");
            Match result = idRegEx.Match(id.ToString());

            // Without a match, all three fields stay null.
            if (result.Success)
            {
                dst.Guid = new AstGuid(result.Groups[1].Value);
                dst.VerMin = new AstVersion(result.Groups[2].Value);
                dst.VerMax = new AstVersion(result.Groups[3].Value);
            }

            return dst;
        }

          /// <summary>
        /// Identifying GUID and version range parsed from a component GUID.
        /// </summary>
        public class IdentifyingInfoType
        {
            /// <summary>
            /// Gets or sets the GUID part.
            /// </summary>
            public AstGuid Guid { get; set; }

            /// <summary>
            /// Gets or sets the lower version bound.
            /// </summary>
            public AstVersion VerMin { get; set; }

            /// <summary>
            /// Gets or sets the upper version bound.
            /// </summary>
            public AstVersion VerMax { get; set; }
        }
    }
}
