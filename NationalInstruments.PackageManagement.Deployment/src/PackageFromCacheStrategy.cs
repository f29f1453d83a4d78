using NationalInstruments.PackageManagement.Core;
using NationalInstruments.PackageManagement.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// This class retrieves the package from the PackageManager Cache.
    /// </summary>
    public class PackageFromCacheStrategy : IPackageLocatorStrategy
    {
        /// <inheritdoc/>
        public Task OnGetPackagesStarted(DeploymentExportInformation exportInfo)
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task OnGetPackagesEnded(DeploymentExportInformation exportInfo)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the package from cache.
        /// </summary>
        /// <param name="packageMetadata">The package metadata.</param>
        /// <param name="outputPath">The directory where the package file is exported to.</param>
        /// <param name="exportInfo">DeploymentExportInformation with information of what packages have already been dealt with.</param>
        /// <returns>Asynchronous Task that contains the full path to the newly created file.</returns>
        public async Task<string> GetPackage(PackageMetadata packageMetadata, string outputPath, DeploymentExportInformation exportInfo)
        {
            // The file name stays empty when the cache returns no files, and that case is turned
            // into an exception below.
            var fileName = string.Empty;
            var packageId = new PackageId(packageMetadata.PackageName, packageMetadata.Version, packageMetadata.Architecture);

            try
            {
                // The package is copied from the PackageManager's cache into outputPath. Nothing
                // is downloaded, and the download cache helper is not used.
                using (var getFromCache = exportInfo.PackageManager.GetFromCache(new List<string>() { packageId.PackageString }, outputPath, NIPkgTransactionFlag.NONE, null))
                {
                    await Task.Run(() =>
                    {
                        getFromCache.WaitUntilRequestCompletes();
                        var result = getFromCache.GetDownloadedFilenames();
                        if (result.Count() > 0)
                        {
                            fileName = result.First();
                        }
                    });
                }

                if (string.IsNullOrEmpty(fileName))
                {
                    throw new DeploymentFilenameNotFoundForPackageException(packageMetadata, exportInfo.PackageManager);
                }
            }
            catch (Exception e)
            {
                throw new PackageFromInstalledCacheException(exportInfo.PackageManager, e);
            }

            return fileName;
        }

        /// <summary>
        /// Returns a list of feeds where the package exists. Not supported for this strategy.
        /// </summary>
        /// <param name="packageMetadata">The package metadata.</param>
        /// <param name="feedLocatorInfo">Object containing useful helper/tracking information for getting the feeds.</param>
        /// <returns>An asynchronous task that indicates this is not supported.</returns>
        public Task<List<MediaFeedDefinition>> GetFeeds(PackageMetadata packageMetadata, IFeedLocatorInformation feedLocatorInfo)
        {
            // This strategy cannot supply feeds. The failure is returned as a faulted task rather
            // than thrown, so it only appears when the task is awaited.
            return ThrowException(packageMetadata.PackageName, packageMetadata.Version, feedLocatorInfo.PackageManager);
        }

        /// <summary>
        /// Returns a list of feeds where the package exists. Not supported for this strategy.
        /// </summary>
        /// <param name="packageId">The package's id.</param>
        /// <param name="feedLocatorInfo">Object containing useful helper/tracking information for getting the feeds.</param>
        /// <returns>An asynchronous task that indicates this is not supported.</returns>
        public Task<List<MediaFeedDefinition>> GetFeeds(PackageId packageId, IFeedLocatorInformation feedLocatorInfo)
        {
            return ThrowException(packageId.PackageName, packageId.Version, feedLocatorInfo.PackageManager);
        }

        /// <summary>
        /// Throws PackageFromInstalledCacheException that indicates package can't be found in a feed.
        /// </summary>
        /// <param name="packageName">The package's name.</param>
        /// <param name="packageVersion">The package's version.</param>
        /// <param name="packageManager">The relevant PackageManager instance to get extended error messages from.</param>
        /// <returns>An asynchronous task that indicates package can't be found in a feed.</returns>
        private Task<List<MediaFeedDefinition>> ThrowException(string packageName, string packageVersion, PackageManager packageManager)
        {
            // The inner exception carries the package name and version, the same details as the
            // no-feeds error in the available-feed strategy.
            return Task.FromException<List<MediaFeedDefinition>>(new PackageFromInstalledCacheException(
                packageManager,
                new NIPkgException(NIPkgResult.DeploymentNoFeedsContainPackage, packageManager, new string[] { packageName, packageVersion })));
        }
    }
}
