/*
 * Looks up a package by name through the store search API and uses the first result whose matched
 * packages include the requested version. GetPackage downloads the package from that result's
 * feeds into the output path and copies it into the download cache. GetFeeds instead turns the
 * same feeds into media feed definitions. Both methods follow the same search-and-match path, and
 * both wrap any failure in PackageFromStoreApiException, including their own not-found errors. The
 * start and end hooks do nothing, and disposal only sets a flag.
 */
using NationalInstruments.PackageManagement.Core;
using NationalInstruments.PackageManagement.Store;
using NationalInstruments.PackageManagement.UI.Shared;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// Gets a package from the Store
    /// </summary>
    public class PackageFromStoreStrategy : IPackageLocatorStrategy
    {
        /// <summary>
        /// Set by Dispose(bool) so that repeated calls do nothing further; the class holds no other
        /// state to release.
        /// </summary>
        private bool _disposed = false;

        [Obsolete]
        public IStoreRequestExecutor StoreRequestExecutor { get; set; }

        /// <summary>
        /// This is called when the IPackageLocatorStrategy being used for the export has been selected and just
        /// before export has begun; prepare necessary structures and settings
        /// </summary>
        /// <param name="exportInfo">All relevant information for the parent export in which this IPackageLocatorStrategy is serving</param>
        public Task OnGetPackagesStarted(DeploymentExportInformation exportInfo)
        {
            // There is nothing to prepare, so an already completed task lets awaiting callers
            // continue at once.
            return Task.CompletedTask;
        }

        /// <summary>
        /// This is called when the IPackageLocatorStrategy being used for the export is finished serving (unselected)
        /// by the parent due to the current export finishing, and the parent is about to dispose this instance.
        /// </summary>
        /// <param name="exportInfo">All relevant information for the parent export in which this IPackageLocatorStrategy is serving</param>
        public Task OnGetPackagesEnded(DeploymentExportInformation exportInfo)
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public async Task<string> GetPackage(PackageMetadata packageMetadata, string outputPath, DeploymentExportInformation exportInfo)
        {
            try
            {
                // The lookup refuses to run when store search is turned off or no API is
                // configured; the catch below wraps this exception like any other.
                if (exportInfo.SkipStoreSearch || exportInfo.StoreApi == null)
                {
                    throw new StoreApiNotConfiguredException(exportInfo.PackageManager);
                }

                var storeParameters = new StoreParameters { PackageName = packageMetadata.PackageName };
                // The search filters by package name only, so version matching is done on the
                // client in the loop below.
                var response = await exportInfo.StoreApi.SearchPackageAsync(storeParameters);

                if (response.TotalItems > 0)
                {
                    var potentialInstallers = response.Results;
                    foreach (var installer in potentialInstallers)
                    {
                        // The first installer whose matched packages contain the exact version
                        // wins; for example, with results A (1.0) and B (2.0) and a request for
                        // 2.0, B is chosen.
                        if (installer.MatchedPackages.Any((p) => p.Version == packageMetadata.Version))
                        {
                            // A version match with no feeds stops the whole search rather than
                            // trying later installers, so control falls through to the not-found
                            // exception.
                            if (installer.Feeds.Count == 0)
                            {
                                break;
                            }

                            var feeds = installer.Feeds.Select((feed) => feed.Path);
                            // The feed paths of the matching installer serve as the temporary feed
                            // list for the download.
                            var downloadedPackage = await DownloadPackage(packageMetadata, outputPath, exportInfo.PackageManager, feeds);
                            // The downloaded file is copied into the download cache before its
                            // path is returned to the caller.
                            DownloadCacheHelpers.CopyPackageToDownloadCache(downloadedPackage, exportInfo);
                            return downloadedPackage;
                        }
                    }
                }

                // Reached when the search returns no items, no installer matches the version, or
                // the first match has no feeds.
                throw new DeploymentFilenameNotFoundForPackageException(packageMetadata, exportInfo.PackageManager);
            }
            catch (Exception ex)
            {
                // Every exception, including those thrown above, is rethrown as
                // PackageFromStoreApiException with the original as its inner exception.
                throw new PackageFromStoreApiException(exportInfo.PackageManager, ex);
            }
        }

        /// <inheritdoc/>
        public async Task<System.Collections.Generic.List<MediaFeedDefinition>> GetFeeds(PackageMetadata packageMetadata, IFeedLocatorInformation feedLocatorInfo)
        {
            // The metadata is converted to a PackageId before delegating; the lookup that follows
            // compares only the name and the version.
            var packageId = new PackageId(packageMetadata.PackageName, packageMetadata.Version, packageMetadata.Architecture);
            return await GetFeeds(packageId, feedLocatorInfo);
        }

        /// <inheritdoc/>
        public async Task<System.Collections.Generic.List<MediaFeedDefinition>> GetFeeds(PackageId packageId, IFeedLocatorInformation feedLocatorInfo)
        {
            try
            {
                if (feedLocatorInfo.SkipStoreSearch || feedLocatorInfo.StoreApi == null)
                {
                    throw new StoreApiNotConfiguredException(feedLocatorInfo.PackageManager);
                }

                var storeParameters = new StoreParameters { PackageName = packageId.PackageName };
                var response = await feedLocatorInfo.StoreApi.SearchPackageAsync(storeParameters);

                if (response.TotalItems > 0)
                {
                    var potentialInstallers = response.Results;
                    foreach (var installer in potentialInstallers)
                    {
                        if (installer.MatchedPackages.Any(p => p.Version == packageId.Version))
                        {
                            if (installer.Feeds.Count == 0)
                            {
                                break;
                            }

                            // Each feed gets a name from GenerateUniqueFeedName so that several
                            // definitions do not collide; ToList below runs the projection once,
                            // producing one call per feed.
                            var productFeeds = installer.Feeds.Select((feed) => new MediaFeedDefinition
                            {
                                Name = feedLocatorInfo.GenerateUniqueFeedName(feed.PackageName),
                                Path = feed.Path,
                                Type = feed.FeedType
                            });

                            return productFeeds.ToList();
                        }
                    }
                }

                throw new DeploymentFilenameNotFoundForPackageException(packageId, feedLocatorInfo.PackageManager);
            }
            catch (Exception ex)
            {
                throw new PackageFromStoreApiException(feedLocatorInfo.PackageManager, ex);
            }
        }

        private async Task<string> DownloadPackage(PackageMetadata packageMetadata, string outputPath, PackageManager packageManager, System.Collections.Generic.IEnumerable<string> tempFeeds)
        {
            var packageId = new PackageId(packageMetadata.PackageName, packageMetadata.Version, packageMetadata.Architecture);
            var fileName = string.Empty;
            // A single package string is requested, and the using block disposes the request only
            // after the wait below finishes.
            using (var downloadPackageClientLibraryRequest = packageManager.DownloadPackage(new[] { packageId.PackageString }, tempFeeds, outputPath, false))
            {
                // The blocking wait runs on a thread-pool thread so the awaiting caller is not
                // blocked while the download completes.
                await Task.Run(() =>
                {
                    downloadPackageClientLibraryRequest.WaitUntilRequestCompletes();

                    var downloadedFile = downloadPackageClientLibraryRequest.GetDownloadedFilenames().ToArray();

                    if (downloadedFile.Any())
                    {
                        // Only the first downloaded filename is kept; it is assigned inside the
                        // lambda and read after the await.
                        fileName = downloadedFile.First();
                    }
                });
            }

            // An empty name means the request finished without reporting any downloaded file.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new DeploymentFilenameNotFoundForPackageException(packageMetadata, packageManager);
            }

            return fileName;
        }

        #region IDisposable
        /// <summary>
        /// Finalizes an instance of the <see cref="PackageFromStoreStrategy"/> class.
        /// </summary>
        ~PackageFromStoreStrategy()
        {
            // The finalizer passes false, marking a call that does not come from Dispose().
            Dispose(false);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            this.Dispose(true);
            // The finalizer is suppressed because disposal has already run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">
        /// if set to <c>true</c> disposing.
        /// </param>
        protected void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                this._disposed = true;
            }
        }
        #endregion IDisposable
    }
}
