/*
 * Turns deployment failures into package-manager exceptions. Each exception type passes a fixed
 * NIPkgResult code, the package manager, the text arguments for the message and any inner
 * exceptions to NIPkgException. The store and feed lookup failures wrap one underlying exception
 * and pass no message arguments.
 */
using System;
using NationalInstruments.PackageManagement.Core;

namespace NationalInstruments.PackageManagement.Deployment
{
    public class DeploymentProductSourceExportFailedException : NIPkgException
    {
        /// <summary>
        /// The message arguments are, in order, the product's name and the string of the source's
        /// main package. Every failure passed in is kept as an inner exception.
        /// </summary>
        public DeploymentProductSourceExportFailedException(MediaProductDefinition product, DeploymentSource source, PackageManager packageManager, params Exception[] innerExceptions)
            : base(NIPkgResult.DeploymentProductSourceExportFailed, packageManager, new[] { product.Name, source.GetMainPackage().PackageString }, innerExceptions)
        {
        }
    }

    public class DeploymentFilenameNotFoundForPackageException : NIPkgException
    {
        /// <summary>
        /// Builds a PackageId from the metadata's name, version and architecture, so both
        /// constructors give the same message argument.
        /// </summary>
        public DeploymentFilenameNotFoundForPackageException(PackageMetadata packageMetadata, PackageManager packageManager)
            : this(new PackageId(packageMetadata.PackageName, packageMetadata.Version, packageMetadata.Architecture), packageManager)
        {
        }

        public DeploymentFilenameNotFoundForPackageException(PackageId packageId, PackageManager packageManager)
            : base(NIPkgResult.DeploymentFilenameNotFoundForPackage, packageManager, new[] { packageId.PackageString })
        {
        }
    }

    public class PackageFromAvailableFeedsException : NIPkgException
    {
        /// <summary>
        /// Carries no message arguments; the underlying failure of the available-feeds lookup is
        /// the only detail kept.
        /// </summary>
        public PackageFromAvailableFeedsException(PackageManager packageManager, Exception innerException)
            : base(NIPkgResult.PackageFromAvailableFeedsFailed, packageManager, null, innerException)
        {
        }
    }

    public class PackageFromInstalledCacheException : NIPkgException
    {
        public PackageFromInstalledCacheException(PackageManager packageManager, Exception innerException)
            : base(NIPkgResult.PackageFromInstalledCacheFailed, packageManager, null, innerException)
        {
        }
    }

    public class PackageFromStoreApiException : NIPkgException
    {
        public PackageFromStoreApiException(PackageManager packageManager, Exception innerException)
            : base(NIPkgResult.PackageFromStoreApiFailed, packageManager, null, innerException)
        {
        }
    }

    public class StoreApiNotConfiguredException : NIPkgException
    {
        /// <summary>
        /// Carries neither message arguments nor an inner exception.
        /// </summary>
        public StoreApiNotConfiguredException(PackageManager packageManager)
            : base(NIPkgResult.StoreApiNotConfigured, packageManager)
        {
        }
    }
}
