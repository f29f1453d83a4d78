using System;
using System.IO;
using System.Linq;
using System.Threading;
using TELRAVIK.UpdateService.Common;
using UpdateServer;
using Xunit;
using static Tests.UpdateTestHelpers;

namespace Tests
{
    /// <summary>
    /// Checking for updates through the engine as the program composes it, against the update-server
    /// stand-in and the installed products the MIFSystemUtility stand-in lists.
    /// </summary>
    [Collection("UpdateService registry")]
    public class CheckTests : IDisposable
    {
        /// <summary>
        /// The installed list and the served "fix" both use this code, and the installed version
        /// 1.0 is below the served 2.0, so "fix" applies. "other" names a code that is not
        /// installed, so the check leaves it out.
        /// </summary>
        private const string InstalledCode = "{2C7E0A51-9B34-4F1D-8E62-7A0B3D5C9F10}";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "check-" + Guid.NewGuid().ToString("N"));
        private readonly UpdateWebServer server;

        public CheckTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "installed.txt"), $"product\tInstalled\t{{3F0C2B77-1E5A-4C08-9D41-6B2E8A7F0C35}}\t1.0\t\t{InstalledCode}\t1.0\n");
            // Environment variables are process-wide. Tests in the same xunit collection run one
            // at a time, so they cannot see each other's values.
            Environment.SetEnvironmentVariable("MIFSYSTEMUTILITY_DB", Path.Combine(dir, "installed.txt"));
            Environment.SetEnvironmentVariable("NIWSRP_LOG", Path.Combine(dir, "report.log"));
            // The Replace only changes the feed if ServedMsi writes "<critical>false". It makes
            // "fix" the one critical update the check is expected to report.
            server = Serve(dir,
                ServedMsi("fix", InstalledCode, "2.0").Replace("<critical>false", "<critical>true"),
                ServedMsi("universal"),
                ServedMsi("other", "{9A4D6E20-5C1F-4B83-A7E9-0D2C8B6F4A11}", "2.0"));
        }

        public void Dispose()
        {
            // The server serves from dir, so it is stopped before the folder is deleted.
            server.Dispose();
            Environment.SetEnvironmentVariable("MIFSYSTEMUTILITY_DB", null);
            Environment.SetEnvironmentVariable("NIWSRP_LOG", null);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// DoNotLoad is the default so a test sees only what the server returns now.
        /// </summary>
        private static CheckForUpdatesResult Check(IUpdateEngine engine, UpdateCheckCacheLoadMethod cacheLoad = UpdateCheckCacheLoadMethod.DoNotLoad)
        {
            return engine.CheckForUpdates(cacheLoad, UpdateCheckInvokerType.UI, OptionsUpdateSearchType.All, null, CancellationToken.None);
        }

        /// <summary>
        /// As the silent check (CheckCacheFirst) asks for it, with no saved cache.
        /// </summary>
        [Fact]
        public void CheckFindsTheUpdatesThatApply()
        {
            using (IUpdateEngine engine = ComposedEngine(dir, server.Url))
            {
                // With no saved state, CheckCacheFirst has nothing to load and has to ask the
                // server.
                engine.DeleteUpdateServiceSavedState();
                Assert.Equal(CheckForUpdatesResult.Success, Check(engine, UpdateCheckCacheLoadMethod.CheckCacheFirst));
                Assert.Equal(new[] { "fix Product fix 2.0 True", "universal Product universal 0.0 False" },
                    engine.Updates.Select(u => $"{u.Id} {u.ProductName} {u.DisplayVersion} {u.Severity.IsCritical}").OrderBy(u => u));
            }
        }

        [Fact]
        public void CheckFailsWhenTheServerIsDown()
        {
            // The server is stopped before the engine is composed, so even the first request
            // fails.
            server.Stop();
            using (IUpdateEngine engine = ComposedEngine(dir, server.Url))
            {
                var error = Assert.Throws<UpdateServiceException>(() => Check(engine));
                Assert.Equal(ErrorType.InternetDisconnected, error.GetErrorType);
                Assert.Empty(engine.Updates);
            }
        }
    }
}
