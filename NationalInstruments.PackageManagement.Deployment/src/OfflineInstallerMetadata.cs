/*
 * Recognizes a local offline installer by the files in its folder and lists the products it
 * carries. GetMetadata checks, on a thread-pool task, that the installer's folder holds
 * bin\suite.dat that deserializes as a MediaSuiteDefinition and bin\Install.exe whose assembly
 * version can be read. It builds an instance only when both checks pass and otherwise yields null.
 * GetProductsListAsync later reads the same suite file and turns each suite entry into a
 * DynamicProduct.
 */
using NationalInstruments.PackageManagement.Core;
using NationalInstruments.PackageManagement.Store;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// Contains metadata for an installer (offline media) that is local.
    /// </summary>
    internal class OfflineInstallerMetadata : IInstallerMetadata
    {
        public OfflineInstallerMetadata(string installerPath, Version installerVersion)
        {
            InstallerPath = installerPath;
            Version = installerVersion;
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
        public static Task<OfflineInstallerMetadata> GetMetadata(string installerPath, CancellationToken cancellationToken)
        {
            // The token only stops the work from starting; once the file checks begin they are not
            // interrupted by cancellation.
            return Task.Run(() =>
            {
                Version installerVersion;
                if (!IsValidOfflineInstaller(installerPath, out installerVersion))
                {
                    return null;
                }
                return new OfflineInstallerMetadata(installerPath, installerVersion);
            }, cancellationToken);
        }

        /// <summary>
        /// The StoreApi argument is not used; products come only from the suite file in the
        /// installer's folder.
        /// </summary>
        public async Task<System.Collections.Generic.IEnumerable<DeployableProduct>> GetProductsListAsync(PackageManager packageManager, StoreApi unused, CancellationToken cancellationToken)
        {
            var suiteFile = Path.Combine(Path.GetDirectoryName(InstallerPath), SuiteFileRelativePath);
            // Select is lazy, so CreateDynamicProduct runs for each suite entry only when the
            // caller enumerates the result, after this task has already completed.
            return await Task.Run(() => MediaSuiteReader.ReadSuite(suiteFile, packageManager).SuiteContents.Select(content => CreateDynamicProduct(content)), cancellationToken);
        }

        private static bool IsValidOfflineInstaller(string installerPath, out Version installerVersion)
        {
            installerVersion = null;

            // Both files are looked up relative to the installer's folder, not the working
            // directory: for D:\media\X.exe the suite file is D:\media\bin\suite.dat.
            var folder = Path.GetDirectoryName(installerPath);
            var suiteFile = Path.Combine(folder, SuiteFileRelativePath);
            var installerExecutable = Path.Combine(folder, InstallExecutableRelativePath);

            // The version lookup runs only when the suite file passes, so installerVersion stays
            // null on any failure.
            return IsValidSuiteFile(suiteFile) && TryGetInstallerVersion(installerExecutable, out installerVersion);
        }

        private static bool IsValidSuiteFile(string suiteFile)
        {
            if (!File.Exists(suiteFile))
            {
                return false;
            }

            // Any read or deserialization error, such as a file that is not JSON for
            // MediaSuiteDefinition, counts as not valid instead of propagating.
            try
            {
                var serializer = new DataContractJsonSerializer(typeof (MediaSuiteDefinition));

                using (var stream = File.OpenRead(suiteFile))
                {
                    var suite = serializer.ReadObject(stream);

                    return suite != null;
                }
            }
            catch
            {
                return false;
            }
        }

        private static bool TryGetInstallerVersion(string installerPath, out Version installerVersion)
        {
            installerVersion = null;

            try
            {
                // GetAssemblyName throws for a missing file or one that is not a .NET assembly;
                // either case reports false with a null version.
                installerVersion = AssemblyName.GetAssemblyName(installerPath).Version;
            }
            catch
            {
                return false;
            }

            return true;
        }

        private static DynamicProduct CreateDynamicProduct(MediaProductDefinition content)
        {
            // The product's version is the suite entry's MajorVersion, and its package is found
            // through the entry's feed paths.
            var packageSource = new FeedPackageSource(new PackageId(content.PackageName, content.PackageVersion, content.Architecture), content.Feeds.Select(feed => feed.Path));
            return new DynamicProduct(content.Name, content.ShortDescription, content.MajorVersion, packageSource);
        }

        /// <summary>
        /// Relative to the installer's own folder; Path.Combine picks the platform's separator.
        /// </summary>
        private static readonly string SuiteFileRelativePath = Path.Combine("bin", "suite.dat");
        private static readonly string InstallExecutableRelativePath = Path.Combine("bin", "Install.exe");
    }
}
