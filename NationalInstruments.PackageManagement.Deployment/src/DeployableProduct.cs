/*
 * Builds and exports a media product definition for a product made of one or more deployment
 * sources. Export asks each source in turn to export its packages, rejects any path of 260
 * characters or more, records each package once and reports progress per source. After every
 * source succeeds, the exported files are gathered into one feed under the feeds directory, named
 * after the main package, unless PartialOnly is set. Feeds offered by the sources are then merged
 * in by path. The product definition is shared state: the flag properties write straight through
 * to it, and Export fills its Dependencies and Feeds and returns that same object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.PackageManagement.Core;
using NationalInstruments.PackageManagement.Store;

namespace NationalInstruments.PackageManagement.Deployment
{
    public abstract class DeployableProduct
    {
        /// <summary>
        /// Sources in the order they are exported; the constructors and AddSource append to this
        /// list.
        /// </summary>
        protected List<DeploymentSource> _sources;
        /// <summary>
        /// Definition returned by Export and exposed as ProductDefinition, so changes made after an
        /// export show up in the object callers already hold.
        /// </summary>
        protected MediaProductDefinition _mediaProductDefinition;

        /// <summary>
        /// Copies name, version and architecture of the main package into the definition; Feeds and
        /// Dependencies start empty. A null sources sequence makes List.AddRange throw.
        /// </summary>
        public DeployableProduct(string name, string description, string majorVersion, PackageId mainPackage, IEnumerable<DeploymentSource> sources)
        {
            _mediaProductDefinition = new MediaProductDefinition
            {
                PackageName = mainPackage.PackageName,
                PackageVersion = mainPackage.Version,
                Architecture = mainPackage.Architecture,
                Name = name,
                ShortDescription = description,
                MajorVersion = majorVersion
            };

            _sources = new List<DeploymentSource>();
            _sources.AddRange(sources);
            _mediaProductDefinition.Feeds = new List<MediaFeedDefinition>();
            _mediaProductDefinition.Dependencies = new List<MediaPackageDefinition>();
        }

        /// <summary>
        /// Single-source form: the main package is whatever the source reports from GetMainPackage.
        /// </summary>
        public DeployableProduct(string name, string description, string majorVersion, DeploymentSource mainSource)
            : this(name, description, majorVersion, mainSource.GetMainPackage(), new List<DeploymentSource> { mainSource })
        {
        }

        private static int MaxTotalPathLength => 260;

        /// <summary>
        /// The same instance Export fills and returns, not a copy.
        /// </summary>
        public MediaProductDefinition ProductDefinition => _mediaProductDefinition;

        public bool CheckBoxDisabled
        {
            get => _mediaProductDefinition.CheckBoxDisabled;
            set => _mediaProductDefinition.CheckBoxDisabled = value;
        }

        public bool Preselect
        {
            get => _mediaProductDefinition.Preselect;
            set => _mediaProductDefinition.Preselect = value;
        }

        /// <summary>
        /// When true, Export copies each source's package list into Dependencies.
        /// </summary>
        public bool ForceVersion
        {
            get => _mediaProductDefinition.ForceVersion;
            set => _mediaProductDefinition.ForceVersion = value;
        }

        /// <summary>
        /// When true, no feed is built from the exported files, and AddFeedsFromExportedSources
        /// requires every source to provide feed definitions.
        /// </summary>
        protected bool PartialOnly { get; set; }

        public async Task<MediaProductDefinition> Export(DeploymentExportInformation exportInfo, IProgress<ExportProgress> productProgressReporter)
        {
            var exportingString = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.DeploymentProgress_ExportingProduct, _mediaProductDefinition.Name);
            ReportProductProgress(productProgressReporter, exportingString);

            // Dependencies are rebuilt on each call, so calling Export again does not duplicate
            // them.
            _mediaProductDefinition.Dependencies.Clear();

            // Keyed by package metadata; the first source to export a package wins, and later
            // duplicates are neither stored nor announced again.
            var allExportedPackageFilenames = new Dictionary<PackageMetadata, string>();
            var sourceIndex = 0;

            foreach (var source in _sources)
            {
                try
                {
                    var exportedPackages = await source.Export(exportInfo);
                    foreach (var package in exportedPackages)
                    {
                        // The limit counts the whole path: a 259-character path passes, and a
                        // 260-character one throws.
                        if (package.Value.Length >= MaxTotalPathLength)
                        {
                            throw new DeploymentPathTooLongException(MaxTotalPathLength, package.Value, exportInfo.PackageManager);
                        }
                        if (!allExportedPackageFilenames.ContainsKey(package.Key))
                        {
                            NotifyPackageExported(package.Key, package.Value, exportInfo);
                            allExportedPackageFilenames[package.Key] = package.Value;
                        }
                    }

                    if (_mediaProductDefinition.ForceVersion)
                    {
                        _mediaProductDefinition.Dependencies.AddRange(source.GetPackages());
                    }

                    // The cast avoids integer division, and the pre-increment counts the source
                    // just finished: with four sources, the second one reports 2 / 4 = 0.5.
                    double percentageComplete = (double)++sourceIndex / _sources.Count;
                    ReportProductProgress(productProgressReporter, percentageComplete, exportingString);
                    // This check sits inside the try, so a cancellation, like a too-long path,
                    // reaches the caller wrapped in an AggregateException with the source-failure
                    // exception.
                    exportInfo.CancellationToken.ThrowIfCancellationRequested();
                }
                catch (Exception e)
                {
                    throw new AggregateException(new DeploymentProductSourceExportFailedException(ProductDefinition, source, exportInfo.PackageManager), e);
                }
            }

            await OnExported(exportInfo, allExportedPackageFilenames);
            return _mediaProductDefinition;
        }

        /// <summary>
        /// A source added later is exported by the next Export call and is counted in its progress
        /// fraction.
        /// </summary>
        public void AddSource(DeploymentSource source)
        {
            _sources.Add(source);
        }

        [Obsolete]
        internal StoreApiConfiguration FindStoreApiConfiguration()
        {
            // Returns the first non-null store configuration in source order, or null if no source
            // has one.
            return _sources.Select(source => source.StoreApiConfiguration).FirstOrDefault(storeApiConfiguration => storeApiConfiguration != null);
        }

        protected async Task OnExported(DeploymentExportInformation exportInfo, Dictionary<PackageMetadata, string> exportedPackages)
        {
            // only need extra feed for collection of main ni pkg 
            if (!PartialOnly)
            {
                await CreateFeedForExportedPackages(exportInfo, exportedPackages);
            }
            await AddFeedsFromExportedSources(exportInfo);
        }

        private async Task CreateFeedForExportedPackages(DeploymentExportInformation exportInfo, Dictionary<PackageMetadata, string> exportedPackages)
        {
            // A lazy query: it is evaluated again by Any, by RemoveReadonlyAttributes and by
            // AddPackagesToFeed, and it skips packages exported with an empty path.
            var packagePaths = exportedPackages.Where(exportedPackage => !string.IsNullOrEmpty(exportedPackage.Value))
                .Select(exportedPackage => exportedPackage.Value);

            if (!packagePaths.Any())
            {
                return;
            }

            var feedPath = await CreateEmptyFeedIfNeeded(exportInfo);
            exportInfo.CancellationToken.ThrowIfCancellationRequested();
            // Each path must still exist on disk; a missing file throws ExportedPackageRemoved
            // naming the file and the product.
            RemoveReadonlyAttributes(packagePaths, exportInfo);
            await AddPackagesToFeed(feedPath, packagePaths, exportInfo);
            exportInfo.CancellationToken.ThrowIfCancellationRequested();
            // The path is stored relative to the output directory, for example C:\Out\Feeds\Pkg
            // with output C:\Out becomes ..\Feeds\Pkg.
            _mediaProductDefinition.Feeds.Add(new MediaFeedDefinition
            {
                Name = exportInfo.GenerateUniqueFeedName(_mediaProductDefinition.PackageName),
                Path = Helpers.ToSuiteFileFeedRelativeFormat(feedPath, exportInfo.OutputDir),
                Type = string.Empty
            });
        }

        private async Task<string> CreateEmptyFeedIfNeeded(DeploymentExportInformation exportInfo)
        {
            // The feed folder is FeedsDir joined with the main package name, so products sharing a
            // main package name share this folder.
            var feedPath = Path.Combine(exportInfo.FeedsDir, _mediaProductDefinition.PackageName);

            // A "Packages" file in the folder is taken to mean the feed exists, so creation is
            // skipped.
            if (File.Exists(Path.Combine(feedPath, "Packages")))
            {
                return feedPath;
            }

            exportInfo.ReportOverallProgress(string.Format(CultureInfo.CurrentCulture, LocalizedStrings.DeploymentProgress_CreatingFeed, feedPath));

            // create it - any errors, let them percolate and give up
            if (!Directory.Exists(feedPath))
            {
                Directory.CreateDirectory(feedPath);
            }

            var createFeedRequest = exportInfo.PackageManager.CreateFeed(feedPath, NIPkgTransactionFlag.Default);
            try
            {
                // WaitUntilRequestCompletes blocks, so it runs on the thread pool to keep this
                // method asynchronous; a failure is wrapped with FailedToCreateEmptyFeed, the
                // product name and the feed path.
                await Task.Run(() => createFeedRequest.WaitUntilRequestCompletes());
                createFeedRequest.Dispose();
            }
            catch (Exception e)
            {
                throw new AggregateException(new NIPkgException(NIPkgResult.FailedToCreateEmptyFeed, exportInfo.PackageManager, new[] { ProductDefinition.Name, feedPath }), e);
            }

            return feedPath;
        }

        /// <summary>
        /// Runs the merge on the thread pool. A source that does not implement
        /// IFeedDefinitionProvider is skipped, or throws MainFeedSourceExportFailed when
        /// PartialOnly is set, since no feed of exported files exists in that case.
        /// </summary>
        protected virtual async Task AddFeedsFromExportedSources(DeploymentExportInformation exportInfo)
        {
            await Task.Run(() =>
            {
                foreach (var source in _sources)
                {
                    var hasFeeds = source as IFeedDefinitionProvider;
                    if (hasFeeds == null)
                    {
                        if (PartialOnly)
                        {
                            throw new NIPkgException(NIPkgResult.MainFeedSourceExportFailed, exportInfo.PackageManager);
                        }

                        continue;
                    }

                    // Union keeps existing feeds first and drops any later feed whose path matches
                    // ignoring case: an existing ..\Feeds\A wins over an offered ..\feeds\a.
                    var distinctFeeds = _mediaProductDefinition.Feeds.Union(hasFeeds.GetFeedDefinitions(), new DuplicateFeedComparer());
                    _mediaProductDefinition.Feeds = distinctFeeds.ToList();
                }
            });
        }

        private void NotifyPackageExported(PackageMetadata packageMetadata, string exportPath, DeploymentExportInformation exportInfo)
        {
            // EULA packages go to a separate callback on the export information; every other
            // package goes to OnPackageExported.
            if (packageMetadata.Plugin == NIPkgPlugin.EulaXml)
            {
                exportInfo.OnEulaExported(packageMetadata, exportPath);
            }
            else
            {
                exportInfo.OnPackageExported(packageMetadata, exportPath);
            }
        }

        private void ReportProductProgress(IProgress<ExportProgress> productProgressReporter, double percentage, string text)
        {
            // A null reporter is allowed; nothing is reported then.
            productProgressReporter?.Report(new ExportProgress { Percentage = percentage, Text = text });
        }

        private void ReportProductProgress(IProgress<ExportProgress> productProgressReporter, string text)
        {
            // Used for the opening message, so the bar starts at 0 before any source finishes.
            productProgressReporter?.Report(new ExportProgress { Percentage = 0, Text = text });
        }

        private void RemoveReadonlyAttributes(IEnumerable<string> filePaths, DeploymentExportInformation exportInfo)
        {
            foreach (var filePath in filePaths)
            {
                if (!File.Exists(filePath))
                {
                    throw new NIPkgException(NIPkgResult.ExportedPackageRemoved, exportInfo.PackageManager, new[] { filePath, ProductDefinition.Name });
                }

                var attributes = File.GetAttributes(filePath);
                // Only the read-only bit is cleared; every other attribute is written back
                // unchanged.
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // Remove the read-only attribute
                    attributes = attributes & ~FileAttributes.ReadOnly;
                    File.SetAttributes(filePath, attributes);
                }
            }
        }

        private async Task AddPackagesToFeed(string feedPath, IEnumerable<string> packagePaths, DeploymentExportInformation exportInfo)
        {
            exportInfo.ReportOverallProgress(string.Format(CultureInfo.CurrentCulture, LocalizedStrings.DeploymentProgress_AddingPackagesToFeed, feedPath));

            // add packages
            var addPackagesToFeedRequest = exportInfo.PackageManager.AddPackagesToFeed(feedPath, packagePaths, NIPkgTransactionFlag.Default);
            try
            {
                // Blocking wait on the thread pool as for feed creation; failures are wrapped with
                // FailedToAddPackagesToFeed, the product name and the feed path.
                await Task.Run(() => addPackagesToFeedRequest.WaitUntilRequestCompletes());
                addPackagesToFeedRequest.Dispose();
            }
            catch (Exception e)
            {
                throw new AggregateException(new NIPkgException(NIPkgResult.FailedToAddPackagesToFeed, exportInfo.PackageManager, new[] { ProductDefinition.Name, feedPath }), e);
            }
        }

        /// <summary>
        /// Treats two feeds as the same when their paths match ignoring case; a null feed equals
        /// only another null.
        /// </summary>
        private class DuplicateFeedComparer : IEqualityComparer<MediaFeedDefinition>
        {
            public bool Equals(MediaFeedDefinition feed1, MediaFeedDefinition feed2)
            {
                if (ReferenceEquals(feed1, feed2))
                {
                    return true;
                }

                if (feed1 == null || feed2 == null)
                {
                    return false;
                }

                return feed1.Path.Equals(feed2.Path, StringComparison.OrdinalIgnoreCase);
            }

            public int GetHashCode(MediaFeedDefinition feed)
            {
                if (feed == null)
                {
                    return 0;
                }

                // Hashes with the same case-insensitive comparer as Equals, so paths differing
                // only in case land in the same bucket, as Union needs.
                return feed.Path == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(feed.Path);
            }
        }
    }
}
