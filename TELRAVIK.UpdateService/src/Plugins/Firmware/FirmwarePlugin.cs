/*
 * Finds and installs firmware for the devices the device manager reports as updateable. For the
 * server query it adds one Or group holding, for each device, its model number AND a firmware
 * revision above the current one; each returned element becomes a FirmwareUpdate bound to the
 * plugin's install callbacks and to the device manager. NeedUpdate drops updates that no device
 * needs. Install writes each queued update's extracted image to its target devices while a handler
 * on the device manager forwards progress and collects reboot and error flags, then calls the
 * finished callback once.
 */
namespace TELRAVIK.UpdateService.Plugins.Firmware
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

    /// <summary>
    /// Plugin for firmware updates of the devices the device manager finds. Each image is written
    /// through IDeviceManager.UpdateFirmware, and its progress is passed to the progress report.
    /// </summary>
    public class FirmwarePlugin : Plugin
    {
        protected override uint QueryMaxHitsCritical { get { return 100; } }
        protected override uint QueryMaxHitsNonCritical { get { return 1000; } }

        public override string UpdateMethod
        {
            get { return "Firmware"; }
        }

        public override string PluginType
        {
            get { return "Firmware"; }
        }

        public override int InstallOrder
        {
            get { return 30; }
        }

        /// <summary>
        /// One group per updateable device: its model number, and a firmware revision above the
        /// one it holds.
        /// </summary>
        protected override void CollectPluginSpecificSystemInformation(OptionsUpdateSearchType searchType)
        {
            // The outer Or lets an update match when any single device's group matches.
            this.Pipeline.QueryOpenGroup(WsContentQueryType.Or);
            foreach (Device device in this.Engine.DeviceInfo.UpdateableDevices)
            {
                this.Pipeline.QueryOpenGroup(WsContentQueryType.And);
                this.Pipeline.QueryAddTerm("modelNumber", device.ModelNumber);
                // GreaterThan on the revision's query string makes the server return only
                // revisions newer than the one the device holds.
                this.Pipeline.QueryAddText("firmwareRevision", device.FirmwareRevision.ToQueryString(), false, WsCompareType.GreaterThan);
                this.Pipeline.QueryCloseGroup();
            }

            this.Pipeline.QueryCloseGroup();
        }

        public override Update ParseXml(XmlReader node)
        {
            // The device manager is passed on so that TargetDevices can be worked out later
            // against the devices present at that time.
            return FirmwareUpdate.FromXml(this, node, this.Engine.Context, this.Engine.DeviceInfo);
        }

        /// <summary>
        /// Writes the extracted image of each update to every device it targets, one after the
        /// other, reporting the device's progress under the update's id.
        /// </summary>
        public override void Install(bool interactive, InstallFinished installFinished)
        {
            // Captured by the progress handler: the reboot flags accumulate over all updates,
            // while failed is reset for each one.
            bool rebooting = false;
            bool needsReboot = false;
            bool failed = false;
            string currentId = string.Empty;
            EventHandler<FirmwareUpdateProgressEventArgs> progress = (sender, e) =>
            {
                // Progress is reported under whichever update id is current when the event
                // arrives.
                RefUtils.DoIfValid(this.Engine.ProgressReport, () => this.Engine.ProgressReport.ReportProgress(currentId, e.PercentComplete));
                // With |= a single event that reports rebooting keeps the flag set for the rest of
                // Install.
                rebooting |= e.Rebooting;
                needsReboot |= e.RebootRequired;
                failed |= e.IsError;
            };

            // Subscribed before the loop and removed in finally, so the handler does not stay
            // attached if anything outside the inner try throws.
            this.Engine.DeviceInfo.FirmwareUpdateProgressReported += progress;
            try
            {
                foreach (FirmwareUpdate update in this.UpdatesToInstall.OfType<FirmwareUpdate>())
                {
                    currentId = update.Id;
                    // The reset keeps an error event from the previous update from marking this
                    // one as failed.
                    failed = false;
                    update.OnInstallationBegin();
                    try
                    {
                        // Takes the first file found anywhere below the uncompress folder; an
                        // empty or missing folder throws, which is caught below and marks the
                        // update failed.
                        string image = Directory.GetFiles(update.UncompressLocation, "*", SearchOption.AllDirectories).First();
                        // An exception on one device skips that update's remaining devices, but
                        // the loop moves on to the next update.
                        foreach (Device device in update.TargetDevices)
                        {
                            this.Engine.DeviceInfo.UpdateFirmware(device, image);
                        }
                    }
                    catch (Exception ex)
                    {
                        failed = true;
                        Record.ReportError(this.Engine.Report, ErrorCode.InstallFailed, "FirmwarePlugin.Install", true, ex, "Firmware update {0} failed", update.Id);
                    }

                    // Failed comes either from the catch or from any progress event with IsError
                    // during this update.
                    update.State = failed ? UpdateState.ErrorInstalling : UpdateState.InstallationComplete;
                    // Advanced once per update, whether it failed or not.
                    RefUtils.DoIfValid(this.Engine.ProgressReport, () => this.Engine.ProgressReport.CurrentItem++);
                }
            }
            finally
            {
                this.Engine.DeviceInfo.FirmwareUpdateProgressReported -= progress;
            }

            // Reached only if the loop did not throw; installFinished gets interactive unchanged
            // plus the accumulated reboot flags.
            this.FinishedInstalling = true;
            RefUtils.DoIfValid(installFinished, () => installFinished(interactive, rebooting, needsReboot));
        }
    }

    /// <summary>
    /// A firmware image for one device model, newer than the revision some devices hold.
    /// </summary>
    public class FirmwareUpdate : BasePipelineUpdate
    {
        private readonly IDeviceManager deviceManager;

        protected FirmwareUpdate(IContext context, Action<Update> setInstallAction, Action<Update, Update> setChainedInstallAction, IDeviceManager deviceManager)
            : base(context, setInstallAction, setChainedInstallAction)
        {
            this.deviceManager = deviceManager;
        }

        public string ModelNumber { get; private set; }

        public FirmwareRevision FirmwareRevision { get; private set; }

        /// <summary>
        /// The updateable devices of this model whose firmware is older than this update's.
        /// </summary>
        public IEnumerable<Device> TargetDevices
        {
            get
            {
                // Re-queried and copied to a list on each access: devices of the same model number
                // whose revision is lower than this update's.
                return this.deviceManager.UpdateableDevices.Where(d => d.ModelNumber == this.ModelNumber && d.FirmwareRevision < this.FirmwareRevision).ToList();
            }
        }

        public override bool NeedUpdate()
        {
            if (this.TargetDevices.Any())
            {
                return true;
            }

            // The removal is recorded with its reason before NeedUpdate returns false.
            Record.ReportRemovedUpdate(this.Context, this, "No device found that the firmware applies to.");
            return false;
        }

        public override string PrepareUncompressLocation(string rootFolder, ICollection<string> otherCacheNames)
        {
            // UncompressLocation gets the full path, while only the folder name, the id without
            // illegal file characters, is returned.
            string folder = FileUtils.RemoveIllegalFileChars(this.Id);
            this.UncompressLocation = Path.Combine(rootFolder, folder);
            return folder;
        }

        protected override void ParsePluginXml(XmlReader node)
        {
            // Tracks which of the four named elements have been seen; Validate checks them after
            // the read loop.
            var elements = new XmlUtils.RequiredElements(node.Name, "downloadUrl", "downloadChecksum", "modelNumber", "firmwareRevision");
            while (node.Read())
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    elements.Found(node.Name);
                    // Found records every element name, and elements other than these four are
                    // skipped.
                    switch (node.Name)
                    {
                        case "downloadUrl": this.DownloadUrl = node.ReadString(); break;
                        case "downloadChecksum": this.DownloadChecksum = node.ReadString(); break;
                        case "modelNumber": this.ModelNumber = node.ReadString(); break;
                        case "firmwareRevision": this.FirmwareRevision = new FirmwareRevision(node.ReadString()); break;
                    }
                }
            }

            elements.Validate();
            node.Close();
        }

        public static FirmwareUpdate FromXml(FirmwarePlugin plugin, XmlReader node, IContext context, IDeviceManager deviceManager)
        {
            // The constructor is protected, so FromXml is the way to create an update; the
            // plugin's SetInstall and SetChainedInstall are passed in as its callbacks.
            var update = new FirmwareUpdate(context, plugin.SetInstall, plugin.SetChainedInstall, deviceManager);
            update.ParseXml(node);
            return update;
        }
    }
}
