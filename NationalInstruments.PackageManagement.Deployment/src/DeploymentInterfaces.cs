using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.PackageManagement.Core;
using NationalInstruments.PackageManagement.Store;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// What a source's output is: the packages copied onto the media (SelfContained), only the feeds that hold them
    /// (Partial), or a feed on the media pointing at them where they are (AbsolutePartial); for the package manager's
    /// own packages, downloaded from its feeds (Downloaded) or taken from the installed ones (Installed).
    /// </summary>
    public enum SourceOutputType
    {
        SelfContained,
        Partial,
        AbsolutePartial,
        Downloaded,
        Installed
    }

    /// <summary>
    /// Finds a package file or the feeds that hold a package.
    /// </summary>
    public interface IPackageLocatorStrategy
    {
        Task OnGetPackagesStarted(DeploymentExportInformation exportInfo);

        Task OnGetPackagesEnded(DeploymentExportInformation exportInfo);

        Task<string> GetPackage(PackageMetadata packageMetadata, string outputPath, DeploymentExportInformation exportInfo);

        Task<List<MediaFeedDefinition>> GetFeeds(PackageMetadata packageMetadata, IFeedLocatorInformation feedLocatorInfo);

        Task<List<MediaFeedDefinition>> GetFeeds(PackageId packageId, IFeedLocatorInformation feedLocatorInfo);
    }

    /// <summary>
    /// What a locator strategy needs to look for feeds.
    /// </summary>
    public interface IFeedLocatorInformation
    {
        PackageManager PackageManager { get; }

        StoreApi StoreApi { get; }

        bool SkipStoreSearch { get; }

        string GenerateUniqueFeedName(string baseFeedName);
    }

    /// <summary>
    /// A source that brings its own feeds into the product's media definition.
    /// </summary>
    public interface IFeedDefinitionProvider
    {
        IEnumerable<MediaFeedDefinition> GetFeedDefinitions();
    }

    /// <summary>
    /// Writes the installer's own files onto the media; each step reports its share (weight) of the overall progress.
    /// </summary>
    public interface IFileExportingStrategy
    {
        Task Initialize(DeploymentExportInformation exportInfo, double weight);

        Task ExportCommonFiles(DeploymentExportInformation exportInfo, double weight);

        Task ExportPackageManagerPackages(DeploymentExportInformation exportInfo, double weight);
    }

    internal interface IInstallerMetadata
    {
        Version Version { get; }

        Task<IEnumerable<DeployableProduct>> GetProductsListAsync(PackageManager packageManager, StoreApi storeApi, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Overall export progress, from 0 to 1.
    /// </summary>
    public class ExportProgress
    {
        public double Percentage { get; set; }

        public string Text { get; set; }
    }

    /// <summary>
    /// A package written to the media, and where.
    /// </summary>
    public class ExportedPackageEventArgs : EventArgs
    {
        public ExportedPackageEventArgs(PackageMetadata packageMetadata, string exportPath)
        {
            PackageMetadata = packageMetadata;
            ExportPath = exportPath;
        }

        public PackageMetadata PackageMetadata { get; }

        public string ExportPath { get; }
    }

    /// <summary>
    /// How to reach the store.
    /// </summary>
    public class StoreApiConfiguration
    {
        public string UserAgent { get; set; }

        public string ProxyServer { get; set; }

        public bool UsePreview { get; set; }

        public IStoreRequestExecutor StoreRequestExecutor { get; set; }

        public ServiceDefinitionFactory ServiceDefinitionFactory { get; set; }
    }

    /// <summary>
    /// The library's progress texts (English).
    /// </summary>
    internal static class LocalizedStrings
    {
        public const string ResourceLanguage = "en";
        public const string DeploymentProgress_CreatingDirectories = "Creating directories";
        public const string DeploymentProgress_CopyingInstallerFiles = "Copying the installer files";
        public const string DeploymentProgress_ExportingProducts = "Exporting products";
        public const string DeploymentProgress_ExportingProduct = "Exporting product {0}";
        public const string DeploymentProgress_CreatingFeed = "Creating feed {0}";
        public const string DeploymentProgress_AddingPackagesToFeed = "Adding packages to feed {0}";
        public const string DeploymentProgress_GeneratingSuiteDefinitionFile = "Generating the suite definition file";
    }
}
