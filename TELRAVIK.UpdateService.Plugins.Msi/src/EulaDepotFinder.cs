using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    /// <summary>
    /// This class is useful for finding the best available locations of EULA depots.
    /// </summary>
    public class EulaDepotFinder : AstDisposable
    {
        /// <summary>
        /// bestEulaDepotVersion starts as a default AstVersion. A candidate is only accepted when
        /// its version is strictly greater than the best one held so far.
        /// </summary>
        private AstVersion bestEulaDepotVersion;
        private string bestEulaDepotPath;
        private string installedEulaDepotPath;
        private string extractedEulaDepotPath;
        private IUpdateEngine engine;
        private IFileCompression uncompressor;

        /// <summary>
        /// Construct an EulaDepotFinder
        /// </summary>
        /// <param name="engine">The update engine in use.</param>
        /// <param name="uncompressor">Optional. The uncompressor to use if a EULA depot must be extracted.</param>
        public EulaDepotFinder(IUpdateEngine engine, IFileCompression uncompressor = null)
        {
            // This is the baseline that every candidate depot version must exceed.
            this.bestEulaDepotVersion = new AstVersion();

            if (engine != null)
            {
                // This is the fallback path, returned when no zipped depot was accepted. It stays
                // null when engine is null.
                this.installedEulaDepotPath = engine.Context.EulaDepotInstalledPath;
            }

            this.engine = engine;
            // Zip extraction is the default when no uncompressor is supplied.
            this.uncompressor = (uncompressor != null) ? uncompressor : new ZipFileCompression();
        }

        /// <summary>
        /// Given an input root directory and a UpdateInfoEulaDepot this function will determine if the highest available EULA depot
        /// should be updated to the one at eulaDepotFileCompressedPath. If so, eulaDepotFileCompressedPath is cached as the highest available
        /// EULA depot.
        /// </summary>
        /// <param name="rootPath">If UpdateInfoEulaDepot::RelativePathToZip is relative, then it is appended onto this path</param>
        /// <param name="eulaDepot">The EULA depot to consider.</param>
        public void FindEulaDepot(string rootPath, UpdateInfoEulaDepot eulaDepot)
        {
            if (eulaDepot == null)
            {
                return;
            }

            // When versions are equal, the first depot found wins. A newer version whose zip is
            // missing is reported and skipped, and the previous best is kept.
            if (eulaDepot.Version > this.bestEulaDepotVersion)
            {
                string eulaDepotFileCompressedPath = Path.Combine(rootPath,
                                                                  eulaDepot.RelativePathToZip);

                if (File.Exists(eulaDepotFileCompressedPath))
                {
                    this.bestEulaDepotVersion = eulaDepot.Version;
                    this.bestEulaDepotPath = eulaDepotFileCompressedPath;
                }
                else
                {
                    // This dereferences engine, so engine must be non-null whenever a newer depot
                    // file is missing.
                    Record.ReportError(this.engine.Report,
                                       ErrorCode.UpdateServicePluginProcessorError,
                                       "EulaDeplotFinder.FindEulaDepot",
                                       false,
                                       null,
                                       "Could not use EULA depot at path {0} because file does not exist: {1}", rootPath, eulaDepotFileCompressedPath);
                }
            }
        }

        /// <summary>
        /// Gets the path location of the highest version EULA depot.
        /// </summary>
        /// <returns>The path to the highest version EULA depot folder, or the path to the EulaDepot directory of the Installed Entitlements folder
        /// (for EulaDepotFinder objects created without a zip file).</returns>
        public string FindEulaDepot()
        {
            // If no depot was accepted, nothing is extracted and the installed path is returned,
            // which may be null.
            if (string.IsNullOrEmpty(this.bestEulaDepotPath))
            {
                return this.installedEulaDepotPath;
            }

            // Each call extracts into a new folder. Only the last folder extracted is remembered
            // for cleanup on dispose.
            this.ExtractBestEulaDepot();
            return this.extractedEulaDepotPath;
        }

        private void ExtractBestEulaDepot()
        {
            string extractionRoot = this.engine.Context.UpdateServiceAppDataFolder;
            this.extractedEulaDepotPath = Path.Combine(extractionRoot, "EulaDepot");
            // The loop picks a folder name that does not exist yet, trying "EulaDepot" first and
            // then "EulaDepot" followed by a random number from 0 to 9999. It never reuses
            // existing content.
            while (Directory.Exists(this.extractedEulaDepotPath))
            {
                var r = new Random();
                string name = "EulaDepot" + r.Next(10000);
                this.extractedEulaDepotPath = Path.Combine(extractionRoot, name);
            }

            Directory.CreateDirectory(this.extractedEulaDepotPath);
            this.uncompressor.Uncompress(this.bestEulaDepotPath, this.extractedEulaDepotPath);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported.")]
        protected override void DisposeResources()
        {
            // When SaveWork is set, the extracted folder is left on disk. A failure to delete it
            // is reported rather than thrown, so disposal always completes.
            base.DisposeResources();

            Exception exc = null;
            try
            {
                // This uses engine, so nothing is deleted for an instance built with a null engine.
                if (this.engine != null && !this.engine.Context.SaveWork && Directory.Exists(this.extractedEulaDepotPath))
                {
                    FileUtils.ReallyDeleteDirectory(new DirectoryInfo(this.extractedEulaDepotPath), false);
                }
            }
            catch (Exception e)
            {
                exc = e;
            }

            if (exc != null)
            {
                Record.ReportError(this.engine.Report, ErrorCode.UpdateServiceCribbedError, "EulaDeplotFinder:DisposeResources", false, exc, "There was an error deleting the eula depot directory");
            }
        }
    }
}
