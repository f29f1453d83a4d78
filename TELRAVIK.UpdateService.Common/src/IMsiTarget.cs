namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Simplifies target abstraction amongst Update, Requirements, Version.Requirements and DependencySet
    /// </summary>
    public interface IMsiTarget
    {
        /// <summary>
        /// Product guid of the MSI we're attached to
        /// </summary>
        AstGuid UpdateProductCode { get; }

        /// <summary>
        /// Product version of the MSI we're attached to
        /// </summary>
        AstVersion UpdateProductVersion { get; }

        /// <summary>
        /// Applies range; compares UpdateVersion to VersionMin and VersionMax
        /// </summary>
        UpgradeRange UpgradeRange { get; }
    }
}
