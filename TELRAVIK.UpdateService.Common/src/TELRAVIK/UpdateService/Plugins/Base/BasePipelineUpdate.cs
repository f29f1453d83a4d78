using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.Plugins;

namespace TELRAVIK.UpdateService.Plugins.Base
{
    /// <summary>
    /// This class holds much of the basic methods and data required to use the base update plugin
    /// framework.
    /// </summary>
    public abstract class BasePipelineUpdate : Update, IDownloadable
    {
        /// <summary>
        /// When derived classes encounter an update element, they parse relevant file-type-specific
        /// XML here
        /// </summary>
        /// <param name="node">Update node</param>
        protected abstract void ParsePluginXml(XmlReader node);

        // The core ID used to set up chaining for suite updates, if it exists
        protected string CoreId { get; set; }

        // The more-info url of the update, as given in the update XML
        protected string MoreInfoUrl { get; private set; }

        /// <summary>
        /// Constructor for the update
        /// </summary>
        /// <param name="context"> Update context </param>
        /// <param name="setInstallAction">Delegate used to attempt installation of updates in this plugin</param>
        /// <param name="setChainedInstallAction">Delegate used to attempt chained installation of updates in this plugin</param>
        protected BasePipelineUpdate(IContext context, Action<Update> setInstallAction, Action<Update, Update> setChainedInstallAction)
            : base(context, setInstallAction, setChainedInstallAction)
        {
            // Starts empty rather than null, so code that reads it before any Prepare step sees no
            // location instead of failing on null.
            UncompressLocation = string.Empty;
        }

        /// <summary>
        /// This override separates the regular update URL from specific updates this plugin might provide special
        /// URLs on
        /// </summary>
        public override string Url
        {
            // A urlOverride sets base.Url and takes priority. The plain url element only shows
            // through when no override was parsed.
            get { return !string.IsNullOrEmpty(base.Url) ? base.Url : MoreInfoUrl; }
            protected set { base.Url = value; }
        }

        private string downloadLocation;

        /// <summary>
        /// If a download target location cannot be obtained from the update itself, the plugin
        /// can be polled for one. The interface defaults to the UpdateTempDir
        /// </summary>
        public virtual string DownloadLocation
        {
            get
            {
                // The path is computed once and then cached. DisplayName and DownloadChecksum must
                // already be set by parsing before the first read, or the cached name will lack
                // them.
                if (downloadLocation == null)
                {
                    // The name is display name plus checksum plus ".tmp", with illegal file
                    // characters stripped. For example, "Driver 2.1" with checksum "ab12" gives
                    // "Driver 2.1ab12.tmp" under the update temp directory.
                    downloadLocation = Path.Combine(
                        Context.UpdateTempFileDir,
                        FileUtils.RemoveIllegalFileChars(FormattableString.Invariant($"{DisplayName}{DownloadChecksum}.tmp")));
                }

                return downloadLocation;
            }

            protected set { downloadLocation = value; }
        }

        /// <summary>
        /// This is a POTENTIAL download target location - this definitely won't be
        /// the target if this update is compressed and not extracted, but for all other
        /// types it's the extracted location in the temp folder.
        /// </summary>
        public string UncompressLocation { get; protected set; }

        /// <summary>
        /// When being called to PrepareUncompressLocation, the plugin will find the
        /// package in the repo and unzip to here - but should it unzip to a new folder,
        /// or should it overwrite files in the existing folder if the folder already exists?
        /// If it should overwrite, return true from this parameter.
        /// </summary>
        public virtual bool ReplaceUncompressLocation
        {
            get { return false; }
        }

        /// <summary>
        /// Returns the unique folder name. By default this is the extracted folder override
        /// given in the update XML. Update plugins may override this property.
        /// </summary>
        public virtual string ExtractedFolderName
        {
            get { return ExtractedFolderOverride; }
        }

        /// <summary>
        /// The extracted folder name to use when unzipping the update, passed via the updateSet.xml
        /// </summary>
        public string ExtractedFolderOverride { get; protected set; }

        /// <summary>
        /// If the update is a member of a suite, the folder where this
        /// update was expanded from its archive
        /// </summary>
        public string LocationInSuite { get; protected set; }

        /// <summary>
        /// If the update was uncompressed directly (not in a suite)
        /// into another location, this is it.
        /// </summary>
        public string Destination { get; protected set; }

        #region Download Status Queries

