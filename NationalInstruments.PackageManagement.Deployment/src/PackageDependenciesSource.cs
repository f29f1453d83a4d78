using NationalInstruments.PackageManagement.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// Source that represents the output of exporting a package and all of its dependents.
    /// </summary>
    public class PackageDependenciesSource : SelfContainedSource, IFeedDefinitionProvider
    {
        private readonly PackageId _mainPackage;
        private List<MediaFeedDefinition> _feeds; 
        
        private bool _excludeEULAs;
        private bool _availableDependencies;

        /// <summary>
        /// Constructs a <see cref="PackageDependenciesSource"/> instance with <see paramref="outputType">SourceOutputType</see>.
        /// </summary>
        /// <param name="mainPackage">The package for which we will download feeds.</param>
        /// <param name="outputType">Type of <see cref="PackageDependenciesSource"/> to output.</param>
        public PackageDependenciesSource(PackageId mainPackage, SourceOutputType outputType)
        {
            _mainPackage = mainPackage;
            _feeds = new List<MediaFeedDefinition>();
            SourceDependenciesHandler = new SourceDependenciesHandler();
            OutputType = outputType;
        }

        [Obsolete("Constructor is deprecated, please use a constructor that specifies an output type instead.")]
        public PackageDependenciesSource(PackageId mainPackage, bool partial = false)
            :this(mainPackage, partial ? SourceOutputType.Partial : SourceOutputType.SelfContained)
        {
        }

        /// <summary>
        /// Gets or sets whether the source is for Available dependencies.
        /// </summary>
        public bool AvailableDependencies
        {
            get { return _availableDependencies; }
            set { _availableDependencies = value; }
        }

        /// <summary>
        /// Gets or sets whether to exclude EULAs
        /// </summary>
        public bool ExcludeEULAS
        {
            get { return _excludeEULAs; }
            set { _excludeEULAs = value; }
        }
        
        /// <summary>
        /// Gets the <see cref="SourceDependenciesHandler"/> instance for this <see cref="PackageDependenciesSource"/> instance.
        /// </summary>
        public SourceDependenciesHandler SourceDependenciesHandler { get; }

        /// <summary>
        /// Gets the <see cref="SourceOutputType"/> for this <see cref="PackageDependenciesSource"/> instance.
        /// </summary>
        public override SourceOutputType OutputType { get; }

        /// <summary>
        /// Gets an <see cref="IEnumerable{T}">IEnumerable</see> of <see paramref="MediaFeedDefinition"/> from the source.
        /// </summary>
        /// <returns>An a <see cref="IEnumerable{T}">IEnumerable</see> of <see paramref="MediaFeedDefinition"/> from the source.</returns>
        public IEnumerable<MediaFeedDefinition> GetFeedDefinitions()
        {
            return _feeds;
        }

        public override PackageId GetMainPackage()
        {
            return _mainPackage;
        }

        internal override async Task<Dictionary<PackageMetadata, string>> Export(DeploymentExportInformation exportInfo)
        {
            // Provided packages are rebuilt on every export, so a repeated export does not keep
            // stale entries.
            ProvidedPackages.Clear();
            var sourceDependencies = SourceDependenciesHandler.GetPaths();
            var dependencies = await
                PackageManagerHelper.ListDependenciesAsync(new[] {_mainPackage.PackageString},
                    sourceDependencies, !_availableDependencies, !_excludeEULAs, exportInfo.PackageManager);
            var dependenciesToExport = new List<PackageMetadata>();
            var eulasToExport = new List<PackageMetadata>();
            foreach (var packageMetadata in dependencies)
            {
                // Packages that another source already provides are left out of both the provided
                // list and the export.
                if (!SourceDependenciesHandler.IsPackageASourceDependency(packageMetadata))
                {
                    ProvidedPackages.Add(packageMetadata);
                    // License packages are split out so they are always exported to the pool,
                    // whatever the output type.
                    if (packageMetadata.Plugin == NIPkgPlugin.License)
                    {
                        eulasToExport.Add(packageMetadata);
                    }
                    else
                    {
                        dependenciesToExport.Add(packageMetadata);
                    }
                }
            }

            exportInfo.CancellationToken.ThrowIfCancellationRequested();
            var exportedPackages = new Dictionary<PackageMetadata, string>();
            var exportedPackagesLock = new Object();
            switch (OutputType)
            {
                case SourceOutputType.SelfContained:
                    await ExportPackagesToPool(dependenciesToExport, exportedPackages, exportedPackagesLock, exportInfo);
                    break;
                case SourceOutputType.Partial:
                    // Partial output replaces the feed list, while AbsolutePartial appends to it,
                    // so repeated absolute exports accumulate feeds.
                    _feeds = await GetPackagesFeeds(dependenciesToExport, exportInfo);
                    break;
                case SourceOutputType.AbsolutePartial:
                    _feeds.Add(await GenerateAbsolutePartialFeed(dependenciesToExport, exportInfo));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(OutputType));
            }
            // EULA packages are always self contained
            await ExportPackagesToPool(eulasToExport, exportedPackages, exportedPackagesLock, exportInfo);

            return exportedPackages;
        }
    }
}
