using System;
using System.Xml;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// The installed versions an update may upgrade. In a catalog:
    /// &lt;upgradeRange verMin="1.0" verMax="2.0"/&gt; (either bound optional, both inclusive) or
    /// &lt;upgradeRange disabled="true"/&gt;.
    /// </summary>
    [Serializable]
    public class UpgradeRange
    {
        public bool Disabled { get; private set; }

        public AstVersion VersionMin { get; private set; }

        public AstVersion VersionMax { get; private set; }

        public static UpgradeRange FromXml(XmlReader reader)
        {
            reader.Read();
            var range = new UpgradeRange
            {
                Disabled = XmlConvert.ToBoolean(reader.GetAttribute("disabled") ?? "false"),
                VersionMin = VersionUtils.ConvertToVersion(reader.GetAttribute("verMin"), false),
                VersionMax = reader.GetAttribute("verMax") == null ? AstVersion.MaxValue : VersionUtils.ConvertToVersion(reader.GetAttribute("verMax"))
            };
            reader.Close();
            return range;
        }

        /// <summary>
        /// A disabled range holds no version.
        /// </summary>
        public bool IsVersionInRange(AstVersion version)
        {
            return !Disabled && version != null && version >= VersionMin && version <= VersionMax;
        }
    }
}