        /// <summary>
        /// This is helpful for plugins property implement the ready-to-install computed property
        /// </summary>
        public bool DownloadVerified
        {
            get
            {
                // True once the state has moved past Verifying, which relies on the UpdateState
                // ordering that Follows uses.
                return State.Follows(UpdateState.Verifying);
            }
        }

        /// <summary>
        /// This is helpful for plugins property implement the ready-to-install computed property
        /// </summary>
        public bool DownloadUncompressed
        {
            get
            {
                // True once the state has moved past Extracting, which relies on the same
                // UpdateState ordering.
                return State.Follows(UpdateState.Extracting);
            }
        }

        #endregion // Download Status Queries

        public virtual string DownloadName
        {
            get
            {
                return DisplayName;
            }
        }

        public UpdateInfo UpdateInfo { get; protected set; }

        public override void EvaluateUpdateWarnings(
            bool includeChildUpdates,
            ISet<string> processedUpdates,
            ISerialNumberManager serialNumberManager,
            IUpdateOptions options)
        {
            // Base warnings are evaluated first. The checks below only add flags with |= and never
            // clear what the base set.
            base.EvaluateUpdateWarnings(includeChildUpdates, processedUpdates, serialNumberManager, options);

            // Check IE version and file system
            if (!OSUtils.UpdateCompatibleWithInternetExplorer(this, true, Context.Registry, Context.Report))
            {
                Warnings |= UpdateWarnings.IEVersion;
            }

            if (!OSUtils.UpdateCompatibleWithFileSystem(this, true, Context))
            {
                Warnings |= UpdateWarnings.Fat32;
            }

            // Since BasePipelineUpdates are created from packages in the a download cache locally when going offline, if a
            // download URL is missing, then the product is not downloaded.
            if (string.IsNullOrEmpty(DownloadUrl))
            {
                // Without a download URL there is nothing to fetch, so the update can only be
                // shown, never installed from here.
                Warnings |= UpdateWarnings.InformationOnly;
            }
        }

        #region Download-related plugin entry points

        public virtual bool PreValidate(IFileValidation fileValidator)
        {
            // By default nothing is pre-validated, so the downloader always fetches the file.
            return false;
        }

        public virtual void OnDownloadPending()
        {
            State = UpdateState.Pending;
        }

        public virtual void OnDownloadStageBegin()
        {
            State = UpdateState.DownloadPending;
        }

        public virtual void OnDownloadBegin()
        {
            State = UpdateState.Downloading;
        }

        public virtual void OnDownloadError()
        {
            State = UpdateState.ErrorDownloading;
        }

        public virtual void OnDownloadCancel()
        {
            // Cancelling adds the Paused flag on top of the current state instead of replacing it,
            // so the stage that was reached is kept.
            State |= UpdateState.Paused;
        }

        public virtual void OnDownloadResume()
        {
            State = UpdateState.DownloadResuming;
        }

        public virtual void OnDownloadComplete()
        {
            State = UpdateState.DownloadComplete;
        }

        #endregion

        #region Verification methods

        public virtual void OnVerificationBegin()
        {
            State = UpdateState.Verifying;
        }

        public virtual void OnDownloadVerified()
        {
            State = UpdateState.VerificationComplete;
        }

        #endregion

        #region Extraction methods

        public virtual void OnExtractionBegin()
        {
            State = UpdateState.Extracting;
        }

        public virtual void OnExtractionComplete()
        {
            // Extraction is finished, so the archive in the temp folder is no longer needed.
            if (File.Exists(DownloadLocation))
            {
                try
                {
                    File.Delete(DownloadLocation);
                }
                catch (IOException)
                {
                    // It's possible that the download thread may still have the file locked
                    // while the extract thread tries to delete it
                }
            }

            // The state is set whether or not the delete succeeded. A locked file is simply left
            // in place.
            State = UpdateState.ExtractionComplete;
        }

        public virtual void OnStateChangePending()
        {
            State = UpdateState.Pending;
        }

        #endregion

        public virtual void OnInstallationBegin()
        {
            State = UpdateState.Installing;
        }

        /// <summary>
        /// In general, a plugin can set <code>UncompressLocation</code> and
        /// it can have its location overridden by <code>PrepareSuiteLocation</code>.
        /// If the plugin has to guess/create an extracted location (if it's
        /// <code>OverrideExists</code> and <code>ReplaceUncompressLocation</code>, try
        /// to remove that and add the <code>uncompressLocation</code>, but if that doesn't
        /// exist, return an empty string.
        /// </summary>
        /// <param name="rootFolder">Root folder for updates with a root folder</param>
        /// <param name="otherCacheNames">Uncompressed locations for other updates</param>
        /// <returns>Desired uncompress location, or empty string</returns>
        public virtual string PrepareUncompressLocation(string rootFolder, ICollection<string> otherCacheNames)
        {
            return string.Empty;
        }

