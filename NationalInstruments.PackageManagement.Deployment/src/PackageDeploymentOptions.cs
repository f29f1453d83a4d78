using NationalInstruments.PackageManagement.Core;
using NationalInstruments.PackageManagement.Store;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// Used to provide more complex inputs to PackageDeployments.
    /// </summary>
    public class PackageDeploymentOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageDeploymentOptions"/> class with defaults.
        /// </summary>
        /// <param name="partialPackageManagerPackages">If true, Deployment only copies downloaded packages. If false, Deployment copies installed packages.</param>
        /// <param name="storeApiConfiguration">If non-null, allows Deployment to fetch product information from the cloud. If null, cloud queries aren't executed.</param>
        /// <param name="fileExporter">
        /// Class that knows how to export/copy/move the files. If set to null,
        /// will export installed files.
        /// </param>
        public PackageDeploymentOptions(bool partialPackageManagerPackages = false, StoreApiConfiguration storeApiConfiguration = null, IFileExportingStrategy fileExporter = null)
        {
            // The flag chooses between two sources: true exports what is in the download cache,
            // and false exports the installed packages.
            PackageManagerPackagesOutputType = partialPackageManagerPackages ? SourceOutputType.Downloaded : SourceOutputType.Installed;
            StoreApiConfiguration = storeApiConfiguration;
            // A null exporter is replaced with the installed-files exporter, so a new options
            // object always has an exporter.
            FileExporter = fileExporter ?? new InstalledFilesExporter();
        }

        /// <summary>
        /// Gets or sets whether what's in the PackageManager's download cache should be exported (true) or the installed packages should be exported (false).
        /// </summary>
        public SourceOutputType PackageManagerPackagesOutputType { get; set; }

        /// <summary>
        /// Gets or sets the class that handles exporting files.
        /// </summary>
        /// <remarks>
        /// Is never null -- defaults to Installed if not set.
        /// </remarks>
        public IFileExportingStrategy FileExporter { get; set; }

        /// <summary>
        /// Gets or sets the StoreApiConfiguration used to obtain metadata from the cloud.
        /// </summary>
        /// <remarks>
        /// Only use it to override settings defined elsewhere.
        /// By default the value is not set, but with integration can be set in the product directly
        /// (or you can set it here to override it).
        /// </remarks>
        public StoreApiConfiguration StoreApiConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the path of the directory to be used as the download cache.
        /// </summary>
        /// <remarks>
        /// If a path is set, the apply script will check the download cache with the same structure as the feeds directory.
        /// If a valid package exists in the download cache that matches the package version, it will be used and no prompt or warning will be given.
        /// If the incorrect package version is located in the download cache, the user will be prompted to download the correct version. The user may cancel the download and install with the incorrect version, at which time a warning will be given in the presentation logs.
        /// If no download cache path is set, it is expected that an internet connection exists such that our package management infrastructure will be able to download such packages if missing from the deployment media.
        /// The path may include paths absolute or relative to the current working directory, as well as %ANY_VAR%, or $(ANY_VAR), both of which are expanded by the apply script when run on the deployment media.
        /// </remarks>
        public string DownloadCacheDirectory { get; set; }
    }
}
