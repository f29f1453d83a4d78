/*
 * Recognizes an online installer by running it to unpack into a new temporary folder, then lists
 * its products from the store. GetMetadata waits for that process, then needs uri.dat there to
 * yield a store installer GUID through ProtocolUriParser and Install.exe to yield an assembly
 * version. The folder is deleted when the extractor is disposed, so only the path, version and
 * GUID are kept. GetProductsListAsync searches the store for that GUID, keeps items whose download
 * installers match it exactly, and builds products from each item, expanding suites into their
 * contents.
 */
using NationalInstruments.PackageManagement.Core;
using NationalInstruments.PackageManagement.Store;
using NationalInstruments.PackageManagement.Store.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// Contains metadata for an installer (offline media) that is online.
    /// </summary>
    internal class OnlineInstallerMetadata : IInstallerMetadata
    {
        /// <summary>
        /// Store installer GUID read from uri.dat; it is both the search text sent to the store and
        /// the exact key matched against installer Guid values.
        /// </summary>
        private readonly string _storeInstallerGuid;

        public OnlineInstallerMetadata(string installerPath, Version version, string storeInstallerGuid)
        {
            InstallerPath = installerPath;
            Version = version;
            _storeInstallerGuid = storeInstallerGuid;
        }

        /// <summary>
        /// Path to the installer file.
        /// </summary>
        public string InstallerPath { get; }

        /// <summary>
        /// Version of the installer.
        /// </summary>
        public Version Version { get; }

        /// <summary>
        /// Gets metadata for an installer.
        /// </summary>
        /// <param name="installerPath">Path to the installer file.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>Metadata for an installer, or <c>null</c> if the provided file is not an installer.</returns>
        public static async Task<OnlineInstallerMetadata> GetMetadata(string installerPath, CancellationToken cancellationToken)
        {
            using (var extractor = new OnlineInstallerExtractor(installerPath))
            {
                // The result is true whenever the process exits, whatever its exit code, so the
                // file checks below are what decide validity.
                var result = await extractor.ExtractInstaller(cancellationToken);
                string storeInstallerGuid;
                Version installerVersion;
                if (result && IsValidOnlineInstaller(extractor.InstallerExtractionPath, out installerVersion,
                    out storeInstallerGuid))
                {
                    return new OnlineInstallerMetadata(installerPath, installerVersion, storeInstallerGuid);
                }
                return null;
            }
        }

        /// <summary>
        /// The PackageManager argument is not used. Suite items add one product per distinct suite
        /// entry; other items add one product built from their newest update.
        /// </summary>
        public async Task<IEnumerable<DeployableProduct>> GetProductsListAsync(PackageManager unused, StoreApi store, CancellationToken cancellationToken)
        {
            var deployableProducts = new List<DeployableProduct>();
            var storeItems = await GetStoreItems(store, _storeInstallerGuid, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            foreach (var storeItem in storeItems)
            {
                if (storeItem.IsSuite)
                {
                    deployableProducts.AddRange(DynamicProductCreator.CreateForSuite(storeItem, _storeInstallerGuid));
                }
                else
                {
                    // CreateForNonSuite returns null for an item without updates, and that value
                    // is added as it is.
                    deployableProducts.Add(DynamicProductCreator.CreateForNonSuite(storeItem, _storeInstallerGuid));
                }
            }

            return deployableProducts;
        }

        private static bool IsValidOnlineInstaller(string installerExtractionPath, out Version installerVersion, out string storeInstallerGuid)
        {
            installerVersion = null;
            storeInstallerGuid = null;

            var installerExecutable = Path.Combine(installerExtractionPath, InstallerExecutableName);
            var uriFile = Path.Combine(installerExtractionPath, UriFileName);

            // The GUID is read first; the version is read only if uri.dat was parsed.
            return TryGetStoreInstallerGuid(uriFile, out storeInstallerGuid) && TryGetInstallerVersion(installerExecutable, out installerVersion);
        }

        private static bool TryGetStoreInstallerGuid(string uriFile, out string storeInstallerGuid)
        {
            storeInstallerGuid = null;
            // A missing uri.dat or any exception from the parser reports false with a null GUID.
            try
            {
                var uri = File.ReadAllText(uriFile);
                var parsed = new ProtocolUriParser(uri);
                storeInstallerGuid = parsed.StoreInstallerGuid;
            }
            catch
            {
                return false;
            }

            return true;
        }

        private static bool TryGetInstallerVersion(string installerPath, out Version installerVersion)
        {
            installerVersion = null;

            try
            {
                // GetAssemblyName throws for a missing file or a non-assembly; either case reports
                // false with a null version.
                installerVersion = AssemblyName.GetAssemblyName(installerPath).Version;
            }
            catch
            {
                return false;
            }

            return true;
        }

        private async Task<List<StoreItem>> GetStoreItems(StoreApi store, string storeInstallerGuid,
            CancellationToken cancellationToken)
        {
            // The query wraps the trimmed GUID in asterisks, e.g. "*abc*", so search hits are only
            // candidates that the loop below confirms one by one.
            var parameters = new StoreParameters()
            {
                SearchParameters = new StoreParameters.StoreSearchParameters(),
                Query =
                    string.Format(CultureInfo.InvariantCulture, "*{0}*", storeInstallerGuid.Trim())
            };
            // The store calls take no token, so cancellation is checked after each call returns.
            var storeItemsResponse = await store.GetItemsAsync(parameters);
            cancellationToken.ThrowIfCancellationRequested();

            var storeItems = new List<StoreItem>();

            foreach (var storeItem in storeItemsResponse.Results)
            {
                var itemConfigurationParameters = new StoreParameters {ItemId = storeItem.Id};
                // Each search hit is fetched again by Id to get the full item with its
                // DownloadItems.
                var storeItemConfiguration = await store.GetItemAsync(itemConfigurationParameters);
                cancellationToken.ThrowIfCancellationRequested();

                var storeItemConfigurationDownloads = storeItemConfiguration.DownloadItems;
                // The null-conditional with == true treats a missing DownloadItems list as no
                // match; the GUID comparison is exact and case-sensitive.
                if (storeItemConfigurationDownloads?.Any(
                    item =>
                        item.Installers.Any(
                            installer => installer.Guid == storeInstallerGuid)) == true)
                {
                    storeItems.Add(storeItemConfiguration);
                }
            }
            return storeItems;
        }

        /// <summary>
        /// Owns a per-instance temporary folder named by a new Guid; disposing it removes that
        /// folder and everything the installer unpacked there.
        /// </summary>
        private sealed class OnlineInstallerExtractor : IDisposable
        {
            private string _installerExtractionPath;
            private string _installerPath;

            public OnlineInstallerExtractor(string installerPath)
            {
                _installerPath = installerPath;
                _installerExtractionPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            }

            public string InstallerExtractionPath => _installerExtractionPath;

            public Task<bool> ExtractInstaller(CancellationToken cancellationToken)
            {
                // The extraction folder is quoted after /t:, so a temp path with spaces stays one
                // argument.
                var startInfo = new ProcessStartInfo
                {
                    FileName = _installerPath,
                    Arguments = "/q /c /t:\"" + _installerExtractionPath + "\""
                };

                var tcs = new TaskCompletionSource<bool>();
                var process = Process.Start(startInfo);
                // Exited is raised only when this is set.
                process.EnableRaisingEvents = true;
                // On cancellation the task is marked canceled and a still-running installer is
                // killed; the TrySet calls let whichever of exit or cancellation comes first
                // decide the outcome.
                var registration =
                    cancellationToken.Register(() =>
                    {
                        tcs.TrySetCanceled(cancellationToken);
                        if (!process.HasExited)
                        {
                            process.Kill();
                        }
                    });
                // EnableRaisingEvents is set before this handler is attached, so an early exit is
                // also checked after the subscription.
                process.Exited += (sender, args) =>
                {
                    // Disposing the registration after exit keeps a later cancellation from acting
                    // on a finished process.
                    tcs.TrySetResult(true);
                    registration.Dispose();
                };
                if (process.HasExited)
                {
                    tcs.TrySetResult(true);
                    registration.Dispose();
                }

                return tcs.Task;
            }

            public void Dispose()
            {
                try
                {
                    // Recursive delete; failures, such as the folder never having been created,
                    // are ignored so disposal does not throw.
                    Directory.Delete(_installerExtractionPath, true);
                }
                catch
                {
                }
            }
        }

        private static class DynamicProductCreator
        {
            public static IEnumerable<DynamicProduct> CreateForSuite(StoreItem storeItem, string storeInstallerGuid)
            {
                // For items from GetStoreItems, First always finds a match, because only items
                // holding an installer with this GUID were kept.
                var installer = storeItem.DownloadItems.SelectMany(item => item.Installers).First(candidate => candidate.Guid == storeInstallerGuid);
                // Distinct drops repeated entries as judged by DynamicProduct's equality.
                return installer.SuiteContents.Select(content => CreateDynamicProduct(content)).Distinct();
            }

            public static DynamicProduct CreateForNonSuite(StoreItem storeItem, string storeInstallerGuid)
            {
                // Finds the download item holding this GUID, then the installer within it; the
                // product takes its version from the newest update, not from the store item.
                var installerVersions = storeItem.DownloadItems.First(item => item.Installers.Any(candidate => candidate.Guid == storeInstallerGuid)).Installers;
                var installer = installerVersions.First(candidate => candidate.Guid == storeInstallerGuid);
                var update = GetLatestUpdate(installer.Updates);
                if (update == null)
                {
                    return null;
                }

                // The package is found through the installer's repository paths.
                var packageSource = new FeedPackageSource(
                    new PackageId(update.PackageName, update.PackageVersion, update.Architecture),
                    installer.Repositories.Select(repo => repo.Path));
                return new DynamicProduct(storeItem.Name, storeItem.ShortDescription, update.UpdateVersion,
                    packageSource);
            }

            private static DynamicProduct CreateDynamicProduct(StoreItemSuiteContent content)
            {
                var packageSource = new FeedPackageSource(
                    new PackageId(content.PackageName, content.PackageVersion, content.Architecture),
                    content.Feeds.Select(feed => feed.Path));
                // Suite entries take their version from DownloadItemVersion.
                return new DynamicProduct(content.Name, content.ShortDescription, content.DownloadItemVersion,
                    packageSource);
            }

            private static StoreItemUpdate GetLatestUpdate(List<StoreItemUpdate> updates)
            {
                // Updates are possible null, in which case there are no updates available for this product.
                if (updates == null)
                {
                    // A null return tells CreateForNonSuite to produce no product.
                    return null;
                }

                // Sorting a copy leaves the caller's Updates list in its order; Version compares
                // numerically, so "1.10" sorts after "1.2" where a string compare would not, and a
                // string that is not a valid version throws.
                var sortedUpdates = new List<StoreItemUpdate>(updates);
                // Sort in ascending order.
                sortedUpdates.Sort((x, y) => new Version(x.UpdateVersion).CompareTo(new Version(y.UpdateVersion)));
                // LastOrDefault takes the highest version, or null for an empty list.
                return sortedUpdates.LastOrDefault();
            }
        }

        /// <summary>
        /// Both names are relative to the extraction folder root, unlike the offline layout under
        /// bin.
        /// </summary>
        private static readonly string UriFileName = "uri.dat";
        private static readonly string InstallerExecutableName = "Install.exe";
    }
}
