/*
 * Defines where a product's packages come from when media are exported. A source names its output
 * type and main package, exports its packages, and records what it provided so those packages can
 * be listed in the media definition. Self-contained sources try each locator strategy in turn for
 * every package, either to copy it into the pool or to find the feeds that hold it. They can also
 * write an absolute-partial feed whose index points at the packages where they already are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.PackageManagement.Core;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// Where a product's packages come from.
    /// </summary>
    public abstract class DeploymentSource
    {
        protected DeploymentSource()
        {
        }

        /// <summary>
        /// The packages the last export provided.
        /// </summary>
        protected List<PackageMetadata> ProvidedPackages { get; } = new List<PackageMetadata>();

        /// <summary>
        /// Kept only for compatibility; nothing here reads it.
        /// </summary>
        [Obsolete]
        internal virtual StoreApiConfiguration StoreApiConfiguration { get; set; }

        public abstract SourceOutputType OutputType { get; }

        public abstract PackageId GetMainPackage();

        /// <summary>
        /// Exports the source's packages; maps each package to its file on the media, or to "" when no file is written.
        /// </summary>
        internal abstract Task<Dictionary<PackageMetadata, string>> Export(DeploymentExportInformation exportInfo);

        public IEnumerable<MediaPackageDefinition> GetPackages()
        {
            return ProvidedPackages.Select(package => new MediaPackageDefinition
            {
                PackageName = package.PackageName,
                PackageVersion = package.Version,
                Architecture = package.Architecture
            });
        }
    }

    /// <summary>
    /// A source whose packages are copied into the media's pool, found through its locator strategies in order
    /// (without any: the package cache, the configured feeds, then the store).
    /// </summary>
    public abstract class SelfContainedSource : DeploymentSource
    {
        public List<IPackageLocatorStrategy> PackageLocatorStrategies { get; } = new List<IPackageLocatorStrategy>();

        public override SourceOutputType OutputType => SourceOutputType.SelfContained;

        /// <summary>
        /// Without configured strategies, a new default list is built on each read: cache, then
        /// available feeds, then the store.
        /// </summary>
        private IEnumerable<IPackageLocatorStrategy> Strategies => PackageLocatorStrategies.Any()
            ? PackageLocatorStrategies
            : new IPackageLocatorStrategy[] { new PackageFromCacheStrategy(), new PackageFromAvailableStrategy(), new PackageFromStoreStrategy() };

        protected async Task ExportPackagesToPool(IEnumerable<PackageMetadata> packages, Dictionary<PackageMetadata, string> exportedPackages, object exportedPackagesLock, DeploymentExportInformation exportInfo)
        {
            // One snapshot of the strategies is taken, so the same instances are started, used for
            // every package and ended; reading Strategies again could give new default instances.
            var strategies = Strategies.ToList();
            foreach (var strategy in strategies)
            {
                await strategy.OnGetPackagesStarted(exportInfo);
            }
            // All packages are exported concurrently, which is why writes to exportedPackages are
            // guarded by exportedPackagesLock.
            var exportTask = Task.WhenAll(packages.Select(package => ExportPackageToPool(package, exportedPackages, exportedPackagesLock, exportInfo, strategies)));
            try
            {
                await exportTask;
            }
            catch when (exportTask.Exception != null)
            {
                // Awaiting surfaces only the first failure, so the task's AggregateException is
                // rethrown to report every package that failed.
                throw exportTask.Exception;
            }
            finally
            {
                // Each strategy is ended even when an export failed.
                foreach (var strategy in strategies)
                {
                    await strategy.OnGetPackagesEnded(exportInfo);
                }
            }
        }

        /// <summary>
        /// Uses the strategies without calling OnGetPackagesStarted or OnGetPackagesEnded on them.
        /// </summary>
        protected Task ExportPackageToPool(PackageMetadata package, Dictionary<PackageMetadata, string> exportedPackages, object exportedPackagesLock, DeploymentExportInformation exportInfo)
        {
            return ExportPackageToPool(package, exportedPackages, exportedPackagesLock, exportInfo, Strategies);
        }

        private async Task ExportPackageToPool(PackageMetadata package, Dictionary<PackageMetadata, string> exportedPackages, object exportedPackagesLock, DeploymentExportInformation exportInfo, IEnumerable<IPackageLocatorStrategy> strategies)
        {
            var errors = new List<Exception>();
            foreach (var strategy in strategies)
            {
                try
                {
                    // The first strategy that returns a path wins, and the later ones are not
                    // tried.
                    var path = await strategy.GetPackage(package, exportInfo.PoolDir, exportInfo);
                    lock (exportedPackagesLock)
                    {
                        exportedPackages[package] = path;
                    }
                    return;
                }
                catch (Exception e)
                {
                    // A strategy's failure is recorded, and the next strategy is tried.
                    errors.Add(e);
                }
            }
            // When no strategy succeeds, the not-found exception comes first, followed by each
            // strategy's error in strategy order.
            throw new AggregateException(new[] { new DeploymentFilenameNotFoundForPackageException(package, exportInfo.PackageManager) }.Concat(errors));
        }

        /// <summary>
        /// The feeds that hold the packages, from the first strategy that finds feeds for each.
        /// </summary>
        protected async Task<List<MediaFeedDefinition>> GetPackagesFeeds(IEnumerable<PackageMetadata> packages, DeploymentExportInformation exportInfo)
        {
            var feeds = new List<MediaFeedDefinition>();
            foreach (var package in packages)
            {
                var errors = new List<Exception>();
                List<MediaFeedDefinition> found = null;
                foreach (var strategy in Strategies)
                {
                    try
                    {
                        found = await strategy.GetFeeds(package, exportInfo);
                        // The first strategy that returns without throwing ends the search for
                        // this package, even if it found no feeds.
                        break;
                    }
                    catch (Exception e)
                    {
                        errors.Add(e);
                    }
                }
                if (found == null)
                {
                    throw new AggregateException(new[] { new DeploymentFilenameNotFoundForPackageException(package, exportInfo.PackageManager) }.Concat(errors));
                }
                // Feeds whose path, ignoring case, is already in the list are skipped, so packages
                // sharing a feed add it once.
                feeds.AddRange(found.Where(feed => !feeds.Any(known => string.Equals(known.Path, feed.Path, StringComparison.OrdinalIgnoreCase))));
            }
            return feeds;
        }

        /// <summary>
        /// Writes a feed on the media (feeds/&lt;main package&gt;-absolute) whose index points at the packages in the feeds that hold them.
        /// </summary>
        protected async Task<MediaFeedDefinition> GenerateAbsolutePartialFeed(IEnumerable<PackageMetadata> packages, DeploymentExportInformation exportInfo)
        {
            // Example: a main package "foo" gives "foo-absolute" after name validation, or
            // "foo-absolute-2" if that name is already taken in this export.
            var name = exportInfo.GenerateUniqueFeedName(GetMainPackage().PackageName + "-absolute");
            var feedPath = System.IO.Path.Combine(exportInfo.FeedsDir, name);
            var files = new List<string>();
            foreach (var package in packages)
            {
                // An installed package has no feed path: its file is taken from the first feed the strategies find for it.
                var packageFeed = package.FeedPath ?? (await GetPackagesFeeds(new[] { package }, exportInfo)).First().Path;
                // Each entry is the package's file name, taken from its Filename attribute, joined
                // to the feed that holds it, so the new index refers to files in those feeds
                // rather than on the media.
                files.Add(System.IO.Path.Combine(packageFeed, package.GetAttribute("Filename", System.Globalization.CultureInfo.InvariantCulture)));
            }
            // The feed has to exist before packages can be added. Each request is waited on a pool
            // thread so the caller's async flow is not blocked.
            using (var request = exportInfo.PackageManager.CreateFeed(feedPath, NIPkgTransactionFlag.Default))
            {
                await Task.Run(() => request.WaitUntilRequestCompletes());
            }
            using (var request = exportInfo.PackageManager.AddPackagesToFeed(feedPath, files, NIPkgTransactionFlag.Default))
            {
                await Task.Run(() => request.WaitUntilRequestCompletes());
            }
            // The path is stored relative to the output folder in the form the suite file uses;
            // the feed's type is left empty.
            return new MediaFeedDefinition { Name = name, Path = Helpers.ToSuiteFileFeedRelativeFormat(feedPath, exportInfo.OutputDir), Type = string.Empty };
        }
    }
}
