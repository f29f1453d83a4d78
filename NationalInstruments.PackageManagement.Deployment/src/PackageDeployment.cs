using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.PackageManagement.Core;
using NationalInstruments.PackageManagement.Store;
using StoreApi = NationalInstruments.PackageManagement.Store.StoreApi;

namespace NationalInstruments.PackageManagement.Deployment
{
#pragma warning disable S3881 // this dispose pattern is fine
    /// <summary>
    /// Used to do an MSI-like export of a group of packages for a system-based deployment.
    /// </summary>
    public sealed class PackageDeployment : IDisposable
#pragma warning restore S3881 // this dispose pattern is fine
    {
        #region Events

        /// <summary>
        /// Alert to consumers when the proxy requires authentication. The handler(s) for this event
        /// must specify the proxy password or provide proxy credentials.
        /// </summary>
        public event EventHandler<ProxyAuthenticationRequiredEventArgs> ProxyAuthenticationRequired;

        /// <summary>
        /// Invoked when a package gets exported.
        /// </summary>
        /// <remarks>
        /// These exported packages are package manager core packages.
        /// This event is not fired if you use a custom IPackageLocatorStrategy
        /// that does not export to a file.
        /// </remarks>
        public event EventHandler<ExportedPackageEventArgs> PackageExported;

        /// <summary>
        /// Invoked when an EULA gets exported.
        /// </summary>
        public event EventHandler<ExportedPackageEventArgs> EulaExported;

        #endregion Events

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageDeployment"/> class.
        /// </summary>
        /// <param name="name">The name of the deployment.</param>
        /// <param name="shortDescription">User-entered Short Description to reference in Media Central.</param>
        /// <param name="product">The product to add (unpacked and installed) to the deployment.</param>
        /// <param name="options">
        /// Inputs, other than the required arguments, that allow you to
        /// customize the exporting behavior.
        /// </param>
        /// <remarks>
        /// DO NOT do any strategies that require network access here. For those, use methods like
        /// GetProductsListAsync.
        /// </remarks>
        public PackageDeployment(string name, string shortDescription, DeployableProduct product, PackageDeploymentOptions options = null)
            : this(name, shortDescription, product, null, null, options)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageDeployment"/> class.
        /// </summary>
        /// <param name="name">The name of the deployment.</param>
        /// <param name="shortDescription">User-entered Short Description to reference in Media Central.</param>
        /// <param name="product">The product to add (unpacked and installed) to the deployment.</param>
        /// <param name="storeApi">StoreApi to use to query the cloud.</param>
        /// <param name="options">
        /// Inputs, other than the required arguments, that allow you to
        /// customize the exporting behavior.
        /// </param>
        /// <remarks>
        /// DO NOT do any strategies that require network access here. For those, use methods like
        /// GetProductsListAsync.
        /// </remarks>
        public PackageDeployment(string name, string shortDescription, DeployableProduct product, StoreApi storeApi, PackageDeploymentOptions options = null)
            : this(name, shortDescription, product, null, storeApi, options)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageDeployment"/> class.
        /// </summary>
        /// <param name="name">The name of the deployment.</param>
        /// <param name="shortDescription">User-entered Short Description to reference in Media Central.</param>
        /// <param name="product">The product to add (unpacked and installed) to the deployment.</param>
        /// <param name="packageManager">PackageManager to use.</param>
        /// <param name="options">
        /// Inputs, other than the required arguments, that allow you to
        /// customize the exporting behavior.
        /// </param>
        /// <remarks>
        /// DO NOT do any strategies that require network access here. For those, use methods like
        /// GetProductsListAsync.
        /// </remarks>
        public PackageDeployment(string name, string shortDescription, DeployableProduct product, PackageManager packageManager,
            PackageDeploymentOptions options = null)
            : this(name, shortDescription, product, packageManager, null, options)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageDeployment"/> class.
        /// </summary>
        /// <param name="packageManager">PackageManager to use.</param>
        /// <param name="options">
        /// Inputs, other than the required arguments, that allow you to
        /// customize the exporting behavior.
        /// </param>
        /// <remarks>
        /// DO NOT do any strategies that require network access here. For those, use methods like
        /// GetProductsListAsync.
        /// </remarks>
        public PackageDeployment(PackageManager packageManager = null, PackageDeploymentOptions options = null)
            : this(null, null, null, packageManager, null, options)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageDeployment"/> class.
        /// </summary>
        /// <param name="name">The name of the deployment.</param>
        /// <param name="shortDescription">User-entered Short Description to reference in Media Central.</param>
        /// <param name="product">The product to add (unpacked and installed) to the deployment.</param>
        /// <param name="packageManager">PackageManager to use.</param>
        /// <param name="storeApi">StoreApi to use to query the cloud.</param>
        /// <param name="options">
        /// Inputs, other than the required arguments, that allow you to
        /// customize the exporting behavior.
        /// </param>
        /// <remarks>
        /// DO NOT do any strategies that require network access here. For those, use methods like
        /// GetProductsListAsync.
        /// </remarks>
        public PackageDeployment(string name, string shortDescription, DeployableProduct product, PackageManager packageManager, StoreApi storeApi, PackageDeploymentOptions options = null)
        {
            // Name and ShortDescription may be null here; they are copied into the suite
            // definition as they are when Export runs.
            Name = name;
            ShortDescription = shortDescription;
            _products = new List<DeployableProduct>();
            // A null product is not added, so the parameterless constructor starts with an empty
            // product list. AddProduct does not make this check.
            if (product != null)
            {
                _products.Add(product);
            }

            // When the caller passes no PackageManager, this instance creates one and owns it.
            // Only in that case does Dispose release it.
            if (packageManager == null)
            {
                packageManager = new PackageManager(null);
                // The session is identified by this assembly's name and version.
                packageManager.InitializeSession(GetType().Assembly.GetName().Name.ToString(), GetType().Assembly.GetName().Version.ToString(), null);
                _shouldDisposePackageManager = true;
            }
            else
            {
                _shouldDisposePackageManager = false;
            }

            _packageManager = packageManager;
            _storeApi = storeApi;
            // Options is never null. Without caller options the defaults are installed packages,
            // no store configuration and the installed-files exporter.
            Options = options ?? new PackageDeploymentOptions(false, null, null);
        }

        #endregion Constructors

        #region Destructor

        /// <summary>
        /// Finalizes an instance of the <see cref="PackageDeployment" /> class.
        /// </summary>
        ~PackageDeployment()
        {
            // The finalizer passes false, so an owned PackageManager is only released through an
            // explicit Dispose call.
            Dispose(false);
        }

        #endregion Destructor

        #region Properties

        /// <summary>
        /// Gets or sets the name of the deployment.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Short Description of the deployment.
        /// </summary>
        public string ShortDescription { get; set; }

        /// <summary>
        /// Gets the max path length that Deployment is comfortable with.
        /// </summary>
        private static int MaxTotalPathLength => 260;

        /// <summary>
        /// Gets the class that handles exporting files.
        /// </summary>
        /// <remarks>
        /// Is never null -- defaults to Installed (if PackageDeploymentOptions is not set).
        /// </remarks>
        public IFileExportingStrategy FileExporter
        {
            // Options.FileExporter has a public setter. This property is non-null only while
            // callers leave that default in place.
            get
            {
                return Options.FileExporter;
            }
        }

        /// <summary>
        /// Gets the language in which the output from this library is localized.
        /// </summary>
        /// <returns>The language as a 2or3-letter abbreviation.</returns>
        public static string ResourceLanguage => LocalizedStrings.ResourceLanguage;

        /// <summary>
        /// Gets more customized options for exporting
        /// </summary>
        public PackageDeploymentOptions Options { get; }

        #endregion Properties

        #region Public functions

        /// <summary>
        /// Adds a product to the deployment.
        /// </summary>
        /// <param name="product">The product to add (unpacked and installed) to the deployment.</param>  
        public void AddProduct(DeployableProduct product)
        {
            _products.Add(product);
        }

        /// <summary>
        /// Adds products to the deployment.
        /// </summary>
        /// <param name="products">The products to add (unpacked and installed) to the deployment.</param>  
        public void AddProducts(IEnumerable<DeployableProduct> products)
        {
            _products.AddRange(products);
        }

        /// <summary>
        /// Retrieves package info for all products in the provided installer.
        /// </summary>
        /// <param name="installerPath">Path to the installer to get packages from.</param>
        /// <param name="cancellationToken">Used to cancel the task if desired.</param>
        /// <returns>All products in the media suite installer.</returns>
        public async Task<IEnumerable<DeployableProduct>> GetDeployableProductsFromInstaller(string installerPath, CancellationToken cancellationToken)
        {
            try
            {
                if (!_packageManager.IsInstalled())
                {
                    throw new PackageManagerNotInstalledException(_packageManager);
                }

                // The metadata is null when the path is blank, the file does not exist, or neither
                // the offline nor the online reader recognises the file.
                var installerMetadata = await GetInstallerMetadata(installerPath, cancellationToken);
                if (installerMetadata == null)
                {
                    throw new InvalidInstallerException(_packageManager);
                }

                if (!IsVersionCompatible(installerMetadata.Version))
                {
                    throw new IncompatibleInstallerVersionException(installerMetadata.Version, _packageManager);
                }

                // An injected _storeApi belongs to the caller and is used but not disposed here.
                // Only an instance created by PopulateStoreApi is disposed by the using block
                // below. A using block over null is allowed and does nothing.
                StoreApi storeApi = null;
                if (_storeApi == null)
                {
                    storeApi = await PopulateStoreApi();
                    cancellationToken.ThrowIfCancellationRequested();
                }

                using (storeApi)
                {
                    // This await stays inside the using block so the store instance is not
                    // disposed while the query is still running.
                    return await installerMetadata.GetProductsListAsync(_packageManager, _storeApi ?? storeApi, cancellationToken);
                }
            }
            catch (OperationCanceledException operationCanceledException)
            {
                // A cancellation requested through the caller's token ends quietly with an empty
                // list. A cancellation from any other token is rethrown.
                if (operationCanceledException.CancellationToken == cancellationToken)
                {
                    return Enumerable.Empty<DeployableProduct>();
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Exports all the packages to the output directory.
        /// </summary>
        /// <param name="outputDir">Directory to export the file to.</param>
        /// <param name="progressReporter">IProgress instance used to update the parent task regarding the progress of the requested operation.</param>
        /// <param name="cancellationToken">Used to cancel the task if desired.</param>
        public async Task Export(string outputDir, IProgress<ExportProgress> progressReporter, CancellationToken cancellationToken)
        {
            // The three event delegates are copied into exportInfo at this point. Handlers
            // attached after Export starts are not seen by this run.
            var exportInfo = new DeploymentExportInformation(_packageManager, outputDir, progressReporter, cancellationToken, PackageExported, EulaExported, ProxyAuthenticationRequired)
            {
                Options = Options
            };
            // The download cache directory is worked out before any directory is created or
            // checked.
            exportInfo.DownloadCacheDirectory = DownloadCacheHelpers.GetDownloadCacheDirectory(exportInfo);
            // When a _storeApi was injected, this returns null and sets exportInfo.StoreApi to the
            // injected instance. In that case the using block disposes nothing.
            var storeApi = await PopulateStoreApi(exportInfo);
            using (storeApi)
            {
                try
                {
                    // The proxy handlers are attached before any network work and detached in the
                    // finally block, so a repeated Export does not stack handlers.
                    exportInfo.PackageManager.ProxyAuthenticationRequired += exportInfo.PackageManager_ProxyAuthenticationRequired;
                    if (exportInfo.StoreApi != null)
                    {
                        exportInfo.StoreApi.ProxyAuthenticationRequired += exportInfo.StoreApi_ProxyAuthenticationRequired;
                    }

                    // A directory that does not exist counts as empty. Any existing content, even
                    // a single file, stops the export before anything is written.
                    if (!IsDirectoryEmpty(outputDir))
                    {
                        throw new IOException("The output directory is not empty.");
                    }

                    // The steps must run in this order: directories first, then the binaries that
                    // need BinDir, then the products, then the suite file that describes them.
                    await CreateDirectories(exportInfo);
                    cancellationToken.ThrowIfCancellationRequested();
                    await CopyBinaries(exportInfo);
                    var mediaSuiteDefinition = await ExportProducts(exportInfo);
                    cancellationToken.ThrowIfCancellationRequested();
                    await GenerateSuiteDefinitionFile(mediaSuiteDefinition, exportInfo);
                }
                catch (PathTooLongException ex)
                {
                    // A too-long path is rewrapped with the 260-character limit and the output
                    // directory, so the caller can report which path was too long.
                    throw new DeploymentPathTooLongException(MaxTotalPathLength, outputDir, exportInfo.PackageManager, ex);
                }
                finally
                {
                    exportInfo.PackageManager.ProxyAuthenticationRequired -= exportInfo.PackageManager_ProxyAuthenticationRequired;
                    if (exportInfo.StoreApi != null)
                    {
                        exportInfo.StoreApi.ProxyAuthenticationRequired -= exportInfo.StoreApi_ProxyAuthenticationRequired;
                    }
                }
            }
        }

        #endregion Public functions

        #region Private helpers

        /// <summary>
        /// Gets the metadata for an installer (online or offline).
        /// </summary>
        /// <param name="installerPath">The path to the installer.</param>
        /// <param name="cancellationToken">Used to cancel the task if desired.</param>
        /// <returns>InstallerMetadata, depending on the type of installer.</returns>
        private static async Task<IInstallerMetadata> GetInstallerMetadata(string installerPath, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(installerPath) || !File.Exists(installerPath))
            {
                return null;
            }

            // The offline reader is tried first. The online reader is only tried when the offline
            // reader returns null.
            return (await OfflineInstallerMetadata.GetMetadata(installerPath, cancellationToken))
                ?? (IInstallerMetadata)(await OnlineInstallerMetadata.GetMetadata(installerPath, cancellationToken));
        }

        /// <summary>
        /// Gets if the installer is from an older version, and is therefore compatible.
        /// </summary>
        /// <param name="version">Version of the installer.</param>
        /// <returns>True if this installer was made with an older version of the product.</returns>
        private bool IsVersionCompatible(Version version)
        {
            // Only major, minor and build are compared. Any revision number in the compiled
            // version is dropped, so an installer from, for example, 23.5.0 is accepted by a
            // 23.5.0.49152 build. Installers newer than that are rejected.
            var curVersion = new Version(NIPkgVersion.kNIPkgVersionStringCompiled);
            var curVersionCleaned = new Version(curVersion.Major, curVersion.Minor, curVersion.Build);
            return version <= curVersionCleaned;
        }

        /// <summary>
        /// Returns a non-null StoreApiConfiguration if one of the products has it set.
        /// </summary>
        /// <returns>Null if none of the products contain a setting, the first non-null product setting otherwise.</returns>
        private StoreApiConfiguration SearchProductsForStoreApiConfiguration()
        {
            // Products are searched in the order they were added, and the first configuration that
            // is not null is used.
            return _products.Select(product => product.FindStoreApiConfiguration())
                            .FirstOrDefault(config => config != null);
        }

        /// <summary>
        /// Retrieves the StoreApi instance if one should be created.
        /// </summary>
        /// <param name="exportInfo">Optional DeploymentExportInformation to store the results in.</param>
        /// <returns>null if the products do not have a StoreApiConfiguration, the created StoreApi otherwise.</returns>
        private async Task<StoreApi> PopulateStoreApi(DeploymentExportInformation exportInfo = null)
        {
            // With an injected store, null is returned so callers never dispose an instance they
            // do not own.
            if (_storeApi != null)
            {
                if (exportInfo != null)
                {
                    exportInfo.StoreApi = _storeApi;
                    exportInfo.SkipStoreSearch = false;
                }

                return null;
            }

            // A configuration in Options takes precedence over any configuration held by the
            // products.
            var config = Options.StoreApiConfiguration ?? SearchProductsForStoreApiConfiguration();
            // With no configuration, store searches are switched off for the export.
            if (config == null)
            {
                if (exportInfo != null)
                {
                    exportInfo.SkipStoreSearch = true;
                }

                return null;
            }

            // Any failure while creating or initialising the store is swallowed and returns null.
            // The export then continues without store data, but SkipStoreSearch has already been
            // set to false.
            try
            {
                if (exportInfo != null)
                {
                    exportInfo.SkipStoreSearch = false;
                }

                var instanceToDispose = new StoreApi(config.UserAgent, config.ProxyServer);
                // The inner catch disposes a half-initialised instance before rethrowing, so a
                // failed InitAsync does not leak it.
                try
                {
                    instanceToDispose.UsePreview = config.UsePreview;
                    if (config.StoreRequestExecutor != null)
                    {
                        instanceToDispose.RequestExecutor = config.StoreRequestExecutor;
                    }

                    // The store is initialised with the current UI culture, so the product data it
                    // returns follows the caller's language.
                    await instanceToDispose.InitAsync(config.ServiceDefinitionFactory, CultureInfo.CurrentUICulture);
                    if (exportInfo != null)
                    {
                        exportInfo.StoreApi = instanceToDispose;
                    }
                }
                catch (Exception)
                {
                    instanceToDispose.Dispose();
                    instanceToDispose = null;
                    throw;
                }

                return instanceToDispose;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a value indicating whether a directory is empty or if it doesn't exist.
        /// </summary>
        /// <param name="path">The path of the directory.</param>
        /// <returns>
        /// A value indicating whether the directory is empty or if it doesn't exist.
        /// </returns>
        private bool IsDirectoryEmpty(string path)
        {
            if (!Directory.Exists(path))
            {
                return true;
            }

            return !Directory.EnumerateFileSystemEntries(path).Any();
        }

        /// <summary>
        /// Creates the required Directories, if they don't already exist.
        /// </summary>
        /// <param name="exportInfo">The DeploymentExportInformation holding the Directories.</param>
        /// <returns>Nothing.</returns>
        private async Task CreateDirectories(DeploymentExportInformation exportInfo)
        {
            // The directory creation runs on a thread-pool thread, so a synchronous file-system
            // call does not block the caller's context.
            await Task.Run(() =>
            {
                exportInfo.ReportOverallProgress(LocalizedStrings.DeploymentProgress_CreatingDirectories);
                Directory.CreateDirectory(exportInfo.OutputDir);
                Directory.CreateDirectory(exportInfo.BinDir);
                Directory.CreateDirectory(exportInfo.FeedsDir);
                Directory.CreateDirectory(exportInfo.PoolDir);
            });
        }

        /// <summary>
        /// Generates the XML for the suite based on the product list.
        /// </summary>
        /// <param name="exportInfo">The DeploymentExportInformation holding the directories.</param>
        /// <returns>The populated MediaSuiteDefinition.</returns>
        private async Task<MediaSuiteDefinition> ExportProducts(DeploymentExportInformation exportInfo)
        {
            exportInfo.ReportOverallProgress(LocalizedStrings.DeploymentProgress_ExportingProducts);
            var mediaSuiteDefinition = new MediaSuiteDefinition
            {
                Name = Name,
                ShortDescription = ShortDescription,
                SuiteContents = new List<MediaProductDefinition>()
            };
            // Each product is given 0.98 of the overall progress, split evenly between products.
            // Of what remains, CopyBinaries reports 0.01 and the suite file reports 0.01.
            var totalProductCount = _products.Count;

            foreach (var product in _products)
            {
                var exportProgress = new Progress<ExportProgress>(obj =>
                {
                    // With four products, each product's 100% maps to 0.245 overall, and a product
                    // at 50% contributes 0.1225. This lambda runs only while products exist, so
                    // totalProductCount is never zero here.
                    var exportProgressCompletedAmtPerProduct = 0.98 / totalProductCount;
                    var perAmt = obj.Percentage * exportProgressCompletedAmtPerProduct;
                    exportInfo.ReportOverallCumulativeProgress(perAmt, obj.Text);
                });
                // The task is kept in a variable so its Exception can be attached to the wrapper
                // thrown below.
                var exportProductTask = product.Export(exportInfo, exportProgress);
                try
                {
                    var exportedProduct = await exportProductTask;
                    mediaSuiteDefinition.SuiteContents.Add(exportedProduct);
                }
                catch
                {
                    // The first product that fails stops the loop. Products after it are not
                    // exported, and the error names the failing product.
                    throw new AggregateException(
                        new NIPkgException(NIPkgResult.DeploymentProductFailed, exportInfo.PackageManager, new string[] { product.ProductDefinition.Name }),
                        exportProductTask.Exception);
                }
            }

            return mediaSuiteDefinition;
        }

        /// <summary>
        /// Serializes the given suite definition to the binaries location.
        /// </summary>
        /// <param name="mediaSuiteDefinition">The suite definition to serialize.</param>
        /// <param name="exportInfo">The DeploymentExportInformation with the export directory to serialize to.</param>
        /// <returns>Nothing.</returns>
        private async Task GenerateSuiteDefinitionFile(MediaSuiteDefinition mediaSuiteDefinition, DeploymentExportInformation exportInfo)
        {
            // The remaining 0.01 of the overall progress is reported before the file is written.
            exportInfo.ReportOverallCumulativeProgress(.01, LocalizedStrings.DeploymentProgress_GeneratingSuiteDefinitionFile);
            var serializeFileTask = Task.Run(() =>
            {
                var json = new DataContractJsonSerializer(typeof(MediaSuiteDefinition));
                // File.Create overwrites an existing suite file. The file is written into BinDir,
                // not into the root of the output directory.
                using (var fileStream = File.Create(Path.Combine(exportInfo.BinDir, DeploymentExportInformation.SuiteDefinitionFileName)))
                {
                    json.WriteObject(fileStream, mediaSuiteDefinition);
                }
            });

            try
            {
                await serializeFileTask;
            }
            catch
            {
                throw new AggregateException(new NIPkgException(NIPkgResult.DeploymentCouldNotCreateSuiteDefinitionFile, exportInfo.PackageManager), serializeFileTask.Exception);
            }
        }

        /// <summary>
        /// Copies the required files for extraction into the binaries location.
        /// </summary>
        /// <param name="exportInfo">The DeploymentExportInformation with the export directory to copy to.</param>
        /// <returns>Nothing.</returns>
        private async Task CopyBinaries(DeploymentExportInformation exportInfo)
        {
            // Each step checks for cancellation first. The weights 0.002, 0.004 and 0.004 add up
            // to the 0.01 share of overall progress.
            exportInfo.CancellationToken.ThrowIfCancellationRequested();
            await FileExporter.Initialize(exportInfo, 0.002);
            exportInfo.CancellationToken.ThrowIfCancellationRequested();
            await FileExporter.ExportCommonFiles(exportInfo, 0.004);
            exportInfo.CancellationToken.ThrowIfCancellationRequested();
            await FileExporter.ExportPackageManagerPackages(exportInfo, 0.004);
        }

        #endregion Private helpers

        #region IDisposable implementation

        bool _disposed;
        bool _shouldDisposePackageManager;
        PackageManager _packageManager;
        StoreApi _storeApi;
        List<DeployableProduct> _products;

        /// <summary>
        /// Free the resources if it hasn't already been disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true /*disposing*/);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the resources, disposing the owned PackageManager when explicitly disposing.
        /// </summary>
        /// <param name="disposing">
        /// True if you want to explicitly dispose, but false if you are in the finalizer.
        /// </param>
        /// <remarks>
        /// In C# destructors are called "finalizers".
        /// </remarks>
        void Dispose(bool disposing)
        {
            // When disposing is false, the PackageManager is not touched, because it may already
            // have been finalised. The instance is marked as disposed in either case.
            if (!this._disposed & disposing)
            {
                if (_shouldDisposePackageManager)
                {
                    _packageManager.Dispose();
                }
            }

            _disposed = true;
        }
        #endregion
    }
}
