/*
 * Keeps the launch-condition evaluator package and the force-toast notice current for the update
 * engine. Initialize must run first: it builds the evaluator wrapper and reads the last
 * force-toast version from configuration. CollectPluginSpecificSystemInformation turns those two
 * versions into query terms. ParseXml turns each server result into an EngineComponentUpdate, and
 * EvaluateUpdates picks the newest usable update of each kind. The chosen evaluator update is
 * downloaded, validated and unpacked synchronously inside EvaluateUpdates, while the Download
 * override does no work of its own.
 */
namespace TELRAVIK.UpdateService.Plugins.EngineComponent
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using TELRAVIK.UpdateService.Common;
    using TELRAVIK.UpdateService.Plugins.Base;

    #endregion Using directives

    public class EngineComponentPlugin : Plugin, IEngineComponents
    {
        #region Constructor

        public EngineComponentPlugin()
        {
        }

        #endregion Constructor

        #region Properties

        protected override uint QueryMaxHitsCritical { get { return 20; } }
        protected override uint QueryMaxHitsNonCritical { get { return 21; } }
        public LaunchConditionEvaluationMsi LaunchConditionEvaluationMsi { get; private set; }
        public ForceToastInfo ForceToastInfo { get; private set; }
        private AstVersion LatestForceToastVersion { get; set; }

        #endregion Properties

        #region Public overriding methods

        public override string UpdateMethod
        {
            get
            {
                return "LaunchConditions";
            }
        }

        public override string PluginType
        {
            get
            {
                return "MSI";
            }
        }

        public override int InstallOrder
        {
            get
            {
                return 10;
            }
        }

        public override bool IsBusy
        {
            get
            {
                return false;
            }
        }

        public override void Initialize(IUpdateEngine engine)
        {
            base.Initialize(engine);

            this.ResetDownloading(true, true);

            this.LaunchConditionEvaluationMsi = new LaunchConditionEvaluationMsi(this.Engine.Context);

            this.ForceToastInfo = ForceToastInfo.None;
            // The force-toast threshold is read from the Options section here; without the setting
            // it is 0.0, so any force-toast update above 0.0 qualifies.
            this.LatestForceToastVersion = new AstVersion(this.Engine.Config.GetString("Options", "ForceToastVersion", "0.0", false));
        }

        /// <summary>
        /// Every EngineComponentUpdate in the input is returned whether or not it is chosen, while
        /// other Update types are dropped by OfType.
        /// </summary>
        public override IEnumerable<Update> EvaluateUpdates(IEnumerable<Update> updates, OptionsUpdateSearchType searchType)
        {
            var updatesOut = new List<Update>();
            EngineComponentUpdate latestUpdate = null;
            EngineComponentUpdate forceToast = null;
            string forceToastDescription = string.Empty;
            foreach (EngineComponentUpdate update in updates.EmptyIfNull().OfType<EngineComponentUpdate>())
            {
                updatesOut.Add(update);

                try
                {
                    if (update.IsLaunchConditionsUpdate)
                    {
                        // Keeps the highest launch-conditions version that is also above the
                        // installed evaluator's version: with evaluator 1.2 and updates 1.1, 1.5
                        // and 1.3 the result is 1.5, and with only 1.1 nothing is chosen.
                        if ((latestUpdate == null || update.UpdateProductVersion > latestUpdate.UpdateProductVersion) && update.UpdateProductVersion > this.LaunchConditionEvaluationMsi.Version)
                        {
                            latestUpdate = update;
                        }
                    }
                    else if (update.IsForceToastUpdate)
                    {
                        // Same selection for force-toast updates against the configured threshold:
                        // with threshold 2.0 and updates 1.9 then 2.4, 1.9 is skipped, 2.4 wins
                        // and its description is kept with it.
                        if (forceToast == null || update.UpdateProductVersion > forceToast.UpdateProductVersion)
                        {
                            if (update.UpdateProductVersion > this.LatestForceToastVersion)
                            {
                                forceToast = update;
                                forceToastDescription = update.Description;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only failures while choosing updates are wrapped here; exceptions from
                    // DownloadAndInstall below propagate unchanged.
                    throw new UpdateServiceException(ErrorType.PluginError, "There was a problem determining which launch conditions update to download.", ex);
                }
            }

            if (latestUpdate != null)
            {
                // The evaluator's Version advances only after DownloadAndInstall returns without
                // throwing, so a failed install leaves the old version in place for the next
                // query.
                this.ResetDownloading(true, true);
                this.DownloadAndInstall(latestUpdate);
                this.LaunchConditionEvaluationMsi.Version = latestUpdate.UpdateProductVersion;
            }

            // ForceToastInfo is replaced on every evaluation, so it reverts to None when the
            // results hold no qualifying force-toast update.
            if (forceToast != null)
            {
                this.ForceToastInfo = new ForceToastInfo(forceToastDescription, forceToast.UpdateProductVersion);
            }
            else
            {
                this.ForceToastInfo = ForceToastInfo.None;
            }

            return updatesOut;
        }

        /// <summary>
        /// Drives the shared Downloader through download, validation and uncompression in that
        /// order on the calling thread, and throws PluginError if the download or validation stage
        /// reports an error.
        /// </summary>
        private void DownloadAndInstall(EngineComponentUpdate update)
        {
            this.Downloader.AddDownload(update);

            this.Downloader.StartDownload();

            // Polls every 100 ms; the loop ends only when the downloader reports an error or
            // completion.
            while (!this.Downloader.IsError && !this.Downloader.Finished)
            {
                UIUtils.ThreadSleep(100);
            }

            // The old cached package is removed only when the download succeeded, so a failed
            // download keeps it.
            var oldMsiCachedPath = this.LaunchConditionEvaluationMsi.CachedMsiPath;
            if (!this.Downloader.IsError && File.Exists(oldMsiCachedPath))
            {
                // Clearing the attributes first lets File.Delete remove a read-only cached copy,
                // which it would otherwise refuse.
                File.SetAttributes(oldMsiCachedPath, FileAttributes.Normal);
                File.Delete(oldMsiCachedPath);
            }

            if (!this.Downloader.IsError)
            {
                this.Downloader.StartValidating(false);
            }
            else
            {
                throw new UpdateServiceException(ErrorType.PluginError, "Error updating Launch Condition Evaluator");
            }

            // Validation can also set IsError, so the flag is checked again before uncompressing.
            if (!this.Downloader.IsError)
            {
                this.Downloader.StartUncompressing();
            }
            else
            {
                throw new UpdateServiceException(ErrorType.PluginError, "Error updating Launch Condition Evaluator");
            }

            // Done is set only after all three stages ran without an exception.
            update.State = UpdateState.Done;
        }

        protected override void CollectPluginSpecificSystemInformation(OptionsUpdateSearchType searchType)
        {
            // Builds an Array group holding two And groups, one per product code, each bounded by
            // the version this plugin currently holds for that product.
            this.Pipeline.QueryOpenGroup(WsContentQueryType.Array);

            // Launch Conditions
            {
                this.Pipeline.QueryOpenGroup(WsContentQueryType.And);
                this.Pipeline.QueryAddTerm("updateProductCode", UpdateConstants.LaunchConditionsUpc.ToString());
                var version = this.LaunchConditionEvaluationMsi.Version.ToString();
                this.Pipeline.QueryAddText("updateProductVersion", version, false, WsCompareType.LessThan);
                // Only the launch-conditions group also bounds minimumVersionTheUpdateWillUpdate
                // by the current evaluator version; the force-toast group has no such term.
                this.Pipeline.QueryAddText("minimumVersionTheUpdateWillUpdate", version, false, WsCompareType.GreaterThanOrEqualTo);
                this.Pipeline.QueryCloseGroup();
            }

            // Force Toast
            {
                this.Pipeline.QueryOpenGroup(WsContentQueryType.And);
                this.Pipeline.QueryAddTerm("updateProductCode", UpdateConstants.ForceToastUpc.ToString());
                var version = this.LatestForceToastVersion.ToString();
                this.Pipeline.QueryAddText("updateProductVersion", version, false, WsCompareType.LessThan);
                this.Pipeline.QueryCloseGroup();
            }

            this.Pipeline.QueryCloseGroup();
        }

        public override Update ParseXml(XmlReader node)
        {
            return EngineComponentUpdate.FromXml(this, node, this.Engine.Context);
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
            // We don't need any suite folders for these
        }

        public override void Download(DownloadFinished downloadFinished)
        {
            // Nothing is fetched in this step; the callback fires at once, and a null callback is
            // skipped.
            downloadFinished?.Invoke();
        }

        public override void Validate(bool preValidate, ValidationFinished validationFinished)
        {
            // Validation and uncompression for these updates run directly through the Downloader
            // in DownloadAndInstall, so reaching these overrides is treated as an internal error.
            throw new UpdateServiceException(ErrorType.InternalError, "Validate should not be called for launch conditions plugin");
        }

        public override void Uncompress(UncompressFinished uncompressFinished)
        {
            throw new UpdateServiceException(ErrorType.InternalError, "Uncompress should not be called for launch conditions plugin");
        }

        #endregion Public overriding methods
    }
}
