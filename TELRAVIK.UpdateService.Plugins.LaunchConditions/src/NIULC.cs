/*
 * Keeps a local launch-condition evaluator MSI and a force-toast version up to date through the
 * update pipeline. The plugin adds a query for both product codes built from the versions it
 * currently holds, and each XML entry that comes back is parsed into a LaunchConditionsUpdate that
 * downloads to a temp file and uncompresses to the evaluator's write path. EvaluateUpdates picks
 * the newest qualifying update of each kind. It then runs the evaluator's download, validation and
 * uncompression synchronously, records the new version, and reports the toast to the engine. The
 * plugin's own download, validate and uncompress stages do no work here: Download only signals
 * completion, and Validate and Uncompress throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.Plugins.Base;

namespace TELRAVIK.UpdateService.Plugins.LaunchConditions
{
    public class LaunchConditionsUpdate : BasePipelineUpdate
    {
        /// <summary>
        /// Protected, so instances are built through FromXml, which passes no-op install and
        /// chained-install actions.
        /// </summary>
        protected LaunchConditionsUpdate(IContext context, Action<Update> setInstallAction, Action<Update, Update> setChainedInstallAction)
            : base(context, setInstallAction, setChainedInstallAction)
        {
        }

        public override bool ReplaceUncompressLocation { get { return false; } }

        public AstGuid UpdateProductCode { get; private set; }

        public AstVersion UpdateProductVersion { get; private set; }

        protected override void ParsePluginXml(XmlReader node)
        {
            RefUtils.Validate(node, "node");

            // Each matched element adds one, repeats included, and after the reader is exhausted
            // the total must equal four.
            uint fieldCount = 0;
            try
            {
                while (node.Read())
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        switch (node.Name)
                        {
                            case "downloadUrl":
                                DownloadUrl = node.ReadString();
                                fieldCount++;
                                break;
                            case "downloadChecksum":
                                DownloadChecksum = node.ReadString();
                                fieldCount++;
                                break;
                            case "updateProductCode":
                                UpdateProductCode = new AstGuid(node.ReadString());
                                fieldCount++;
                                break;
                            case "updateProductVersion":
                                UpdateProductVersion = VersionUtils.ConvertToVersion(node.ReadString());
                                fieldCount++;
                                break;
                        }
                    }
                }

                if (fieldCount != 4)
                {
                    throw new ArgumentException("Not all required information present");
                }
            }
            catch (Exception e)
            {
                // Every failure, including the missing-field exception above and bad GUID or
                // version text, is rethrown as one ArgumentException with the original as its
                // inner exception.
                throw new ArgumentException("Failed to parse update plugin", e);
            }

            // Reached only when parsing succeeded; on failure the reader is left open for the
            // caller.
            node.Close();
        }

        public static LaunchConditionsUpdate FromXml(LaunchConditionsPlugin plugin, XmlReader node, IContext context)
        {
            // GetTempFileName creates an empty uniquely named file to download into, and
            // uncompression targets the evaluator's write path, so a successful install overwrites
            // the evaluator in place.
            var result = new LaunchConditionsUpdate(context, u => { }, (u1, u2) => { }) { DownloadLocation = Path.GetTempFileName(), UncompressLocation = plugin.LaunchConditionEvaluationMsi.WritePath };
            result.ParseXml(node);

            return result;
        }

        /// <summary>
        /// Always true; choosing between updates happens in LaunchConditionsPlugin.EvaluateUpdates
        /// instead.
        /// </summary>
        public override bool NeedUpdate()
        {
            return true;
        }
    }

    public class LaunchConditionsPlugin : Plugin, IUpdatePlugin
    {
        public LaunchConditionsPlugin()
        {
        }

        protected override uint QueryMaxHitsCritical
        {
            get { return 20; }
        }

        protected override uint QueryMaxHitsNonCritical
        {
            get { return 21; }
        }

        public LaunchConditionEvaluationMsi LaunchConditionEvaluationMsi { get; private set; }

        public AstVersion ForceToastVersion { get; private set; }

        public override string UpdateMethod { get { return "LaunchConditions"; } }

        public override string PluginType { get { return "MSI"; } }

        public override int InstallOrder { get { return 10; } }

        public override bool IsBusy { get { return false; } }

        public override void Initialize(IUpdateEngine engine)
        {
            base.Initialize(engine);

            ResetDownloading(true, true);

            LaunchConditionEvaluationMsi = new LaunchConditionEvaluationMsi(Engine.Context);
            // The config value falls back to "0.0" when the option is absent.
            ForceToastVersion = new AstVersion(Engine.Config.GetString("Options", "ForceToastVersion", "0.0", false));
        }

        public override IEnumerable<Update> EvaluateUpdates(IEnumerable<Update> updates, OptionsUpdateSearchType searchType)
        {
            LaunchConditionsUpdate downloadedMsiUpdate = null;
            LaunchConditionsUpdate toastUpdate = null;
            String toastString = String.Empty;

            List<Update> result = new List<Update>();
            // Items that are not LaunchConditionsUpdate are dropped from the result, while every
            // LaunchConditionsUpdate is returned whether or not it gets selected.
            foreach (var update in RefUtils.EmptyIfNull(updates).OfType<LaunchConditionsUpdate>())
            {
                result.Add(update);
                try
                {
                    if (UpdateConstants.LaunchConditionsUpc.Equals(update.UpdateProductCode))
                    {
                        // The comparisons are strict. With the evaluator at 1.2 and candidates
                        // 1.1, 1.2, 1.5 and 1.3, only 1.5 and 1.3 beat 1.2, and 1.5 wins whatever
                        // the order.
                        if ((null == downloadedMsiUpdate || update.UpdateProductVersion > downloadedMsiUpdate.UpdateProductVersion) && update.UpdateProductVersion > LaunchConditionEvaluationMsi.Version)
                        {
                            downloadedMsiUpdate = update;
                        }
                    }
                    else if (UpdateConstants.ForceToastUpc.Equals(update.UpdateProductCode))
                    {
                        // Same rule against ForceToastVersion: the highest version strictly above
                        // it wins, and its Description becomes the toast text.
                        if (null == toastUpdate || update.UpdateProductVersion > toastUpdate.UpdateProductVersion)
                        {
                            if (update.UpdateProductVersion > ForceToastVersion)
                            {
                                toastUpdate = update;
                                toastString = update.Description;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception while comparing aborts the whole evaluation as a critical
                    // error, so nothing is downloaded.
                    throw new UpdateServiceException(ErrorType.CriticalError, "There was a problem determining which launch conditions update to download.", e);
                }
            }

            if (null != downloadedMsiUpdate)
            {
                // The evaluator's version is updated only after DownloadAndInstall returns, so a
                // thrown download error leaves the old version in place for the next query.
                ResetDownloading(true, true);
                DownloadAndInstall(downloadedMsiUpdate);
                LaunchConditionEvaluationMsi.Version = downloadedMsiUpdate.UpdateProductVersion;
            }

            if (null != toastUpdate)
            {
                // The toast is only reported here, and ForceToastVersion itself is not changed.
                Engine.FoundForceToast(toastString, toastUpdate.UpdateProductVersion);
            }

            return result;
        }

        private void DownloadAndInstall(LaunchConditionsUpdate update)
        {
            Downloader.AddDownload(update);
            Downloader.StartDownload();
            // Blocks the calling thread, polling every 100 ms until the downloader finishes or
            // reports an error, with no timeout.
            while (!Downloader.IsError && !Downloader.Finished)
            {
                UIUtils.ThreadSleep(100);
            }

            // The cached copy of the MSI is deleted after every download attempt, even a failed
            // one. Its attributes are reset first so that a read-only file can still be removed.
            string cachedMsi = LaunchConditionEvaluationMsi.CachedMsiPath;
            if (File.Exists(cachedMsi))
            {
                File.SetAttributes(cachedMsi, FileAttributes.Normal);
                File.Delete(cachedMsi);
            }

            // Validation runs only after a clean download, and the check before uncompressing
            // catches errors raised during validation.
            if (!Downloader.IsError)
            {
                Downloader.StartValidating(false);
            }
            else
            {
                throw new UpdateServiceException(ErrorType.CriticalError, "Error updating Launch Condition Evaluator");
            }

            if (!Downloader.IsError)
            {
                Downloader.StartUncompressing();
            }
            else
            {
                throw new UpdateServiceException(ErrorType.CriticalError, "Error updating Launch Condition Evaluator");
            }

            update.State = UpdateState.Installed;
        }

        protected override void CollectPluginSpecificSystemInformation(OptionsUpdateSearchType searchType)
        {
            // Builds an And group around two Or groups. The first carries the evaluator's product
            // code with its current version as both the exact and the minimum-version comparison
            // value. The second carries the force-toast product code with ForceToastVersion.
            Pipeline.QueryOpenGroup(WsContentQueryType.And);
            Pipeline.QueryOpenGroup(WsContentQueryType.Or);
            Pipeline.QueryAddTerm("updateProductCode", UpdateConstants.LaunchConditionsUpc.ToString());
            string launchConditionVersion = LaunchConditionEvaluationMsi.Version.ToString();
            Pipeline.QueryAddText("updateProductVersion", launchConditionVersion, false, WsCompareType.Equal);
            Pipeline.QueryAddText("minimumVersionTheUpdateWillUpdate", launchConditionVersion, false, WsCompareType.LessThan);
            Pipeline.QueryCloseGroup();
            Pipeline.QueryOpenGroup(WsContentQueryType.Or);
            Pipeline.QueryAddTerm("updateProductCode", UpdateConstants.ForceToastUpc.ToString());
            // The variable is reused to hold the force-toast version text.
            launchConditionVersion = ForceToastVersion.ToString();
            Pipeline.QueryAddText("updateProductVersion", launchConditionVersion, false, WsCompareType.Equal);
            Pipeline.QueryCloseGroup();
            Pipeline.QueryCloseGroup();
        }

        public override Update ParseXml(XmlReader node)
        {
            return LaunchConditionsUpdate.FromXml(this, node, Engine.Context);
        }

        public override void CancelCatalog()
        {
        }

        public override void PrepareDownloadAndInstall(string suiteFolder)
        {
        }

        protected override void PrepareUncompressPaths()
        {
        }

        protected override void PrepareSuitePaths(string suiteFolder)
        {
        }

        /// <summary>
        /// There is nothing to do at this stage, so the callback is invoked at once when given. The
        /// real download happens inside EvaluateUpdates.
        /// </summary>
        public override void Download(DownloadFinished downloadFinished)
        {
            if (null != downloadFinished) downloadFinished();
        }

        public override void Validate(bool preValidate, ValidationFinished validationFinished)
        {
            // Validation runs through the downloader inside DownloadAndInstall, so reaching this
            // override is treated as an internal error.
            throw new UpdateServiceException(ErrorType.InternalError, "Validate should not be called for launch conditions plugin");
        }

        public override void Uncompress(UncompressFinished uncompressFinished)
        {
            throw new UpdateServiceException(ErrorType.InternalError, "Uncompress should not be called for launch conditions plugin");
        }
    }
}
