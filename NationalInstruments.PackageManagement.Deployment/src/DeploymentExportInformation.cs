/*
 * Holds the shared state of one media export that every source and strategy receives. It fixes the
 * output layout (bin, feeds, pool), the package manager and the cancellation token, while the
 * store, options and cache directory can be set afterwards. It accumulates overall progress and
 * hands out feed names that are unique within the export. It forwards package, EULA and
 * proxy-authentication events to the caller's handlers. Progress and feed names may be updated
 * from concurrent package exports, so both are guarded by one lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NationalInstruments.PackageManagement.Core;
using NationalInstruments.PackageManagement.Store;
using NationalInstruments.PackageManagement.UI.Shared;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// The state of one export: the media folders, the package manager and store, progress and the caller's events.
    /// </summary>
    public class DeploymentExportInformation : IFeedLocatorInformation
    {
        /// <summary>
        /// The suite definition's file name in the media's bin folder.
        /// </summary>
        public const string SuiteDefinitionFileName = "suite.dat";

        private readonly IProgress<ExportProgress> _progressReporter;
        private readonly EventHandler<ExportedPackageEventArgs> _packageExported;
        private readonly EventHandler<ExportedPackageEventArgs> _eulaExported;
        private readonly EventHandler<ProxyAuthenticationRequiredEventArgs> _proxyAuthenticationRequired;
        /// <summary>
        /// Names are compared ignoring case, so "Feed" and "feed" count as the same name. The set
        /// is also the lock object for _overallProgress.
        /// </summary>
        private readonly HashSet<string> _feedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Summed shares of completed work, capped at 1.
        /// </summary>
        private double _overallProgress;

        public DeploymentExportInformation(PackageManager packageManager, string outputDir, IProgress<ExportProgress> progressReporter, CancellationToken cancellationToken,
            EventHandler<ExportedPackageEventArgs> packageExported, EventHandler<ExportedPackageEventArgs> eulaExported, EventHandler<ProxyAuthenticationRequiredEventArgs> proxyAuthenticationRequired)
        {
            PackageManager = packageManager;
            OutputDir = outputDir;
            _progressReporter = progressReporter;
            CancellationToken = cancellationToken;
            _packageExported = packageExported;
            _eulaExported = eulaExported;
            _proxyAuthenticationRequired = proxyAuthenticationRequired;
        }

        public PackageManager PackageManager { get; }

        public StoreApi StoreApi { get; set; }

        public bool SkipStoreSearch { get; set; }

        public PackageDeploymentOptions Options { get; set; }

        public string DownloadCacheDirectory { get; set; }

        public CancellationToken CancellationToken { get; }

        public string OutputDir { get; }

        public string BinDir => Path.Combine(OutputDir, "bin");

        public string FeedsDir => Path.Combine(OutputDir, "feeds");

        public string PoolDir => Path.Combine(OutputDir, "pool");

        public void ReportOverallProgress(string text)
        {
            // Reports the current total with new text without advancing it.
            ReportOverallCumulativeProgress(0, text);
        }

        /// <summary>
        /// Adds a share to the overall progress and reports it.
        /// </summary>
        public void ReportOverallCumulativeProgress(double amount, string text)
        {
            double percentage;
            lock (_feedNames)
            {
                // Example: at 0.9, adding 0.25 reports 1, not 1.15. The new total is read under
                // the lock so that concurrent callers each report a consistent value.
                percentage = _overallProgress = Math.Min(1, _overallProgress + amount);
            }
            // Reported outside the lock. Without a reporter, only the total is updated.
            _progressReporter?.Report(new ExportProgress { Percentage = percentage, Text = text });
        }

        /// <summary>
        /// A valid feed name not yet given out in this export: the base name, else with "-2", "-3"... appended.
        /// </summary>
        public string GenerateUniqueFeedName(string baseFeedName)
        {
            var validName = FeedNameHelper.CreateValidFeedNameFromString(baseFeedName);
            lock (_feedNames)
            {
                var name = validName;
                // Example: if "Feed" and "Feed-2" were already given out, Add fails twice and
                // "Feed-3" is returned and recorded.
                for (var i = 2; !_feedNames.Add(name); i++)
                {
                    name = validName + "-" + i;
                }
                return name;
            }
        }

        public void OnPackageExported(PackageMetadata packageMetadata, string exportPath)
        {
            _packageExported?.Invoke(this, new ExportedPackageEventArgs(packageMetadata, exportPath));
        }

        public void OnEulaExported(PackageMetadata packageMetadata, string exportPath)
        {
            _eulaExported?.Invoke(this, new ExportedPackageEventArgs(packageMetadata, exportPath));
        }

        internal void PackageManager_ProxyAuthenticationRequired(object sender, ProxyAuthenticationEventArgs e)
        {
            // Handled is true only if the caller's handler set it; with no handler it is false.
            e.Handled = ForwardProxyAuthenticationRequired(e.ProxyUrl);
        }

        internal void StoreApi_ProxyAuthenticationRequired(object sender, ProxyAuthenticationEventArgs e)
        {
            e.Handled = ForwardProxyAuthenticationRequired(e.ProxyUrl);
        }

        private bool ForwardProxyAuthenticationRequired(Uri proxyUrl)
        {
            var args = new ProxyAuthenticationRequiredEventArgs { ProxyUrl = proxyUrl };
            _proxyAuthenticationRequired?.Invoke(this, args);
            return args.Handled;
        }
    }
}
