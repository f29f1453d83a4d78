using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.PackageManagement.Core;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// Package manager queries as tasks.
    /// </summary>
    internal static class PackageManagerHelper
    {
        /// <summary>
        /// The packages and all they depend on, from the installed packages (installed) or the configured feeds, plus the
        /// given feeds; EULA packages only when includeEulas.
        /// </summary>
        public static async Task<IEnumerable<PackageMetadata>> ListDependenciesAsync(IEnumerable<string> packages, IEnumerable<string> feeds, bool installed, bool includeEulas, PackageManager packageManager)
        {
            var dependencies = await Collect(packageManager, () => packageManager.ListDependencies(packages, feeds, installed));
            return dependencies.Where(package => includeEulas || package.Plugin != NIPkgPlugin.EulaXml);
        }

        public static Task<List<PackageMetadata>> GetRepoContentsAsync(string feed, PackageManager packageManager)
        {
            return Collect(packageManager, () => packageManager.GetFeedPackages(feed));
        }

        private static async Task<List<PackageMetadata>> Collect(PackageManager packageManager, Func<ClientLibraryRequest> start)
        {
            var packages = new List<PackageMetadata>();
            EventHandler<PackageMetadataEventArgs> handler = (sender, e) =>
            {
                lock (packages)
                {
                    packages.Add(e.PackageMetadata);
                }
            };
            packageManager.PackageMetadataAvailable += handler;
            try
            {
                using (var request = start())
                {
                    await Task.Run(() => request.WaitUntilRequestCompletes());
                }
            }
            finally
            {
                packageManager.PackageMetadataAvailable -= handler;
            }
            return packages;
        }
    }

    /// <summary>
    /// The feeds of packages that other sources provide: dependencies found there are resolved but not exported by this source.
    /// </summary>
    public class SourceDependenciesHandler
    {
        private readonly List<string> _paths = new List<string>();

        public void AddSourceDependencyFeed(string feedPath)
        {
            _paths.Add(feedPath);
        }

        public IEnumerable<string> GetPaths()
        {
            return _paths;
        }

        public bool IsPackageASourceDependency(PackageMetadata packageMetadata)
        {
            return packageMetadata.FeedPath != null && _paths.Contains(packageMetadata.FeedPath);
        }
    }
}
