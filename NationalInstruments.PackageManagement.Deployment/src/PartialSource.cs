using NationalInstruments.PackageManagement.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// Describes a point to point nipkg feed from which packages should be gathered for dependency resolution
    /// </summary>
    public class PartialSource : DeploymentSource, IFeedDefinitionProvider
    {
        private readonly PackageId _mainPackage;

        /// <summary>
        /// Creates a new instance of PartialSource
        /// </summary>
        /// <param name="mainPackage">The products main package</param>
        /// <param name="feedPath">The local point to point feed path</param>
        /// <param name="feedName">The friendly name of the feed</param>
        /// <param name="feedType">The package feed type</param>
        public PartialSource(PackageId mainPackage, string feedPath, string feedName = null, string feedType = null)
            : base()
        {
            // The main package is taken as given and is read at once when feedName is null, so it
            // must be set whenever no feed name is passed.
            this._mainPackage = mainPackage;
            this.FeedPath = feedPath;
            // Default name is "<package>-<version>-feed", e.g. package "abc" at version "1.0"
            // gives "abc-1.0-feed"; the invariant culture keeps it independent of locale.
            this.FeedName = feedName ?? string.Format(CultureInfo.InvariantCulture, "{0}-{1}-feed", this._mainPackage.PackageName, this._mainPackage.Version);
            // A missing feed type becomes an empty string, so FeedType is never null.
            this.FeedType = feedType ?? string.Empty;
        }

        /// <summary>
        /// The feed name -- should be the deployment name with a -feed suffix
        /// </summary>
        public string FeedName { get; }

        /// <summary>
        /// The feed location -- on instrument this will be a feed path
        /// </summary>
        public string FeedPath { get; }

        /// <summary>
        /// The feed type for the media feed
        /// </summary>
        public string FeedType { get; }

        /// <inheritdoc/>
        [Obsolete]
        internal override StoreApiConfiguration StoreApiConfiguration { get; set; }

        /// <summary>
        /// Output type of source -- required to correctly register feeds on the instrument.
        /// </summary>
        public override SourceOutputType OutputType { get { return SourceOutputType.Partial; } }

        /// <summary>
        /// Gets the product's media feed definition
        /// </summary>
        /// <returns>A MediaFeedDefinition describing the realized feed location configured for instrument</returns>
        public IEnumerable<MediaFeedDefinition> GetFeedDefinitions()
        {
            // Always exactly one definition, built from this source's own feed.
            return new List<MediaFeedDefinition>
            {
                new MediaFeedDefinition
                {
                    Name = this.FeedName,
                    Path = this.FeedPath,
                    Type = this.FeedType,
                }
            };
        }

        /// <inheritdoc/>
        public override PackageId GetMainPackage()
        {
            return _mainPackage;
        }

        /// <inheritdoc/>
        internal override async Task<Dictionary<PackageMetadata, string>> Export(DeploymentExportInformation exportInfo)
        {
            // Clearing first stops packages from an earlier export from staying in
            // ProvidedPackages when Export runs again.
            ProvidedPackages.Clear();

            var exportedPackages = new Dictionary<PackageMetadata, string>();

            var potentialFeedContents = await PackageManagerHelper.GetRepoContentsAsync(FeedPath, exportInfo.PackageManager);
            // An empty feed is an error here, not an empty result.
            if (potentialFeedContents.Count < 1)
            {
                throw new NIPkgException(NIPkgResult.NoPackagesMatchSpecifiedIds, exportInfo.PackageManager, new[] { FeedPath });
            }

            // Cancellation is checked only once, after reading the feed; the loop below runs to
            // the end.
            exportInfo.CancellationToken.ThrowIfCancellationRequested();

            foreach (var packageMetadata in potentialFeedContents)
            {
                ProvidedPackages.Add(packageMetadata);
                // No file is downloaded for a partial source, so every package maps to an empty
                // path; a package listed twice keeps a single entry.
                exportedPackages[packageMetadata] = string.Empty;
            }

            return exportedPackages;
        }
    }
}
