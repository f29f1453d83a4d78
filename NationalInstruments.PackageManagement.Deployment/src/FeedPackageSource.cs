/*
 * A source whose packages come from one or more existing feeds. Each feed path gets its own feed
 * locator strategy in the same order. Export first lists the contents of every feed in turn and
 * fails if the feeds together hold nothing. It then exports every listed package in parallel into
 * one dictionary guarded by a shared lock.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.PackageManagement.Core;

namespace NationalInstruments.PackageManagement.Deployment
{
    public class FeedPackageSource : SelfContainedSource
    {
        private readonly PackageId _mainPackage;
        private readonly List<string> _feedPaths = new List<string>();

        public FeedPackageSource(PackageId mainPackage, string feedPath)
        {
            _mainPackage = mainPackage;

            _feedPaths.Add(feedPath);
            PackageLocatorStrategies.Add(new PackageFromFeedStrategy(feedPath));
        }

        public FeedPackageSource(PackageId mainPackage, IEnumerable<string> feedPaths)
        {
            _mainPackage = mainPackage;
            _feedPaths.AddRange(feedPaths);
            PackageLocatorStrategies.AddRange(feedPaths.Select(feed => new PackageFromFeedStrategy(feed)));
        }

        /// <summary>
        /// First throws if the list of feed paths is empty, which the enumerable constructor
        /// allows.
        /// </summary>
        [System.Obsolete("Use FeedPaths")]
        public string FeedPath => _feedPaths.First();

        public IEnumerable<string> FeedPaths => _feedPaths;

        public override PackageId GetMainPackage() => _mainPackage;

        internal override async Task<Dictionary<PackageMetadata, string>> Export(DeploymentExportInformation exportInfo)
        {
            // Cleared first so that a repeated Export does not keep packages from an earlier
            // listing.
            ProvidedPackages.Clear();
            var providedPackages = new List<PackageMetadata>();
            foreach (var _feedPath in _feedPaths)
            {
                providedPackages.AddRange(await PackageManagerHelper.GetRepoContentsAsync(_feedPath, exportInfo.PackageManager));
            }
            // Only a total of zero packages across all feeds fails; the message lists every feed
            // joined with ", ".
            if (!providedPackages.Any())
            {
                throw new NIPkgException(NIPkgResult.InconsistentDependencyFeed, exportInfo.PackageManager, new[] { string.Join(", ", _feedPaths) });
            }
            ProvidedPackages.AddRange(providedPackages);

            exportInfo.CancellationToken.ThrowIfCancellationRequested();

            // in parallel, export all source package
            var exportedPackages = new Dictionary<PackageMetadata, string>();
            // ExportPackageToPool calls run at the same time and all write into exportedPackages,
            // so they share this lock object.
            var exportedPackagesLock = new object();
            var exportPackagesTask = Task.WhenAll(providedPackages.Select(dependency => ExportPackageToPool(dependency, exportedPackages, exportedPackagesLock, exportInfo)));

            // Awaiting a WhenAll task rethrows only its first failure; the catch rethrows the
            // task's own AggregateException so that every package error reaches the caller.
            try
            {
                await exportPackagesTask;
            }
            catch
            {
                // We need the AggregateException thrown from WhenAll to contain all the errors
                if (exportPackagesTask.Exception != null)
                {
                    throw exportPackagesTask.Exception;
                }
                throw;
            }

            return exportedPackages;
        }
    }
}
