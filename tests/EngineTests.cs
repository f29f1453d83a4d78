/*
 * Tests the update engine and its MSI, engine-component, firmware and package plugins on a Context
 * whose configuration is an ini file in a temp folder. ParseMsi wraps catalog bodies in a header
 * and body envelope and parses them against a made-up list of installed products. Serve and Fetch
 * supply a local download server and step a plugin through download, validation and unpacking.
 * CheckPackages lets the package plugin start the PackageManager.exe program found beside the
 * tests, sharing its state folder with it through NIPKG_STATE_DIR. The collection attribute keeps
 * these tests from running in parallel with other classes in that collection, since they change
 * registry values and environment variables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.Plugins.EngineComponent;
using TELRAVIK.UpdateService.Plugins.Firmware;
using TELRAVIK.UpdateService.Plugins.Msi;
using TELRAVIK.UpdateService.UpdateEngine;
using Xunit;
using static Tests.UpdateTestHelpers;

namespace Tests
{
    /// <summary>
    /// The engine (006) and its plugins (001, 006): catalog parsing and the MSI and
    /// launch-conditions decisions, on a context over a config file in a temporary folder.
    /// </summary>
    [Collection("UpdateService registry")]
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// The product code used as the installed product in most of the tests.
        /// </summary>
        private const string P = "{6F1B5AF8-3C0E-4A44-8D3A-2B9F5C0D1E70}";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString("N"));
        private readonly Context context;
        /// <summary>
        /// The header for the catalogs ParseMsi builds; a test may replace it before parsing, and
        /// status code 0 is the default.
        /// </summary>
        private string header = "<status code=\"0\"/>";

        public EngineTests()
        {
            Directory.CreateDirectory(dir);
            // The config file lives in the per-test folder, so saved downloads and download-cache
            // records do not outlive the test.
            context = new Context(new RegistryUtils()) { Logger = new Logger(), Config = new AstIniFile(Path.Combine(dir, "config.ini"), null) };
            // The launch-condition evaluator is unpacked here;
            // NewestLaunchConditionEvaluatorIsInstalled reads it back from lc.
            context.Config.SetObject("Options", "LaunchConditionsDir", Path.Combine(dir, "lc"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Parses a catalog through the MSI plugin of an engine on this machine's installed products.
        /// </summary>
        private CatalogParseResult ParseMsi(string body, params Product[] installed)
        {
            // The engine sees only the products passed in as installed software.
            var engine = new UpdateEngine(context, installedSoftwareInfo: new Installed(installed));
            var plugin = new MsiPlugin();
            plugin.Initialize(engine);
            // The catalog envelope: the header holds the status, and the body holds the test's
            // entries.
            plugin.Catalogs.Add("<anyRoot><header>" + header + "</header><body>" + body + "</body></anyRoot>");
            return plugin.ParseCatalogs(engine, false);
        }

        [Fact]
        public void SavedDownloadsAreDiscarded()
        {
            string file = Path.Combine(dir, "saved.tmp");
            File.WriteAllText(file, "download");
            // Records a download-cache entry for the file, so that discarding has something to
            // delete.
            TELRAVIK.UpdateService.Plugins.Base.TemporaryDownloadCache.RecordDownloadCache(context.Config, "00", file);
            using (var plugins = new PluginManager(null))
            {
                new UpdateEngine(context, plugins).DiscardSavedUpdates(false);
            }

            Assert.False(File.Exists(file));
            // Discarding both deletes the file and empties the DownloadCache section.
            Assert.Empty(context.Config.GetItems("DownloadCache"));
        }

        [Theory]
        [InlineData(P, "2.0", "", true)]
        [InlineData(P, "1.0", "", false)]
        [InlineData("{6F1B5AF8-3C0E-4A44-8D3A-2B9F5C0D1E71}", "2.0", "", false)]
        [InlineData("{5D0F3C44-7C1B-4E7C-9B0E-1A6E2B7F0004}", "0.0", "", true)]
        [InlineData(P, "2.0", "<updateMaximumVersion>0.9</updateMaximumVersion>", false)]
        public void MsiUpdateIsNeededOnlyAboveAnInstalledVersion(string code, string version, string plugin, bool needed)
        {
            // With P 1.0 installed: P at 2.0 is needed and at 1.0 it is not. A code differing from
            // P in its last digit is not needed, while the other listed code at 0.0 is. An
            // updateMaximumVersion of 0.9, below the installed 1.0, rules P out.
            CatalogParseResult result = ParseMsi(Msi("u", code, version, plugin: plugin), new Product(P, "1.0", false, "0.0"));
            Assert.Equal(needed, result.Updates.Any());
        }

        /// <summary>
        /// An entry for a newer client is left out too, and the check notes it.
        /// </summary>
        [Fact]
        public void CatalogEntryMissingAnElementIsLeftOutAndForeignLocaleCounted()
        {
            CatalogParseResult result = ParseMsi(
                Msi("good", P, "2.0") + Update("broken", $"<updateProductCode>{P}</updateProductCode>") + Msi("foreign", P, "2.0", "<locale>xx-ZZ</locale>") +
                Msi("newer", P, "2.0", "<targetClient minimumVersion=\"99.0\">Update Service</targetClient>"),
                new Product(P, "1.0", false, "0.0"));
            // Only "good" survives. The entry without its version, the foreign-locale entry and
            // the one for a newer client are all left out.
            Assert.Equal("good", Assert.Single(result.Updates).Id);
            // Exactly one of the left-out entries is counted as rejected.
            Assert.Equal(1, result.RejectedUpdateCount);
            Assert.True(result.UpdatesRemovedDueToUSMinVersion);
        }

        [Fact]
        public void FailingServerStatusAfterTheDateDiscardsTheCatalog()
        {
            // A nonzero status after a date in the header makes the parse return no updates, even
            // for an entry that would otherwise qualify.
            header = "<date>2026-12-14T08:00:00</date><status code=\"1\"/>";
            Assert.Empty(ParseMsi(Msi("good", P, "2.0"), new Product(P, "1.0", false, "0.0")).Updates);
        }

        [Theory]
        [InlineData("verMin=\"1.0\" verMax=\"4.0\"", true)]
        [InlineData("verMin=\"1.0\" verMax=\"2.5\"", false)]
        [InlineData("disabled=\"true\"", false)]
        public void InclusionFollowsTheUpgradeRange(string range, bool included)
        {
            // The suite includes P at 3.0. For the patch to count as included, 3.0 must fall in
            // its upgrade range: 1.0 to 4.0 contains it, 1.0 to 2.5 does not, and a disabled range
            // never counts.
            var updates = ParseMsi(
                Msi("suite", "{6F1B5AF8-3C0E-4A44-8D3A-2B9F5C0D1E72}", "5.0", $"<updateInfo><includedProduct productCode=\"{P}\" version=\"3.0\"/></updateInfo>") +
                Msi("patch", P, "2.0", $"<upgradeRange {range}/>"),
                new Product(P, "1.0", false, "0.0"), new Product("{6F1B5AF8-3C0E-4A44-8D3A-2B9F5C0D1E72}", "4.0", false, "0.0")).Updates.ToList();
            var plugin = new MsiPlugin();
            plugin.Initialize(new UpdateEngine(context));
            plugin.ProcessUpdateInclusion(updates);
            // ProcessUpdateInclusion records inclusion in each update's IncludedBy list.
            Assert.Equal(included, updates.Single(u => u.Id == "patch").IncludedBy.Any(u => u.Id == "suite"));
        }

        [Theory]
        [InlineData(false, "0.0", true)]
        [InlineData(true, "1.5", true)]
        [InlineData(true, "2.5", false)]
        public void SideBySideUpdateIsHiddenWhenItsVersionIsInstalled(bool sideBySide, string sideBySideMin, bool hidden)
        {
            // P is installed twice, at 1.0 and at 2.0; the 2.0 entry's side-by-side flag and
            // minimum decide whether EvaluateUpdates returns anything for the update that includes
            // P 2.0.
            var updates = ParseMsi(
                Msi("u", P, "2.0", $"<sideBySideHiding enable=\"true\"/><updateInfo><includedProduct productCode=\"{P}\" version=\"2.0\"/></updateInfo>"),
                new Product(P, "1.0", false, "0.0"), new Product(P, "2.0", sideBySide, sideBySideMin)).Updates;
            var engine = new UpdateEngine(context);
            var plugin = new MsiPlugin();
            plugin.Initialize(engine);
            Assert.Equal(hidden, plugin.EvaluateUpdates(updates, OptionsUpdateSearchType.All).Any());
        }

        [Theory]
        [InlineData("1.5", "", true)]
        [InlineData("2.5", "", false)]
        [InlineData("2.5", "<chainTo id=\"other\"/>", true)]
        public void MsiUpdateChainsToALowerTargetOrANamedUpdate(string otherVersion, string chainTo, bool chains)
        {
            var updates = ParseMsi(Msi("this", P, "2.0", chainTo) + Msi("other", P, otherVersion), new Product(P, "1.0", false, "0.0")).Updates.ToList();
            // "this" (2.0) can chain to "other" at 1.5 but not at 2.5, unless a chainTo element
            // names "other".
            Assert.Equal(chains, updates[0].CanChainTo(updates[1]));
        }

        [Fact]
        public void NewestLaunchConditionEvaluatorIsInstalled()
        {
            byte[] zip = Zip("niMetaUtils.msm", "evaluator");
            var requested = new List<string>();
            using (HttpListener server = Serve(zip, requested, out string url))
            {
                // Three launch-condition updates are listed out of order. For each one, Replace
                // swaps the relative URL for one on the local server and the checksum text
                // starting with 00 for the zip's real MD5, so download and validation succeed.
                string body = string.Concat(new[] { "1.5", "3.0", "2.0" }.Select(v => Update("lc" + v,
                    $"<updateProductCode>{UpdateConstants.LaunchConditionsUpc}</updateProductCode><updateProductVersion>{v}</updateProductVersion>", version: v)
                    .Replace($"<downloadUrl>lc{v}.zip</downloadUrl><downloadChecksum>00", $"<downloadUrl>{url}lc{v}.zip</downloadUrl><downloadChecksum>{Md5(zip)}")));
                var engine = new UpdateEngine(context);
                using (new Report(context))
                using (var plugin = new EngineComponentPlugin())
                {
                    plugin.Initialize(engine);
                    plugin.Catalogs.Add("<anyRoot><header><status code=\"0\"/></header><body>" + body + "</body></anyRoot>");
                    // Evaluating the updates is what downloads and installs the evaluator.
                    plugin.EvaluateUpdates(plugin.ParseCatalogs(engine, false).Updates, OptionsUpdateSearchType.All);
                }
            }

            // Only the newest version, 3.0, is ever requested from the server.
            Assert.Equal(new[] { "/lc3.0.zip" }, requested);
            Assert.Equal("evaluator", File.ReadAllText(Path.Combine(dir, "lc", "niMetaUtils.msm")));
            // The version is read back from the installed evaluator itself.
            Assert.Equal("3.0", new LaunchConditionEvaluationMsi(context).Version.ToString());
        }

        [Fact]
        public void FirmwareUpdateIsWrittenWithProgress()
        {
            string devices = Path.Combine(dir, "devices.txt");
            // One tab-separated device line, with model 7000 and revision 1.0 as the fields the
            // catalog below matches and the install rewrites.
            File.WriteAllText(devices, "dev://1\tScope\t7000\t1.0\tA\t1\t1\tPXIe\tPXIe\t0\n");
            // Points device discovery at the file above; it is cleared again at the end of the
            // test.
            Environment.SetEnvironmentVariable("SYSTEMAPI_DEVICES", devices);
            context.Registry.SetRegistryKey(true, RegistryUtils.USRegKey.SystemApi, "Version", "19.0");
            byte[] zip = Zip("scope.cfg", "FirmwareRevision=2.0");
            var progress = new List<int>();
            bool installed = false;
            var deviceManager = new DeviceManager(context);
            // Devices are populated before the progress handler is attached.
            deviceManager.PopulateDevices();
            deviceManager.FirmwareUpdateProgressReported += (sender, e) => progress.Add(e.PercentComplete);
            var engine = new UpdateEngine(context, deviceInfo: deviceManager);
            using (Serve(zip, new List<string>(), out string url))
            using (new Report(context))
            using (var plugin = new FirmwarePlugin())
            {
                plugin.Initialize(engine);
                // Only "fw" gets a reachable URL and a real checksum. "old" offers revision 1.0,
                // which equals the installed one, so it is not parsed as an update.
                plugin.Catalogs.Add("<anyRoot><header><status code=\"0\"/></header><body>" +
                    Update("fw", "<modelNumber>7000</modelNumber><firmwareRevision>2.0</firmwareRevision>").Replace("fw.zip</downloadUrl><downloadChecksum>00", $"{url}fw.zip</downloadUrl><downloadChecksum>{Md5(zip)}") +
                    Update("old", "<modelNumber>7000</modelNumber><firmwareRevision>1.0</firmwareRevision>") + "</body></anyRoot>");
                Update update = Assert.Single(plugin.ParseCatalogs(engine, false).Updates);
                plugin.SetInstall(update);
                plugin.PrepareDownloadAndInstall(dir);
                // Download, validation and unpacking must run after PrepareDownloadAndInstall and
                // before Install.
                Fetch(plugin);
                plugin.Install(false, (interactive, rebooting, needsReboot) => installed = true);
                Assert.True(installed);
                Assert.Equal(UpdateState.InstallationComplete, update.State);
            }

            Environment.SetEnvironmentVariable("SYSTEMAPI_DEVICES", null);
            Assert.NotEmpty(progress);
            // The install rewrites the device's revision in the devices file to 2.0.
            Assert.Contains("\t2.0\t", File.ReadAllText(devices));
        }

        /// <summary>
        /// A revision compares alike with the text on either side, and revisions that are equal hash alike.
        /// </summary>
        [Fact]
        public void FirmwareRevisionsCompareAlikeOnEitherSide()
        {
            var revision = new FirmwareRevision("2.1");
            object same = "2.1.0";
            // The six results, in order: "2.1" < 2.1 is false, "2.1.0" > 2.1 is false, "2.1" <=
            // 2.1 and "2.1.0" >= 2.1 are true, "2.0" < 2.1 is true, and "2.2" > 2.1 is true.
            // Passing two operands as object checks that the comparison gives the same result in
            // both directions.
            Assert.Equal(new[] { false, false, true, true, true, true }, new[] { "2.1" < revision, same > revision, "2.1" <= revision, same >= revision, "2.0" < revision, (object)"2.2" > revision });
            // The three spellings hash and compare equal, so the set keeps a single element.
            Assert.Single(new HashSet<FirmwareRevision> { revision, "2.1.0", "02010000" });
        }

        [Fact]
        public void UpgradablePackagesAreListedAndInstalledByThePackageManager()
        {
            CheckPackages((plugin, update, feed) =>
            {
                plugin.Install(false, null);
                Assert.Equal(UpdateState.InstallationComplete, update.State);
                // After the install, nothing that was installed is older than the feed's versions.
                Assert.Empty(new PackageSource(context).GetUpgradablePackages());
            });
        }

        [Fact]
        public void APackageTheFeedNoLongerHoldsFailsToInstall()
        {
            CheckPackages((plugin, update, feed) =>
            {
                // Rewriting the feed index leaves only tool 1.0 in it, so the package manager
                // program cannot find 2.0 and exits with code 1, which the plugin raises as an
                // install execution error.
                File.WriteAllText(Path.Combine(feed, "Packages"), "Package: tool\nVersion: 1.0\n");
                Assert.Equal(ErrorType.InstallExecutionError, Assert.Throws<UpdateServiceException>(() => plugin.Install(false, null)).GetErrorType);
                Assert.Equal(UpdateState.ErrorInstalling, update.State);
            });
        }

        /// <summary>
        /// Checks for package updates, with tool and lib 1.0 installed and 2.0 in a critical feed, and hands the
        /// plugin, the update it selected (tool 2.0) and the feed's folder to install; the package manager is its
        /// stand-in beside the tests.
        /// </summary>
        private void CheckPackages(Action<TELRAVIK.UpdateService.Plugins.Package.PackagePlugin, Update, string> install)
        {
            string state = Directory.CreateDirectory(Path.Combine(dir, "nipkg")).FullName;
            string feed = Directory.CreateDirectory(Path.Combine(dir, "feed")).FullName;
            // The feed's severity of critical matches the Critical search that DownloadCatalog
            // runs below.
            File.WriteAllText(Path.Combine(state, "Feeds"), $"Name: main\nUri: {feed}\nupdate-service-severity: critical\n");
            File.WriteAllText(Path.Combine(state, "Installed"), "Package: tool\nVersion: 1.0\n\nPackage: lib\nVersion: 1.0\n");
            // Both packages have a 2.0 in the feed, but only tool is marked UserVisible, and it is
            // the single update the plugin selects.
            File.WriteAllText(Path.Combine(feed, "Packages"), "Package: tool\nVersion: 2.0\nDisplayName: Tool\nUserVisible: yes\n\nPackage: lib\nVersion: 2.0\n");
            string nipkg = Path.Combine(Path.GetDirectoryName(typeof(EngineTests).Assembly.Location), "PackageManager.exe");
            // The registry value through which the plugin finds the package manager program to
            // start.
            context.Registry.SetRegistryKey(true, RegistryUtils.USRegKey.NiPkgKey, "GUIExecutableFullPath", nipkg);
            // The started program inherits this variable and uses the same state folder; the
            // finally block clears it even when an assertion fails.
            Environment.SetEnvironmentVariable("NIPKG_STATE_DIR", state);
            try
            {
                var engine = new UpdateEngine(context, packageSource: new PackageSource(context));
                using (var plugin = new TELRAVIK.UpdateService.Plugins.Package.PackagePlugin())
                {
                    plugin.Initialize(engine);
                    Assert.Equal(DownloadCatalogResult.Success, plugin.DownloadCatalog(OptionsUpdateSearchType.Critical, System.Threading.CancellationToken.None));
                    Update update = Assert.Single(plugin.ParseCatalogs(engine, false).Updates);
                    // The update id takes the form name=version, which is how the program receives
                    // it on its command line.
                    Assert.Equal("tool=2.0", update.Id);
                    plugin.SetInstall(update);
                    install(plugin, update, feed);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("NIPKG_STATE_DIR", null);
            }
        }

        /// <summary>
        /// Downloads, validates and unpacks what the plugin was asked to install.
        /// </summary>
        private static void Fetch(TELRAVIK.UpdateService.Plugins.Base.Plugin plugin)
        {
            // A single AutoResetEvent is reused: each Set releases exactly one wait, so every
            // stage must signal before the next one starts.
            using (var done = new System.Threading.AutoResetEvent(false))
            {
                plugin.Download(() => done.Set());
                // Each stage may take up to 30 seconds; a timeout fails the test instead of
                // hanging it.
                Assert.True(done.WaitOne(30000));
                plugin.Validate(false, pre => done.Set());
                Assert.True(done.WaitOne(30000));
                plugin.Uncompress(() => done.Set());
                Assert.True(done.WaitOne(30000));
            }
        }

        /// <summary>
        /// A download server on this machine that answers every request with the same file.
        /// </summary>
        private static HttpListener Serve(byte[] file, List<string> requested, out string url)
        {
            // Binding to port 0 makes the system pick a free port, which is read and released and
            // then given to the HttpListener.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            var server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            // The callback answers one request, then queues the next BeginGetContext, so the
            // server keeps answering until it is closed.
            AsyncCallback serve = null;
            serve = ar =>
            {
                try
                {
                    HttpListenerContext call = server.EndGetContext(ar);
                    requested.Add(call.Request.Url.AbsolutePath);
                    call.Response.OutputStream.Write(file, 0, file.Length);
                    call.Response.Close();
                    server.BeginGetContext(serve, null);
                }
                catch (Exception) when (!server.IsListening)
                {
                    // The test is over and the server closed.
                }
            };
            server.BeginGetContext(serve, null);
            return server;
        }

        /// <summary>
        /// Installed software as MIFSystemUtility would list it.
        /// </summary>
        private class Installed : InstalledSoftwareInfo
        {
            /// <summary>
            /// Each product passed in is added to the installed-software list in turn.
            /// </summary>
            public Installed(params Product[] products)
            {
                foreach (Product product in products)
                {
                    AddProduct(product);
                }
            }
        }
    }
}
