/*
 * Locates packages in a single feed that is fixed at construction. GetPackage downloads a package
 * from that feed only. GetFeeds first confirms the feed holds the package, then offers it as the
 * one feed to install from. The start and end hooks need no setup or cleanup here and complete at
 * once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.PackageManagement.Core;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// Finds packages in one feed (a folder or URL).
    /// </summary>
    public class PackageFromFeedStrategy : IPackageLocatorStrategy
    {
        private readonly string _feedPath;

        public PackageFromFeedStrategy(string feedPath)
        {
            _feedPath = feedPath;
        }

        public Task OnGetPackagesStarted(DeploymentExportInformation exportInfo)
        {
            return Task.CompletedTask;
        }

        public Task OnGetPackagesEnded(DeploymentExportInformation exportInfo)
        {
            return Task.CompletedTask;
        }

        public async Task<string> GetPackage(PackageMetadata packageMetadata, string outputPath, DeploymentExportInformation exportInfo)
        {
            var packageId = new PackageId(packageMetadata.PackageName, packageMetadata.Version, packageMetadata.Architecture);
            using (var request = exportInfo.PackageManager.DownloadPackage(new[] { packageId.PackageString }, new[] { _feedPath }, outputPath, false))
            {
                // The wait on the request runs on a worker thread, and only the first downloaded
                // file name is kept. An empty list of names gives null, which becomes a deployment
                // exception naming the package.
                var fileName = await Task.Run(() => request.GetDownloadedFilenames().FirstOrDefault());
                return fileName ?? throw new DeploymentFilenameNotFoundForPackageException(packageMetadata, exportInfo.PackageManager);
            }
        }

        public Task<List<MediaFeedDefinition>> GetFeeds(PackageMetadata packageMetadata, IFeedLocatorInformation feedLocatorInfo)
        {
            return GetFeeds(new PackageId(packageMetadata.PackageName, packageMetadata.Version, packageMetadata.Architecture), feedLocatorInfo);
        }

        public async Task<List<MediaFeedDefinition>> GetFeeds(PackageId packageId, IFeedLocatorInformation feedLocatorInfo)
        {
            var contents = await PackageManagerHelper.GetRepoContentsAsync(_feedPath, feedLocatorInfo.PackageManager);
            // The match compares name and version only, so a package of another architecture in
            // the feed still passes. Without a match, the exception carries the package name and
            // version.
            if (!contents.Any(package => package.PackageName == packageId.PackageName && package.Version == packageId.Version))
            {
                throw new NIPkgException(NIPkgResult.DeploymentNoFeedsContainPackage, feedLocatorInfo.PackageManager, new[] { packageId.PackageName, packageId.Version });
            }
            // The feed's name comes from GenerateUniqueFeedName on the package name, its path is
            // the fixed feed path, and Type is left empty.
            return new List<MediaFeedDefinition>
            {
                new MediaFeedDefinition { Name = feedLocatorInfo.GenerateUniqueFeedName(packageId.PackageName), Path = _feedPath, Type = string.Empty }
            };
        }
    }
}
