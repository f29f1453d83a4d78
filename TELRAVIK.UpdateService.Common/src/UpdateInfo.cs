using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// What an update's distribution holds, from the catalog's &lt;updateInfo&gt; element:
    /// <code>
    /// &lt;updateInfo longestPath="120" distributionType="Driver"&gt;
    ///   &lt;nidistid DistributionGUID="{…}" DistPackageGUID="{…}" DistributionVersion="1.0.0" DistributionLanguage="en"/&gt;
    ///   &lt;includedProduct productCode="{…}" version="1.2" sideBySideUpgradeMin="1.0"/&gt;
    ///   &lt;primaryProduct productCode="{…}" version="1.2" verMin="1.0" verMax="1.1"/&gt;
    ///   &lt;licensedProduct package="name" version="1.2" isCore="true"/&gt;
    ///   &lt;eulaDepot version="3.0" relativePathToZip="Legal\eula.zip"/&gt;
    /// &lt;/updateInfo&gt;
    /// </code>
    /// </summary>
    [Serializable]
    public class UpdateInfo
    {
        public UpdateInfo(XmlReader reader)
        {
            NiDistId = new NiDistId();
            IncludedProducts = new List<UpdateInfoIncludedProduct>();
            PrimaryProducts = new List<UpdateInfoPrimaryProduct>();
            LicensedProducts = new List<UpdateInfoLicensedProduct>();
            DistributionType = UpdateSoftwareType.Undefined;

            reader.Read();
            LongestPath = XmlConvert.ToInt32(reader.GetAttribute("longestPath") ?? "0");
            if (Enum.TryParse(reader.GetAttribute("distributionType"), true, out UpdateSoftwareType type))
            {
                DistributionType = type;
            }

            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                switch (reader.Name)
                {
                    case "nidistid":
                        NiDistId.Load(reader.ReadSubtree());
                        break;
                    case "includedProduct":
                        IncludedProducts.Add(new UpdateInfoIncludedProduct(reader));
                        break;
                    case "primaryProduct":
                        PrimaryProducts.Add(new UpdateInfoPrimaryProduct(reader));
                        break;
                    case "licensedProduct":
                        LicensedProducts.Add(new UpdateInfoLicensedProduct(reader.GetAttribute("package"), VersionUtils.ConvertToVersion(reader.GetAttribute("version")))
                        {
                            IsCore = XmlConvert.ToBoolean(reader.GetAttribute("isCore") ?? "false")
                        });
                        break;
                    case "eulaDepot":
                        EulaDepot = new UpdateInfoEulaDepot
                        {
                            Version = VersionUtils.ConvertToVersion(reader.GetAttribute("version")),
                            RelativePathToZip = reader.GetAttribute("relativePathToZip")
                        };
                        break;
                }
            }

            reader.Close();
        }

        public NiDistId NiDistId { get; private set; }

        public IList<UpdateInfoIncludedProduct> IncludedProducts { get; private set; }

        public IList<UpdateInfoPrimaryProduct> PrimaryProducts { get; private set; }

        public IList<UpdateInfoLicensedProduct> LicensedProducts { get; private set; }

        public UpdateInfoEulaDepot EulaDepot { get; private set; }

        public UpdateSoftwareType DistributionType { get; private set; }

        /// <summary>
        /// Length of the longest relative path in the distribution (0 when not given).
        /// </summary>
        public int LongestPath { get; private set; }

        public bool IncludesProduct(AstGuid id, AstVersion version)
        {
            return IncludedProducts.Any(p => p.Id == id && (version == null || p.Version == version));
        }
    }

    /// <summary>
    /// A product that a distribution installs.
    /// </summary>
    [Serializable]
    public class UpdateInfoIncludedProduct
    {
        internal UpdateInfoIncludedProduct(XmlReader reader)
        {
            Id = new AstGuid(reader.GetAttribute("productCode"));
            Version = VersionUtils.ConvertToVersion(reader.GetAttribute("version"));
            string sideBySideMin = reader.GetAttribute("sideBySideUpgradeMin");
            HasSideBySideInfo = sideBySideMin != null;
            SideBySideUpgradeMin = string.IsNullOrEmpty(sideBySideMin) ? null : VersionUtils.ConvertToVersion(sideBySideMin);
        }

        public AstGuid Id { get; private set; }

        public AstVersion Version { get; private set; }

        public bool HasSideBySideInfo { get; private set; }

        public AstVersion SideBySideUpgradeMin { get; private set; }
    }

    /// <summary>
    /// A product the distribution upgrades, with the installed versions it upgrades.
    /// </summary>
    [Serializable]
    public class UpdateInfoPrimaryProduct : IMsiTarget
    {
        internal UpdateInfoPrimaryProduct(XmlReader reader)
        {
            UpdateProductCode = new AstGuid(reader.GetAttribute("productCode"));
            UpdateProductVersion = VersionUtils.ConvertToVersion(reader.GetAttribute("version"));
            if (reader.GetAttribute("verMin") != null || reader.GetAttribute("verMax") != null)
            {
                UpgradeRange = UpgradeRange.FromXml(reader.ReadSubtree());
            }
        }

        public AstGuid UpdateProductCode { get; private set; }

        public AstVersion UpdateProductVersion { get; private set; }

        public UpgradeRange UpgradeRange { get; private set; }
    }

    /// <summary>
    /// A licensed product (package and version) that a serial number may entitle.
    /// </summary>
    [Serializable]
    public class UpdateInfoLicensedProduct
    {
        public UpdateInfoLicensedProduct()
        {
        }

        public UpdateInfoLicensedProduct(string package, AstVersion version)
        {
            Package = package;
            Version = version;
        }

        public string Package { get; set; }

        public AstVersion Version { get; set; }

        public bool IsCore { get; set; }
    }

    /// <summary>
    /// The EULA depot a distribution carries.
    /// </summary>
    [Serializable]
    public class UpdateInfoEulaDepot
    {
        public AstVersion Version { get; set; }

        public string RelativePathToZip { get; set; }
    }

    /// <summary>
    /// A licensed product to activate with a serial number.
    /// </summary>
    public class ActivationPackage
    {
        public ActivationPackage(UpdateInfoLicensedProduct product, string serialNumber)
        {
            Product = product;
            SerialNumber = serialNumber;
        }

        public UpdateInfoLicensedProduct Product { get; private set; }

        public string SerialNumber { get; private set; }
    }
}