        /// <summary>
        /// When this update is part of a suite, this method is called to find
        /// the expanded location of the update in a suite. Only when that update
        /// is found should <code>LocationInSuite</code> be set. This method should
        /// NOT rely on <code>PrepareUncompressLocation</code> to have been called,
        /// because its unpredictable whether a suite or an individual update will
        /// determine the <code>UncompressLocation</code> first.
        /// </summary>
        /// <param name="suitePath">Location of the expanded suite package</param>
        /// <param name="updatesSubfolder">Folder holding packages containing updates</param>
        /// <param name="otherSuiteLocations">All found suite locations</param>
        /// <returns>Location of the expanded suite package containing this update</returns>
        public virtual string PrepareSuiteLocation(string suitePath, string updatesSubfolder, ICollection<string> otherSuiteLocations)
        {
            return string.Empty;
        }

        public override bool CanChainTo(Update other)
        {
            var basePipelineOther = other as BasePipelineUpdate;
            // Chaining matches the other update's CoreId against this update's chainTo criteria
            // ids. Only the id is compared here; the version bounds are not. If that fails, the
            // base rules decide.
            if (basePipelineOther != null &&
                ChainingCriteria.Any(critereon => critereon.Id != null && critereon.Id == basePipelineOther.CoreId))
            {
                return true;
            }

            return base.CanChainTo(other);
        }

        public override bool OverridesUpdate(Update other)
        {
            var pipelineUpdate = other as BasePipelineUpdate;
            // An override listed by CoreId hides the other update. A null CoreId only matches if
            // the set itself contains null.
            if (pipelineUpdate != null && OverrideUpdates.Contains(pipelineUpdate.CoreId))
            {
                return true;
            }

            return base.OverridesUpdate(other);
        }

        #region Parsing

