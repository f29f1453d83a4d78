/*
 * Builds throwaway package feeds under a temp root through the package-manager library, then
 * drives PackageDeployment exports, store-link parsing, the package locator strategies and the
 * download-cache helpers against them. The constructor lays out the state folder, creates the
 * PackageManager, builds both feeds through Feed and writes the Feeds file. It must run in that
 * order, because Feed needs the manager. xUnit builds a new instance for each test, so every test
 * starts from fresh feeds and an empty state, and Dispose removes the whole root afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.PackageManagement.Core;
using NationalInstruments.PackageManagement.Deployment;
using NationalInstruments.PackageManagement.Store;
using NationalInstruments.PackageManagement.UI.Shared;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The deployment library (013) on feeds made here, with the package-manager stand-in's state in a temp folder:
    /// a source feed (Alpha needs beta) and a configured feed (gamma needs delta and a EULA),
    /// exported as a partial source: only its EULA goes into the pool.
    /// </summary>
    public class DeploymentTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form gives each instance its own root, so parallel or repeated runs never
        /// share files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "deploy-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The folder handed to PackageManager; its Feeds and Installed files decide which feeds
        /// are configured and which packages count as installed.
        /// </summary>
        private readonly string state;
        private readonly string source;
        /// <summary>
        /// The one manager used both to build the feeds and by every deployment the tests create.
        /// </summary>
        private readonly PackageManager pm;

        public DeploymentTests()
        {
            state = Path.Combine(root, "state");
            // Creating Installer/bin also creates Installer, so both copy targets below exist.
            Directory.CreateDirectory(Path.Combine(state, "Installer", "bin"));
            // The assembly file is copied to Installer/Install.exe and Installer/bin/Install.exe;
            // the exported media later holds an Install.exe at its root and in bin, and
            // ProductsReadBackFromOfflineMediaExportAgain reads the root one back.
            foreach (var exe in new[] { "Install.exe", Path.Combine("bin", "Install.exe") })
            {
                File.Copy(typeof(PackageManager).Assembly.Location, Path.Combine(state, "Installer", exe));
            }
            // Must be created before the Feed calls below, which use pm.
            pm = new PackageManager(state);
            // The source feed is never written to the Feeds file, so its packages can only be
            // reached through its path.
            source = Feed("Source", "Package: Alpha\nVersion: 1.0\nArchitecture: all\nDepends: beta", "Package: beta\nVersion: 1.0\nArchitecture: all");
            // gamma-eula carries Plugin: eulaxml; it is the one package the export reports through
            // EulaExported and the one a partial export copies into the pool.
            var available = Feed("available", "Package: gamma\nVersion: 2.0\nArchitecture: all\nDepends: delta (>= 1.0), gamma-eula",
                "Package: delta\nVersion: 1.0\nArchitecture: all", "Package: gamma-eula\nVersion: 1.0\nArchitecture: all\nPlugin: eulaxml");
            // Only the available feed is configured, under the name "available".
            File.WriteAllText(Path.Combine(state, "Feeds"), "Name: available\nUri: " + available + "\n");
        }

        public void Dispose() => Directory.Delete(root, true);

        private string Feed(string name, params string[] stanzas)
        {
            var dir = Path.Combine(root, name);
            Directory.CreateDirectory(dir);
            // Substring(9) drops the 9 characters of "Package: " from each stanza's first line, so
            // "Package: gamma-eula" becomes gamma-eula.nipkg.
            var files = stanzas.Select(stanza => Path.Combine(dir, stanza.Split('\n')[0].Substring(9) + ".nipkg")).ToList();
            // IndexOf maps each path back to its stanza, which works because every package name
            // here is distinct. Each file starts with its stanza, which is why the locator test
            // can expect the text "Package: beta" at the start.
            files.ForEach(file => File.WriteAllText(file, stanzas[files.IndexOf(file)] + "\n\npayload"));
            // The feed must exist before packages can be added. Each request is waited on, so the
            // Packages index is written before the constructor goes on.
            pm.CreateFeed(dir, NIPkgTransactionFlag.Default).WaitUntilRequestCompletes();
            pm.AddPackagesToFeed(dir, files, NIPkgTransactionFlag.Default).WaitUntilRequestCompletes();
            return dir;
        }

        /// <summary>
        /// The download cache is kept under root, so Dispose also removes everything the export
        /// caches.
        /// </summary>
        private PackageDeployment Deployment() =>
            new PackageDeployment(pm, new PackageDeploymentOptions { DownloadCacheDirectory = Path.Combine(root, "cache") }) { Name = "Suite" };

        /// <summary>
        /// File names only, in ordinal order, so they can be compared with fixed arrays whatever
        /// order the file system lists them in.
        /// </summary>
        private static string[] Files(string dir) => Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray();

        /// <summary>
        /// Exports Alpha as a whole feed source taken from the source folder, and gamma as a
        /// partial source whose dependencies are resolved from the configured feeds. A second
        /// export into the same folder must fail with IOException, which shows that export only
        /// writes into an empty folder.
        /// </summary>
        private async Task<string> ExportTwoProducts(List<string> eulas = null)
        {
            var outputDir = Path.Combine(root, "media");
            using (var deployment = Deployment())
            {
                // The null-conditional lets callers that pass no list ignore the event.
                deployment.EulaExported += (sender, e) => eulas?.Add(e.PackageMetadata.PackageName);
                deployment.AddProduct(new SelfContainedProduct("Alpha Product", "first", "1", new FeedPackageSource(new PackageId("Alpha", "1.0", "all"), source)));
                deployment.AddProduct(new SelfContainedProduct("Gamma Product", "second", "2",
                    new PackageDependenciesSource(new PackageId("gamma", "2.0", "all"), SourceOutputType.Partial) { AvailableDependencies = true }));
                await deployment.Export(outputDir, null, CancellationToken.None);
                await Assert.ThrowsAsync<IOException>(() => deployment.Export(outputDir, null, CancellationToken.None));
            }
            return outputDir;
        }

        [Fact]
        public async Task ExportWritesMediaOfTwoProductsOnlyIntoAnEmptyFolder()
        {
            var eulas = new List<string>();
            var media = await ExportTwoProducts(eulas);

            // Alpha and beta come from the whole feed source, but from gamma's partial source only
            // gamma-eula reaches the pool. gamma and delta stay out of it.
            Assert.Equal(new[] { "Alpha.nipkg", "beta.nipkg", "gamma-eula.nipkg" }, Files(Path.Combine(media, "pool")));
            Assert.Equal(new[] { "Install.exe", "suite.dat" }, Files(Path.Combine(media, "bin")));
            Assert.True(File.Exists(Path.Combine(media, "feeds", "Alpha", "Packages")));
            // The gamma feed reaches the pool two levels up, from media/feeds/gamma.
            Assert.Contains("Filename: ../../pool/gamma-eula.nipkg", File.ReadAllText(Path.Combine(media, "feeds", "gamma", "Packages")));
            Assert.Equal(new[] { "gamma-eula" }, eulas);
        }

        [Fact]
        public async Task ProductsReadBackFromOfflineMediaExportAgain()
        {
            var media = await ExportTwoProducts();
            using (var deployment = Deployment())
            {
                // Products are read back through the Install.exe at the media root.
                var products = (await deployment.GetDeployableProductsFromInstaller(Path.Combine(media, "Install.exe"), CancellationToken.None)).ToList();
                Assert.Equal(new[] { "Alpha Product", "Gamma Product" }, products.Select(p => p.ProductDefinition.Name));

                deployment.AddProducts(products);
                await deployment.Export(Path.Combine(root, "again"), null, CancellationToken.None);
                // The second pool holds five files, two more than the three written by the first
                // export.
                Assert.Equal(5, Files(Path.Combine(root, "again", "pool")).Length);
            }
        }

        [Fact]
        public async Task AbsolutePartialOfInstalledPackagesPointsAtTheFeedThatHoldsThem()
        {
            // Copying the available feed's index as Installed marks gamma, delta and gamma-eula as
            // installed.
            File.Copy(Path.Combine(root, "available", "Packages"), Path.Combine(state, "Installed"));
            var media = Path.Combine(root, "media");
            using (var deployment = Deployment())
            {
                deployment.AddProduct(new SelfContainedProduct("Gamma Product", "second", "2", new PackageDependenciesSource(new PackageId("gamma", "2.0", "all"), SourceOutputType.AbsolutePartial)));
                await deployment.Export(media, null, CancellationToken.None);
            }

            Assert.Equal(new[] { "gamma-eula.nipkg" }, Files(Path.Combine(media, "pool")));
            // The path climbs from media/feeds/gamma-absolute through feeds and media to root,
            // then into the available feed: ../../../available/delta.nipkg.
            Assert.Contains("Filename: ../../../available/delta.nipkg", File.ReadAllText(Path.Combine(media, "feeds", "gamma-absolute", "Packages")));
        }

        [Fact]
        public async Task PartialProductOfAMainPackageTakesOnlyFeedsFromItsSources()
        {
            var alpha = new PackageId("Alpha", "1.0", "all");
            var product = new PartialProduct("Alpha Product", "first", "1", alpha, new[] { new PartialSource(alpha, source) });
            // This adds a whole feed source for the main package to a product that already has a
            // partial source for it; the export must reject that combination.
            product.AddSource(new FeedPackageSource(alpha, source));
            using (var deployment = Deployment())
            {
                deployment.AddProduct(product);
                var error = await Assert.ThrowsAsync<AggregateException>(() => deployment.Export(Path.Combine(root, "media"), null, CancellationToken.None));
                // Flatten unwraps nested aggregates, so the NIPkgException is found however deeply
                // the export wrapped it.
                Assert.Contains(NIPkgResult.MainFeedSourceExportFailed, error.Flatten().InnerExceptions.OfType<NIPkgException>().Select(e => e.Error));
            }
        }

        /// <summary>
        /// The last row shows that a non-numeric item id is still parsed into StoreItemID but makes
        /// the link invalid.
        /// </summary>
        [Theory]
        [InlineData("nipkg://store/v1/items", ProtocolController.SearchStoreItem, null, null, true)]
        [InlineData("nipkg://store/v1/item/1234/", ProtocolController.DisplayStoreItem, "1234", null, true)]
        [InlineData("nipkg://store/v1/install-item/6c2e3a1f-2b1d-4a8e-9f00-1a2b3c4d5e6f", ProtocolController.InstallStoreMajorVersion, null, "6c2e3a1f-2b1d-4a8e-9f00-1a2b3c4d5e6f", true)]
        [InlineData("nipkg://store/v1/item/abc", ProtocolController.DisplayStoreItem, "abc", null, false)]
        public void StoreLinksParse(string link, ProtocolController controller, string itemId, string installerGuid, bool valid)
        {
            var parsed = new ProtocolUriParser(link);
            Assert.Equal(controller, parsed.Controller);
            Assert.Equal(itemId, parsed.StoreItemID);
            Assert.Equal(installerGuid, parsed.StoreInstallerGuid);
            Assert.Equal(valid, parsed.IsValid);
        }

        [Theory]
        [InlineData("cache")]
        [InlineData("store")]
        public async Task LocatorStrategiesFindAPackage(string strategyName)
        {
            // Gathers the metadata the manager raises while listing the source feed; beta is
            // picked out of it below.
            var beta = new List<PackageMetadata>();
            pm.PackageMetadataAvailable += (sender, e) => beta.Add(e.PackageMetadata);
            pm.GetFeedPackages(source).WaitUntilRequestCompletes();
            var info = new DeploymentExportInformation(pm, Path.Combine(root, "out"), null, CancellationToken.None, null, null, null) { DownloadCacheDirectory = Path.Combine(root, "cache") };
            // The cache strategy is the default; the store branch replaces it.
            IPackageLocatorStrategy strategy = new PackageFromCacheStrategy();
            if (strategyName == "cache")
            {
                // For the cache strategy, beta.nipkg is placed in the state folder's Cache folder.
                Directory.CreateDirectory(Path.Combine(state, "Cache"));
                File.Copy(Path.Combine(source, "beta.nipkg"), Path.Combine(state, "Cache", "beta.nipkg"));
            }
            else if (strategyName == "store")
            {
                var catalog = Path.Combine(root, "store.json");
                // A one-item store catalog: a suite whose contents list beta 1.0 and point to the
                // source feed's folder.
                File.WriteAllText(catalog, "[{\"Id\":\"7\",\"Name\":\"Beta\",\"IsSuite\":true,\"DownloadItems\":[{\"Installers\":[{\"Guid\":\"g\",\"SuiteContents\":"
                    + "[{\"PackageName\":\"beta\",\"PackageVersion\":\"1.0\",\"Feeds\":[{\"Path\":\"" + source + "\"}]}]}]}]}]");
                info.StoreApi = new StoreApi("tests", null);
                await info.StoreApi.InitAsync(new ServiceDefinitionFactory(catalog), CultureInfo.InvariantCulture);
                strategy = new PackageFromStoreStrategy();
            }

            var file = await strategy.GetPackage(beta.Single(p => p.PackageName == "beta"), info.OutputDir, info);
            // Both strategies must leave the package in OutputDir under its own file name.
            Assert.Equal(Path.Combine(info.OutputDir, "beta.nipkg"), file);
            Assert.StartsWith("Package: beta", File.ReadAllText(file));
        }

        [Fact]
        public void DownloadCacheHelpersFindAndFillTheCache()
        {
            var info = new DeploymentExportInformation(pm, root, null, CancellationToken.None, null, null, null) { Options = new PackageDeploymentOptions() };
            // With no cache folder set in Options, the helper falls back to a default folder
            // ending in Downloads under the package manager's folder.
            Assert.EndsWith(Path.Combine("NI Package Manager", "Downloads"), DownloadCacheHelpers.GetDownloadCacheDirectory(info));

            info.Options.DownloadCacheDirectory = Path.Combine(root, "cache");
            info.DownloadCacheDirectory = DownloadCacheHelpers.GetDownloadCacheDirectory(info);
            DownloadCacheHelpers.CopyPackageToDownloadCache(Path.Combine(source, "beta.nipkg"), info);
            // The missing file is skipped without an exception, so afterwards the cache holds beta
            // alone.
            DownloadCacheHelpers.CopyPackageToDownloadCache(Path.Combine(source, "missing.nipkg"), info);
            Assert.Equal(new[] { "beta.nipkg" }, Files(Path.Combine(root, "cache")));
        }
    }
}
