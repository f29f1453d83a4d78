using NationalInstruments.PackageManagement.Core;
using NationalInstruments.PackageManagement.Store;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// This class retrieves the package from an available feed.
    /// </summary>
    public class PackageFromAvailableStrategy : IPackageLocatorStrategy
    {
        /// <inheritdoc />
        public Task OnGetPackagesStarted(DeploymentExportInformation exportInfo)
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task OnGetPackagesEnded(DeploymentExportInformation exportInfo)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the package from available feeds.
        /// </summary>
        /// <param name="packageMetadata">The package metadata.</param>
        /// <param name="outputPath">The directory where the package file is exported to.</param>
        /// <param name="exportInfo">DeploymentExportInformation with information of what packages have already been dealt with.</param>
        /// <returns>Asynchronous Task that contains the full path to the newly created file.</returns>
        public async Task<string> GetPackage(PackageMetadata packageMetadata, string outputPath, DeploymentExportInformation exportInfo)
        {
            // The file name is filled in inside the Task.Run below. It stays empty when the
            // download reports no files.
            var fileName = string.Empty;
            try
            {
                var packageId = new PackageId(packageMetadata.PackageName, packageMetadata.Version, packageMetadata.Architecture);
                // Only one package is asked for, so only the first file name returned is used.
                using (var downloadPackageRequest = exportInfo.PackageManager.DownloadPackage(new List<string>() { packageId.PackageString }, outputPath, false, NIPkgTransactionFlag.NONE, null))
                {
                    // WaitUntilRequestCompletes blocks, so it runs on the thread pool to keep this
                    // method asynchronous.
                    await Task.Run(() =>
                    {
                        downloadPackageRequest.WaitUntilRequestCompletes();
                        var result = downloadPackageRequest.GetDownloadedFilenames();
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

                // The downloaded package is also copied into the download cache configured on
                // exportInfo.
                DownloadCacheHelpers.CopyPackageToDownloadCache(fileName, exportInfo);
            }
            catch (System.Exception ex)
            {
                throw new PackageFromAvailableFeedsException(exportInfo.PackageManager, ex);
            }

            return fileName;
        }

        /// <summary>
        /// Returns a list of feeds where the package exists.
        /// </summary>
        /// <param name="packageMetadata">The package metadata.</param>
        /// <param name="feedLocatorInfo">Object containing useful helper/tracking information for getting the feeds.</param>
        /// <returns>An asynchronous task that contains a list of feeds which have the passed in packageId.</returns>
        public async Task<List<MediaFeedDefinition>> GetFeeds(PackageMetadata packageMetadata, IFeedLocatorInformation feedLocatorInfo)
        {
            var packageId = new PackageId(packageMetadata.PackageName, packageMetadata.Version, packageMetadata.Architecture);
            var returnResult = await this.GetFeeds(packageId, feedLocatorInfo);
            return returnResult;
        }

        /// <summary>
        /// Returns a list of feeds where the package exists.
        /// </summary>
        /// <param name="packageId">The package's id.</param>
        /// <param name="feedLocatorInfo">Object containing useful helper/tracking information for getting the feeds.</param>
        /// <returns>An asynchronous task that contains a list of feeds which have the passed in packageId.</returns>
        public async Task<List<MediaFeedDefinition>> GetFeeds(PackageId packageId, IFeedLocatorInformation feedLocatorInfo)
        {
            var feeds = new List<MediaFeedDefinition>();
            try
            {
                var listForFeeds = new List<string>() { packageId.PackageString };
                // Events from other requests on the same PackageManager can arrive here. Comparing
                // by reference with the packageId passed as the request context keeps only the
                // results for this request.
                void handler(object sender, FeedConfigurationAvailableEventArgs e)
                {
                    if ((object)packageId == e.Context)
                    {
                        feeds.Add(
                            new MediaFeedDefinition
                            {
                                Name = feedLocatorInfo.GenerateUniqueFeedName(e.FeedConfiguration.Name),
                                Path = e.FeedConfiguration.Uri,
                                Type = string.Empty
                            });
                    }
                }

                // The handler is attached before the request starts, so no event is missed, and it
                // is always removed in the finally block.
                feedLocatorInfo.PackageManager.FeedConfigurationAvailable += handler;

                try
                {
                    using (var findPackageRequest = feedLocatorInfo.PackageManager.ListSourceFeedsForAvailablePackages(listForFeeds, NIPkgTransactionFlag.NONE, packageId))
                    {
                        await Task.Run(() =>
                        {
                            findPackageRequest.WaitUntilRequestCompletes();
                        });
                    }
                }
                finally
                {
                    feedLocatorInfo.PackageManager.FeedConfigurationAvailable -= handler;
                }

                // An empty result counts as a failure, so callers can rely on at least one feed
                // being returned.
                if (!feeds.Any())
                {
                    throw new NIPkgException(NIPkgResult.DeploymentNoFeedsContainPackage, feedLocatorInfo.PackageManager, new string[] { packageId.PackageName, packageId.Version });
                }
            }
            catch (System.Exception e)
            {
                throw new PackageFromAvailableFeedsException(feedLocatorInfo.PackageManager, e);
            }

            return feeds;
        }
    }
}