        /// <summary>
        /// Parse the update XML
        /// </summary>
        public void ParseXml(XmlReader xml)
        {
            if (xml == null)
            {
                return;
            }

            // Moves onto the root element. Its name is handed to RequiredElements and checked
            // against "update" below.
            xml.Read();

            var required = new XmlUtils.RequiredElements(
                xml.Name,
                "productName",
                "ID",
                "displayVersion",
                "critical",
                "softwareType",
                "requiresSSP",
                "plugin");

            try
            {
                if (xml.Name.Equals("update", StringComparison.Ordinal))
                {
                    // Set defaults, values can be overridden if present in the update xml
                    Severity = UpdateSeverity.None;
                    // Parsing is reset to "not rejected" and "compatible" before the child
                    // elements are read. Only targetClient and locale can change these, and both
                    // of them stop parsing early.
                    IsRejected = false; // rejections happen for locale and OS, not for filesystem or repo access
                    IsCompatible = true;

                    while (xml.Read())
                    {
                        if (xml.NodeType == XmlNodeType.Element)
                        {
                            if (xml.Name.Equals("targetClient", StringComparison.Ordinal))
                            {
                                // The attribute has to be read before ReadString, because
                                // ReadString moves the reader off the element.
                                var minVer = xml.GetAttribute("minimumVersion");

                                var targetClient = xml.ReadString();
                                if ((targetClient.Equals("Update Service", StringComparison.OrdinalIgnoreCase) ||
                                     targetClient.Equals("UpdateService", StringComparison.OrdinalIgnoreCase) ||
                                     targetClient.Equals("Both", StringComparison.OrdinalIgnoreCase)) && minVer != null)
                                {
                                    var minUSVersion = VersionUtils.ConvertToVersion(minVer);
                                    // If the running service is older than the required minimum,
                                    // the update is marked incompatible but not rejected. The
                                    // early return also means the required-element check never
                                    // runs for it.
                                    if (Context.UpdateServiceVersionLong < minUSVersion)
                                    {
                                        IsCompatible = false;
                                        IsRejected = false;

                                        // No need to parse further if not compatible
                                        return;
                                    }
                                }
                            }
                            else if (xml.Name.Equals("locale", StringComparison.Ordinal))
                            {
                                var locale = xml.ReadString();
                                if (!LocaleUtils.IsUpdateLocaleValidForUser(locale))
                                {
                                    // A locale mismatch rejects the update and returns without
                                    // validating required elements. The rest of the fields stay
                                    // unparsed.
                                    IsRejected = true;

                                    // No need to parse further if rejected by our locale filter
                                    return;
                                }
                            }
                            else
                            {
                                // Any other element counts toward the required set, even ones
                                // ParseXmlNode ignores. Duplicate elements are simply parsed
                                // again, and the last value wins.
                                required.Found(xml.Name);

                                ParseXmlNode(xml.ReadSubtree());
                            }
                        }
                    }

                    try
                    {
                        // Throws if any of the names listed above never appeared as a child
                        // element.
                        required.Validate();
                    }
                    catch (Exception exception)
                    {
                        // We may have missed required nodes that are mandatory
                        throw new ArgumentException(FormattableString.Invariant($"Not all required information present to parse update: [{NameForLogging}]"), exception);
                    }

                    // DownloadSize is parsed as a ulong, so this branch depends on the property's
                    // own type to ever be taken.
                    if (DownloadSize < 0)
                    {
                        throw new UpdateServiceException(ErrorType.CheckingForUpdatesError, "Unable to parse download size");
                    }
                }
                else
                {
                    throw new ArgumentException("Failed to get update node");
                }
            }
            catch (Exception exception)
            {
                // Every failure, including the ArgumentExceptions above, is rewrapped as a
                // CheckingForUpdatesError that carries the Id parsed so far, which may still be
                // empty.
                throw new UpdateServiceException(exception, ErrorType.CheckingForUpdatesError, "Failed to parse update {0}", Id);
            }
            finally
            {
                // Always closes the reader, including on the early returns for incompatible or
                // rejected updates.
                xml.Close();
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity is irreducable")]
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1107:CodeMustNotContainMultipleStatementsOnOneLine", Justification = "Brevity of the switch case is desirable in this case")]
        private void ParseXmlNode(XmlReader node)
        {
            // Moves onto the subtree's root so that Name gives the child element to dispatch on.
            // Unknown names fall through and are ignored.
            node.Read();
            switch (node.Name)
            {
                case "productName": ProductName = node.ReadString(); break;
                case "productNameOverride": DisplayName = node.ReadString(); break;
                case "ID": Id = node.ReadString(); break;
                case "coreID": CoreId = node.ReadString(); break;
                case "displayVersion": DisplayVersion = node.ReadString(); break;
                // Only the date part is kept; the time of day from the XML is dropped.
                case "goLive": GoLive = node.ReadElementContentAsDateTime().Date; break;
                case "critical": ParseCritical(node.ReadSubtree()); break;
                case "severity": Severity = UpdateSeverity.FromXml(node.ReadSubtree()); break;
                case "description": Description = node.ReadString(); break;
                case "displayInfo": DisplayInfo = UpdateDisplayInfo.FromXml(node.ReadSubtree()); break;
                case "url": MoreInfoUrl = node.ReadString(); break;
                case "urlOverride": Url = node.ReadString(); break;
                case "requiresActivation": ActivationRequired = node.ReadElementContentAsBoolean(); break;
                case "softwareType": ParseSoftwareType(node.ReadSubtree()); break;
                case "requiresSSP": SspRequired = node.ReadElementContentAsBoolean(); break;
                case "enableFeatureTree": InstallCustomizationAllowed = node.ReadElementContentAsBoolean(); break;

                // Relates to <feed>/<updateInfo>
                case "downloadSize":
                    // A non-numeric or negative value throws here, and ParseXml reports it as a
                    // parse failure for the whole update.
                    DownloadSize = ulong.Parse(node.ReadString(), CultureInfo.InvariantCulture);
                    break;

                // Provided so we can move all content specific to the file type to its own section
                case "plugin": ParsePluginXml(node.ReadSubtree()); break;

                case "updateInfo": UpdateInfo = new UpdateInfo(node.ReadSubtree()); break;

                // Specification of display rule-set
                case "conditions": RulesEngineConditions = node.ReadOuterXml(); break;

                // For immediate prompting
                case "preconditions": ParsePreconditions(node.ReadSubtree()); break;
                case "conditionalFields": AddConditionalField(new ConditionalFields(node.ReadSubtree())); break;

                case "upgradeRange": UpgradeRange = UpgradeRange.FromXml(node.ReadSubtree()); break;

                // Optional Extraction Folder
                case "extractedFolderOverride": ExtractedFolderOverride = node.ReadString(); break;

                // Chaining
                case "chainTo": ParseChainTo(node.ReadSubtree()); break;

                // Special supercedence options for specific updates
                case "sideBySideHiding": ParseSideBySideHiding(node.ReadSubtree()); break;
            }

            // Closing the subtree moves the outer reader past this element, so the loop in
            // ParseXml continues with the next sibling.
            node.Close();
        }

        private void ParseSoftwareType(XmlReader node)
        {
            // Skip main element
            node.Read();

            // Lookup string
            var type = node.GetAttribute("code");
            if (type != null)
            {
                // An unknown code does not throw. It maps to Undefined.
                SoftwareType = StringToSoftwareType(type);
            }
            else
            {
                // A missing code attribute fails the whole update, not just this field.
                throw new UpdateServiceException(ErrorType.CheckingForUpdatesError, "'softwareType' element missing 'code' attribute");
            }

            node.Close();
        }

        private void ParseChainTo(XmlReader node)
        {
            // Skip main element
            node.Read();
            var id = node.GetAttribute("id");
            var verMin = node.GetAttribute("verMin");
            var verMax = node.GetAttribute("verMax");
            // A chainTo element with no attributes at all turns chaining off instead of adding an
            // open-ended criterion.
            if (id == null && verMin == null && verMax == null)
            {
                CanBeChained = false;
            }
            else
            {
                // A missing bound defaults to the full version range. For example, verMin "2.0"
                // with no verMax accepts 2.0 and everything after it.
                ChainingCriteria.Add(new ChainingCriteriaType(
                    id,
                    verMin != null ? VersionUtils.ConvertToVersion(verMin) : AstVersion.MinValue,
                    verMax != null ? VersionUtils.ConvertToVersion(verMax) : AstVersion.MaxValue));
            }

            node.Close();
        }

        private void ParseSideBySideHiding(XmlReader node)
        {
            // Skip main element
            node.Read();
            // A missing or unparsable enable attribute leaves AllowSideBySideHiding at its current
            // value.
            if (bool.TryParse(node.GetAttribute("enable"), out var val))
            {
                AllowSideBySideHiding = val;
            }

            node.Close();
        }

        // Handle the non-mandatory blocks in the <updateset>/<update> element
        private void ParsePreconditions(XmlReader node)
        {
            while (node.Read())
            {
                if (node.NodeType == XmlNodeType.Element && node.Name.Equals("precondition", StringComparison.Ordinal))
                {
                    // Every precondition element is added, so duplicates are kept as separate
                    // preconditions.
                    AddPrecondition(new Precondition(node.ReadSubtree()));
                }
            }

            node.Close();
        }

        private void ParseCritical(XmlReader node)
        {
            // Skip main element
            node.Read();

            // An explicit severity element wins only if it came first in the XML. If critical
            // comes first, it sets the severity and a later severity element overwrites it.
            if (Severity == UpdateSeverity.None)
            {
                // Reading as boolean accepts the XML forms "true", "false", "1" and "0". Anything
                // else throws and fails the update.
                var critical = node.ReadElementContentAsBoolean();
                Severity = critical ? UpdateSeverity.Critical : UpdateSeverity.Upgrade;
            }

            node.Close();
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity is irreducible")]
        protected static UpdateSoftwareType StringToSoftwareType(string type)
        {
            // The point of this table is to get the software type before
            // the full parse, to avoid parsing unnecessary updates belonging
            // to the wrong software type in the catalog.
            switch (type)
            {
                case "apicodelib": return UpdateSoftwareType.API;
                case "applicationSoftware": return UpdateSoftwareType.ADE;
                case "module": return UpdateSoftwareType.Module;
                case "addon": return UpdateSoftwareType.Toolkit;
                case "hardwareDriver": return UpdateSoftwareType.Driver;
                case "firmware": return UpdateSoftwareType.Firmware;
                case "swutility": return UpdateSoftwareType.Utility;
                case "runtime": return UpdateSoftwareType.RunTime;
                // A numeric code is matched as a literal string, just like the named codes.
                case "20390": return UpdateSoftwareType.Hardware;

                // examples of both kinds of bad data we've seen
                case "Other":
                // These values are known to appear in the catalogue and map to Other, while any
                // unlisted string maps to Undefined.
                case "dataserver":
                    return UpdateSoftwareType.Other;

                default: return UpdateSoftwareType.Undefined;
            }
        }
        #endregion // Parsing
    }
}
