/*
 * Copies the local package manager's installer tree to the export output and puts its
 * Infrastructure packages in the bin folder. Initialize has to run first, because it stops the
 * export when the package manager or its installer folder is missing. ExportCommonFiles copies the
 * installer folder file by file. ExportPackageManagerPackages collects installed package metadata
 * through an event subscription, then fetches the matching packages from the cache or from feeds.
 * Each step reports its share of overall progress, using the weight it is given, through the
 * shared export information object.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.PackageManagement.Core;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// Exports the installer files of the local package manager installation onto the media, laid out as they are there
    /// (Install.exe, bin/...), and the package manager's own packages (Section: Infrastructure) into bin, taken from the
    /// package cache (Installed) or downloaded from the configured feeds (Downloaded).
    /// </summary>
    public class InstalledFilesExporter : IFileExportingStrategy
    {
        public Task Initialize(DeploymentExportInformation exportInfo, double weight)
        {
            // Both checks are needed: an installation that is still registered but whose installer
            // folder is gone would otherwise make Directory.GetFiles in ExportCommonFiles throw on
            // the missing folder.
            if (!exportInfo.PackageManager.IsInstalled() || !Directory.Exists(exportInfo.PackageManager.InstallerDirectory))
            {
                throw new PackageManagerNotInstalledException(exportInfo.PackageManager);
            }
            // Reports this step's weight under the same copying message that the two export steps
            // use.
            exportInfo.ReportOverallCumulativeProgress(weight, LocalizedStrings.DeploymentProgress_CopyingInstallerFiles);
            return Task.CompletedTask;
        }

        public Task ExportCommonFiles(DeploymentExportInformation exportInfo, double weight)
        {
            return Task.Run(() =>
            {
                var source = exportInfo.PackageManager.InstallerDirectory;
                foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    // Strips the source prefix to get a path relative to the installer folder. For
                    // source C:\PM\Installer and file C:\PM\Installer\bin\a.dll, Substring gives
                    // \bin\a.dll and TrimStart gives bin\a.dll. The trim matters because
                    // Path.Combine returns a rooted second argument unchanged, which would drop
                    // OutputDir.
                    var target = Path.Combine(exportInfo.OutputDir, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar));
                    // Subfolders are created for each file as it is copied; CreateDirectory does
                    // nothing when the folder already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    // Overwrites files already in the output, so exporting again into the same
                    // folder does not fail on existing files.
                    File.Copy(file, target, true);
                }
                exportInfo.ReportOverallCumulativeProgress(weight, LocalizedStrings.DeploymentProgress_CopyingInstallerFiles);
            });
        }

        public async Task ExportPackageManagerPackages(DeploymentExportInformation exportInfo, double weight)
        {
            var packageManager = exportInfo.PackageManager;
            var installed = await Task.Run(() =>
            {
                var packages = new System.Collections.Generic.List<string>();
                // The handler is attached before the request starts, so no metadata raised during
                // the request is missed. The finally detaches it even when the wait throws, so
                // later requests on the same package manager do not keep adding to this list.
                packageManager.InstalledPackageMetadataAvailable += Collect;
                try
                {
                    using (var request = packageManager.GetInstalledPackages())
                    {
                        request.WaitUntilRequestCompletes();
                    }
                }
                finally
                {
                    packageManager.InstalledPackageMetadataAvailable -= Collect;
                }
                return packages;

                void Collect(object sender, PackageMetadataEventArgs e)
                {
                    // Keeps only packages in the Infrastructure section and turns each into the
                    // package string built from name, version and architecture, the form the
                    // download and cache requests take.
                    if (e.PackageMetadata.Section == "Infrastructure")
                    {
                        packages.Add(new PackageId(e.PackageMetadata.PackageName, e.PackageMetadata.Version, e.PackageMetadata.Architecture).PackageString);
                    }
                }
            });
            // With no Infrastructure packages found, no request is made, but progress is still
            // reported below.
            if (installed.Any())
            {
                // A null Options, or any output type other than Downloaded, falls back to copying
                // from the local package cache; either request places the files in BinDir.
                var request = exportInfo.Options?.PackageManagerPackagesOutputType == SourceOutputType.Downloaded
                    ? packageManager.DownloadPackage(installed, exportInfo.BinDir, false, NIPkgTransactionFlag.Default)
                    : packageManager.GetFromCache(installed, exportInfo.BinDir, NIPkgTransactionFlag.Default);
                using (request)
                {
                    await Task.Run(() => request.WaitUntilRequestCompletes());
                }
            }
            exportInfo.ReportOverallCumulativeProgress(weight, LocalizedStrings.DeploymentProgress_CopyingInstallerFiles);
        }
    }
}
