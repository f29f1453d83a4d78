/*
 * Models an MSI update target read from XML: a product code, the update's own product version and
 * optional minimum and maximum version bounds. Installed versions of the product come from
 * IInstalledSoftwareInfo, filtered to those under the upper bound and cached on first read. The
 * upper bound is the configured maximum (inclusive) when the XML supplies one, otherwise the
 * update's product version (exclusive). A target whose code equals the universal query code
 * reports no installed versions and never applies to a higher version. Chaining checks compare
 * another target's code and version, or a list of criteria, against these bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TELRAVIK.UpdateService.Common;
using static TELRAVIK.UpdateService.Common.Update;
using static TELRAVIK.UpdateService.Common.XmlUtils;
using static TELRAVIK.UpdateService.Common.VersionUtils;
using static TELRAVIK.UpdateService.Common.RefUtils;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    public class MsiTarget
        : IMsiTarget
    {
        /* *************************************************************************************
         * Implementation
         */ 

        protected MsiTarget(IInstalledSoftwareInfo installedSoftwareInfo)
        {
            // Defaults to 0.0 so that, unless the XML sets a minimum, installed versions pass the
            // lower-bound test.
            UpdateMinimumVersion = new AstVersion(0, 0);
            UpdateMaximumVersion = new AstVersion();
            // While false, VersionLessThanMax ignores UpdateMaximumVersion and bounds versions
            // strictly below UpdateProductVersion instead.
            UpdateMaximumVersionConfigured = false;
            installedProductVersions = null;
            InstalledSoftwareInfo = installedSoftwareInfo;
        }

        /* *************************************************************************************
         * Public Properties
         */

        public AstGuid UpdateProductCode { get; set; }
        
        public AstVersion UpdateProductVersion { get; set; }
        
        public AstVersion UpdateMinimumVersion { get; set; }

        public AstVersion UpdateMaximumVersion { get; set; }

        public bool UpdateMaximumVersionConfigured { get; set; }

        public UpgradeRange UpgradeRange { get; set; }

        /// <summary>
        /// Null means not yet filled; once filled it is never refreshed, so later changes to the
        /// product code or bounds do not alter it.
        /// </summary>
        private List<AstVersion> installedProductVersions;
        public IEnumerable<AstVersion> InstalledProductVersions
        {
            get
            {
                if (installedProductVersions == null)
                {
                    if (IsUniversal)
                    {
                        installedProductVersions = new List<AstVersion>();
                    }
                    else
                    {
                        // Applies only the upper bound, not the minimum. Example: product version
                        // 2.0 and no configured maximum, installed 1.5 and 2.0, so only 1.5 is
                        // kept.
                        installedProductVersions = InstalledSoftwareInfo.GetInstalledProductsForCode(UpdateProductCode)
                            .Where(x => VersionLessThanMax(x.Version)).Select(x => x.Version).ToList();
                    }
                }

                return installedProductVersions;
            }
        }
        
        public bool IsUniversal => HasUpc(UpdateConstants.UniversalQueryUpc);

        private IInstalledSoftwareInfo InstalledSoftwareInfo { get; set; }

        public static MsiTarget FromXml(XmlReader xmlReader, IInstalledSoftwareInfo installedSoftwareInfo)
        {
            Validate(xmlReader, nameof(xmlReader));

            MsiTarget result = new MsiTarget(installedSoftwareInfo);

            // Records which of the two mandatory child elements appear, and required.Validate
            // checks this after the loop.
            RequiredElements required = new RequiredElements(xmlReader.Name, "updateProductCode", "updateProductVersion");

            // Reads to the end of the reader, and elements other than the four handled below are
            // passed to required.Found but otherwise ignored.
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    required.Found(xmlReader.Name);
                    switch (xmlReader.Name)
                    {
                        case "updateProductCode":
                            result.UpdateProductCode = new AstGuid(xmlReader.ReadString());
                            break;
                        case "updateProductVersion":
                            result.UpdateProductVersion = ConvertToVersion(xmlReader.ReadString());
                            break;
                        case "updateMinimumVersion":
                            result.UpdateMinimumVersion = ConvertToVersion(xmlReader.ReadString());
                            break;
                        case "updateMaximumVersion":
                            result.UpdateMaximumVersion = ConvertToVersion(xmlReader.ReadString());
                            // The presence of this element alone switches the upper bound from the
                            // exclusive product version to this inclusive value.
                            result.UpdateMaximumVersionConfigured = true;
                            break;
                    }
                }
            }
            required.Validate();
            // Closes the caller's reader, so nothing more can be read from it afterwards.
            xmlReader.Close();
            return result;
        }

        public static MsiTarget CreateForTesting(IInstalledSoftwareInfo installedSoftwareInfo)
        {
            return new MsiTarget(installedSoftwareInfo);
        }

        /// <summary>
        /// True only when at least one installed version lies under the upper bound and every one
        /// of them is below the minimum. Example: minimum 1.0 with installed 0.8 and 0.9 gives
        /// true, and adding 1.2 gives false.
        /// </summary>
        public bool AppliesToHigherVersion()
        {
            if (IsUniversal)
            {
                return false;
            }
            
            IEnumerable<AstVersion> installedProductVersions = InstalledProductVersions;
            
            if (!installedProductVersions.Any())
            {
                return false;
            }

            foreach (AstVersion version in installedProductVersions)
            {
                if (version >= UpdateMinimumVersion)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The other target can chain here when it shares this product code and its product version
        /// lies between this minimum (inclusive) and the upper bound.
        /// </summary>
        internal bool CanChainTo(MsiTarget other)
        {
            return IsATarget(other.UpdateProductCode, other.UpdateProductVersion);
        }

        internal bool IsATarget(AstGuid upc, AstVersion upv)
        {
            return HasUpc(upc) && VersionInRange(upv);
        }

        public bool HasUpc(AstGuid upc)
        {
            return UpdateProductCode.Equals(upc);
        }

        /// <summary>
        /// Returns true at the first criterion whose Id equals this product code and whose
        /// inclusive bounds contain UpdateProductVersion, where a null bound is open on that side.
        /// An empty list gives false.
        /// </summary>
        internal bool MatchesChainingCriteria(IEnumerable<ChainingCriteriaType> chainingCriteria)
        {
            foreach (ChainingCriteriaType criterion in chainingCriteria)
            {
                // Special format for an Update product match criteria.
                // UpdateProductCode is only for Updates
                if (UpdateProductCode.Equals(criterion.Id))
                {
                    if ((criterion.MinVersion == null) || (criterion.MinVersion <= UpdateProductVersion))
                    {
                        if ((criterion.MaxVersion == null) || (criterion.MaxVersion >= UpdateProductVersion))
                        {
                            return true;
                        }
                    }
                }
            } // foreach chainingCriterion node
            
            return false;
        }

        /// <summary>
        /// Example: with a configured maximum of 3.0, version 3.0 passes; with none and product
        /// version 3.0, it fails because that comparison is strict.
        /// </summary>
        private bool VersionLessThanMax(AstVersion version)
        {
            if (UpdateMaximumVersionConfigured)
            {
                return version <= UpdateMaximumVersion;
            }

            return version < UpdateProductVersion;
        }

        private bool VersionInRange(AstVersion version)
        {
            return (version >= UpdateMinimumVersion) && VersionLessThanMax(version);
        }

        public bool UpgradeVersionAlreadyOnSystem()
        {
            // Queries afresh, bypassing the cache and the upper-bound filter. A side-by-side
            // product counts only if its SxS minimum version is at or below the update's version.
            return InstalledSoftwareInfo.GetInstalledProductsForCode(UpdateProductCode).Any(x => x.Version >= UpdateProductVersion && (!x.SxS || x.SxSMinVer <= UpdateProductVersion));
        }
    }
}
