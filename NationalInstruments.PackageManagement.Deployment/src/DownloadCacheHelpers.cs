using System;
using System.IO;
using Microsoft.Win32;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// Locates the local download cache and fills it on a best-effort basis.
    /// </summary>
    public static class DownloadCacheHelpers
    {
        private const string _registryKeyName = @"HKEY_LOCAL_MACHINE\Software\National Instruments\Common\Installer";
        private const string _niDataDirectoryKey = "NIPUBAPPDATADIR";

        /// <summary>
        /// Determines the download cache directory for a given DeploymentExportInformation.
        /// </summary>
        /// <param name="exportInfo">The export information.</param>
        /// <returns>The download cache directory</returns>
        public static string GetDownloadCacheDirectory(DeploymentExportInformation exportInfo)
        {
            // Without a configured cache directory, the path comes from the registry value; if the
            // value is missing, the result is the relative path NI Package Manager\Downloads.
            return string.IsNullOrEmpty(exportInfo.Options?.DownloadCacheDirectory) ?
                            Path.Combine((string)Registry.GetValue(_registryKeyName, _niDataDirectoryKey, string.Empty), "NI Package Manager", "Downloads") :
                            exportInfo.Options.DownloadCacheDirectory;
        }

        /// <summary>
        /// Copies a given package to the download cache for a given DeploymentExportInformation. 
        /// </summary>
        /// <param name="packagePath">The package path.</param>
        /// <param name="exportInfo">The export information.</param>
        public static void CopyPackageToDownloadCache(string packagePath, DeploymentExportInformation exportInfo)
        {
            // Any copy failure is swallowed so caching can never fail an export.
            try
            {
                if (!string.IsNullOrEmpty(packagePath))
                {
                    var packageFileName = Path.GetFileName(packagePath);
                    var destinationFile = Path.Combine(exportInfo.DownloadCacheDirectory, packageFileName);
                    if (!Directory.Exists(exportInfo.DownloadCacheDirectory))
                    {
                        Directory.CreateDirectory(exportInfo.DownloadCacheDirectory);
                    }

                    // Overwrite lets a fresh export replace a cached file with the same name.
                    File.Copy(packagePath, destinationFile, overwrite: true);
                }
            }
            catch (Exception)
            {
                // Best Effort Caching, Ignore errors
            }
        }
    }
}
