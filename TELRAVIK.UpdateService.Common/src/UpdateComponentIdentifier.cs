/*
 * Holds an immutable identifier for one update component: its type, its id converted to an
 * AstGuid, its version both converted through VersionUtils and kept as the raw string, and a
 * language.
 */
using System;

namespace TELRAVIK.UpdateService.Common
{
    public class UpdateComponentIdentifier
    {
        public enum UpdateComponentType
        {
            Product,
            Distribution,
            Package,
            /// <summary>
            /// These aliases share values with Distribution and Product, so they compare equal, and
            /// Enum.ToString may return either name.
            /// </summary>
            DistributionUpdate = Distribution,
            ProductUpdate = Product,
        }

        public UpdateComponentIdentifier(UpdateComponentType type, string id, string version)
            : this(type, id, version, string.Empty) { }

        public UpdateComponentIdentifier(UpdateComponentType type, string id, string version, string lang)
        {
            ComponentType = type;
            Id = new AstGuid(id);
            Version = VersionUtils.ConvertToVersion(version, false);
            VersionRaw = version;
            Lang = lang;
        }

        public UpdateComponentType ComponentType { get; }
        public AstGuid Id { get; }
        public AstVersion Version { get; }
        public string VersionRaw { get; }
        public string Lang { get; }
    }
}
