using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TELRAVIK.UpdateService.Common
{
	/// <summary>
	/// An abstraction of an npkg.
	/// </summary>
	public abstract class Update : IEquatable<Update>, IComparable<Update>
    {
		/// <summary>
		/// Built lazily by the first ApplyConditionalFields call and kept afterwards, so it always
		/// holds the values from before any override was applied.
		/// </summary>
		private ConditionalFields conditionalFieldDefaults;
        /// <summary>
        /// Cached copy of the persisted state; null until the first read of State pulls it from the
        /// "UpdateStates" config section.
        /// </summary>
        private UpdateState? updateState;
        private string displayName;

        private readonly HashSet<Update> includedBy;
        private readonly List<Notification> notifications;
        private readonly List<Update> chainedUpdates;
        private readonly List<Update> chainedTo;
        private readonly HashSet<Update> duplicateUpdates;
        private readonly List<ConditionalFields> conditionalFields;
        private readonly List<Precondition> preconditions;

        /// <summary>
        /// The two actions come from the feed plugin; either may be null, and a null one makes
        /// SetInstall or SetChainedInstall throw.
        /// </summary>
        protected Update(IContext context, Action<Update> setInstallAction, Action<Update, Update> setChainedInstallAction)
        {
            RefUtils.Validate(context, nameof(context));
            this.Context = context;

            this.notifications = new List<Notification>();
            this.preconditions = new List<Precondition>();
			this.conditionalFields = new List<ConditionalFields>();
			this.includedBy = new HashSet<Update>();
            this.duplicateUpdates = new HashSet<Update>();
            this.RequiredDependencies = new List<DependencyCluster>();
            this.DependentDependencies = new List<DependencyCluster>();
            this.DisallowedDependencies = new List<DependencyCluster>();
            this.chainedUpdates = new List<Update>();
            this.chainedTo = new List<Update>();
            this.ChainingCriteria = new List<ChainingCriteriaType>();

            this.Severity = UpdateSeverity.None;

            // An empty sequence rather than null, so callers can enumerate OverriddenBy before any
            // resolution has set it.
            this.OverriddenBy = Enumerable.Empty<Update>();
            this.OverrideUpdates = new HashSet<string>();

            this.InstallCustomizationAllowed = false;
            this.CanBeChained = true;
            this.AllowSideBySideHiding = true;

            this.Warnings = UpdateWarnings.None;
            this.SspExpirationDate = DateTime.MinValue;

            this.Severity = UpdateSeverity.None;
            this.conditionalFieldDefaults = null;

            this.PluginSetInstall = setInstallAction;
            this.PluginSetChainedInstall = setChainedInstallAction;
        }

        protected IContext Context { get; }
        
        /// <summary>
        /// A descriptive name for this npkg. By default it is the product name and
        /// version. An example of a display name is "NI LabVIEW 8.6.1"
        /// </summary>
        public virtual string DisplayName
        {
            // An empty or null stored name falls back to product and version, so setting
            // DisplayName to "" restores the default text, e.g. "LabVIEW 8.6.1".
            get => string.IsNullOrEmpty(this.displayName) ? FormattableString.Invariant($"{this.ProductName} {this.DisplayVersion}") : this.displayName;
            protected set => this.displayName = value;
        }

        /// <summary>
        /// A descriptive name for this npkg. This will always start with the Id and display name.
        /// An example of a name is "Distro.NI-LABVIEW.1.2.3.49152 (NI LabVIEW 8.6.1)"
        /// </summary>
        public string NameForLogging => FormattableString.Invariant($"{this.Id} ({this.DisplayName})");

        /// <summary>
        /// The name of the package product e.g. "LabVIEW"
        /// </summary>
        public string ProductName { get; protected set; }

        /// <summary>
        /// The version of the package in a displayable format e.g. "8.6.1 f1"
        /// </summary>
        public string DisplayVersion { get; protected set; }

        /// <summary>
        /// A URL that links to a product information web page.
        /// </summary>
        public virtual string Url { get; protected set; }

        /// <summary>
        /// The unique identifier for this npkg.
        /// </summary>
        public string Id { get; protected set; }

        /// <summary>
        /// The severity of this update
        /// </summary>
        public UpdateSeverity Severity { get; protected set; }
        
        /// <summary>
        /// A description of this npkg.
        /// </summary>
        public virtual string Description { get; protected set; }

        /// <summary>
        /// Display and allow to be selected.
        /// </summary>
        public UpdateDisplayInfo DisplayInfo { get; protected set; }

        /// <summary>
        /// True if all components have been downloaded, otherwise false.
        /// </summary>
        public bool Downloaded { get; set; }

        /// <summary>
        /// True if this update has already been included in a sequence, otherwise false.
        /// </summary>
        public bool AlreadyIncluded { get; set; }

        /// <summary>
        /// True if an SSP is required for the component, otherwise false.
        /// </summary>
        public bool SspRequired { get; protected set; }

        /// <summary>
        /// True if install customization has been allowed for this update, otherwise false.
        /// </summary>
        public bool InstallCustomizationAllowed { get; protected set; }

        /// <summary>
        /// True if install customization has been enabled for this update, otherwise false.
        /// </summary>
        public bool InstallCustomizationEnabled
        {
            // Presence of the Id in the "CustomizeUpdates" section is the flag; the stored value
            // is never read.
            get => this.Context.Config.ContainsItem("CustomizeUpdates", this.Id);
            set
            {
                // Enabling is ignored unless customization is allowed, and then the entry is
                // removed, so the property reads false.
                if (value && this.InstallCustomizationAllowed)
                {
                    this.Context.Config.SetObject("CustomizeUpdates", this.Id, string.Empty);
                }
                else
                {
                    this.Context.Config.RemoveObject("CustomizeUpdates", this.Id);
                }
            }
        }

        /// <summary>
        /// FALSE if this update cannot be installed side by side with any other update [completeSeqOnlyNoSideBySide]
        /// (installer will `upgrade` instead), otherwise TRUE.
        /// </summary>
        public bool CanBeChained { get; protected set; }

        /// <summary>
        /// The update criteria to allow for chaining with more than one other update.
        /// </summary>
        public ICollection<ChainingCriteriaType> ChainingCriteria { get; private set; }
        
        /// <summary>
        /// Not set in this class; a derived type is expected to supply it.
        /// </summary>
        public virtual UpdateSoftwareType SoftwareType { get; protected set; }

        /// <summary>
        /// A collection of notifications related to this update entry.
        /// </summary>
        public IEnumerable<Notification> Notifications => this.notifications;

        /// <summary>
        /// A collection of links to other updates containing this update.
        /// </summary>
        public IReadOnlyCollection<Update> IncludedBy => this.includedBy;

        /// <summary>
        /// A collection of updates that was found to be duplicates of this one. 
        /// Usually this will be empty except in the case where this update was originally in a collection
        /// of duplicate updates to download.
        /// </summary>
        public IReadOnlyCollection<Update> DuplicateUpdates => this.duplicateUpdates;

        /// <summary>
        /// The download URL of this npkg.
        /// </summary>
        public string DownloadUrl { get; protected set; }

        /// <summary>
        /// The expected checksum of the download.
        /// </summary>
        public string DownloadChecksum { get; protected set; }

        /// <summary>
        /// The expected size of the download in bytes.
        /// </summary>
        public ulong DownloadSize { get; protected set; }

        /// <summary>
        /// Gets the size of this update's download as well as all chained updates recursively.
        /// </summary>
        public ulong DownloadSizeRecursive => (from update in this.UpdateAndChainedUpdatesRecursive select update.DownloadSize).Aggregate((x, y) => x + y);

        /// <summary>
        /// True if this npkg has been displayed to the user, otherwise false.
        /// </summary>
        public bool Displayed
        {
            // Defaults to false when the Id has no entry in "DisplayedUpdates".
            get => this.Context.Config.GetBool("DisplayedUpdates", this.Id, false, false);
            set => this.Context.Config.SetObject("DisplayedUpdates", this.Id, value);
        }

        /// <summary>
        /// True if this npkg has been toasted to the user, otherwise false.
        /// </summary>
        public bool Toasted
        {
            get => Context.Config.GetBool("ToastedUpdates", this.Id, false, false);
            set => this.Context.Config.SetObject("ToastedUpdates", this.Id, value);
        }

        /// <summary>
        /// True if this npkg is marked as hidden, otherwise false.
        /// </summary>
        public bool Hidden
        {
            // Like InstallCustomizationEnabled, only the key's presence matters; the value written
            // is an empty string.
            get => this.Context.Config.ContainsItem("HiddenUpdates", this.Id);
            set
            {
                if (value)
                {
                    Context.Config.SetObject("HiddenUpdates", this.Id, string.Empty);
                }
                else
                {
                    this.Context.Config.RemoveObject("HiddenUpdates", this.Id);
                }
            }
        }

        /// <summary>
        /// Gets or sets the state of this update in regards to whether the user wishes to install it, download it, etc.
        /// When state changes, update this into config.
        /// </summary>
        public UpdateState State
        {
            get
            {
                if (!this.updateState.HasValue)
                {
                    // Read once and then cached, so later changes made directly in config are not
                    // seen by this instance.
                    this.updateState = this.Context.Config.GetEnumValue("UpdateStates", this.Id, UpdateState.Unselected, false);
                }
                return this.updateState.Value;
            }
            set
            {
                this.updateState = value;
                // Unselected is the default, so its entry is removed rather than written; the next
                // read returns Unselected through the GetEnumValue default.
                if (value == UpdateState.Unselected)
                {
                    this.Context.Config.RemoveObject("UpdateStates", this.Id);
                }
                else
                {
                    this.Context.Config.SetObject("UpdateStates", this.Id, value.ToString());
                }
            }
        }

        /// <summary>
        /// Returns true if this update represents an update to the update-service - NI Update or NI Package Manager.
        /// </summary>
        public virtual bool IsSelfUpdate => false;

        /// <summary>
        /// MinValue combined with IsSelfUpdate false keeps base updates from winning
        /// IsBetterSelfUpdate.
        /// </summary>
        protected virtual AstVersion SelfUpdateVersion => AstVersion.MinValue;

        /// <summary>
        /// A lower number wins when self-update versions are equal, so overriding types must return
        /// less than 100 to take precedence.
        /// </summary>
        protected virtual int SelfUpdatePriority => 100;

        /// <summary>
        /// The date on which offers of this update can start being pitched.
        /// </summary>
        public DateTime GoLive { get; protected set; }

        /// <summary>
        /// Collection of criteria (part of the rules engine) that determine whether or not an update can
        /// be offered
        /// </summary>
        public IEnumerable<Precondition> Preconditions => this.preconditions;
        
        /// <summary>
        /// Collection of criteria that override fields of the update info
        /// </summary>
        public IEnumerable<ConditionalFields> ConditionalFields => this.conditionalFields;
		
        /// <summary>
        /// Returns true if this udpate has any preconditions to be evaluated, otherwise false.
        /// </summary>
        public bool HasRulesEngineConditions => !string.IsNullOrEmpty(this.RulesEngineConditions);
        
        /// <summary>
        /// Collection of required updates that must installed in order for this update to be installed, otherwise an errors
        /// </summary>
        public IList<DependencyCluster> RequiredDependencies { get; private set; }
        
        /// <summary>
        /// The RulesEngine conditions for sending the notification, as a sentence in reverse Polish notation.
        /// </summary>
        public string RulesEngineConditions { get; protected set; }

        /// <summary>
        /// Collection of updates that could be installed at the same time but depend on this update
        /// </summary>
        public IList<DependencyCluster> DependentDependencies { get; private set; }

        /// <summary>
        /// Collection of updates that would conflict with this update if they were present on the system
        /// per the OpenVerify remediation mask
        /// </summary>
        public IList<DependencyCluster> DisallowedDependencies { get; private set; }
        
        /// <summary>
        /// The collection of updates that this update has chained to it.
        /// </summary>
        public IEnumerable<Update> ChainedUpdates => this.chainedUpdates;

        /// <summary>
        /// This update's own Id is seeded into the visited set, so a cycle that leads back here
        /// does not yield this update again.
        /// </summary>
        public IEnumerable<Update> ChainedUpdatesRecursive => this.CollectChainedUpdatesRecursive(new HashSet<string>() { this.Id });

        /// <summary>
        /// Returns true if this update has another update that depends upon it.
        /// </summary>
        public bool IsChained => this.chainedTo.Any();

        /// <summary>
        /// Gets all updates with this update as the first item and flattens any child chained updates onto the end of the list in the returned collection.
        /// </summary>
        public IEnumerable<Update> UpdateAndChainedUpdatesRecursive
        {
            get
            {
                yield return this;
                foreach (var chainedUpdate in this.ChainedUpdatesRecursive)
                {
                    yield return chainedUpdate;
                }
            }
        }

        /// <summary>
        /// The set of updates that can override this update.
        /// As long as at least one of these is present, this update will be omitted.
        /// NOTE: only meaningful for Updates in a (previously) resolved update collection.
        /// </summary>
        public IEnumerable<Update> OverriddenBy { get; set; }

        /// <summary>
        /// Holds the Ids, compared ordinally by the default HashSet comparer, of updates that
        /// OverridesUpdate reports this one as overriding.
        /// </summary>
        public ISet<string> OverrideUpdates { get; private set; }

        public UpgradeRange UpgradeRange { get; protected set; }

        /// <summary>
        /// True if this update may be hidden when its version is side by side something else on the install payload, false if it should not be nested under a parent install row
        /// </summary>
        public bool AllowSideBySideHiding { get; protected set; }

        /// <summary>
        /// A bit field of warning codes applicable to this update.
        /// </summary>
        public UpdateWarnings Warnings { get; protected set; }

        /// <summary>
        /// The latest expiration date of all of the SSPs on the machine applicable to this update, or DateTime.MinValue if none of the SSPs are valid.
        /// </summary>
        public DateTime SspExpirationDate { get; private set; }

        /// <summary>
        /// If this update is to remain in the available list. This does NOT mean that the update is okay to be installed; that is handled through updateObj.Warnings.
        /// </summary>
        public bool IsCompatible { get; protected set; }

        /// <summary>
        /// True if this update has been rejected, otherwise false.
        /// </summary>
        public bool IsRejected { get; protected set; }

        /// <summary>
        /// True if this update has a prerequisite that it has activation packages.
        /// </summary>
        public bool ActivationRequired { get; protected set; }

        /// <summary>
        /// Returns true if hidden and the update is not to appear in the UI.
        /// </summary>
        public bool HiddenAndNotShown => !Context.ShowHiddenUpdates && Hidden;
        
        /// <summary>
        /// True if this update is able to be downloaded, otherwise false.
        /// </summary>
        public bool CanBeDownloaded => Warnings == UpdateWarnings.None;

        /// <summary>
        /// Gets a collection of keys that enable us to find duplicate updates
        /// </summary>
        public virtual IEnumerable<string> DuplicationKeys
        {
            get
            {
                if (!string.IsNullOrEmpty(this.DownloadUrl))
                {
                    yield return this.DownloadUrl;
                }
            }
        }

        /// <summary>
        /// Used by the feed plugins to initialize Update's internal plugin metrics, while also setting up a link to the behavior needed to install the item
        /// This link must be known in advance without requiring reflection because the SetInstall of the original update must call it.
        /// </summary>
        protected Action<Update> PluginSetInstall { get; }

        /// <summary>
        /// Used by the feed plugins to initialize Update's internal plugin metrics, while also setting up a link to the behavior needed to install the item
        /// This link must be known in advance without requiring reflection because the SetInstall of the original update must call it.
        /// </summary>
        protected Action<Update, Update> PluginSetChainedInstall { get; }


        /// <summary>
        /// Evaluates the Warnings field of the update based on SSP status, preconditions, and chained and required updates.
        /// </summary>
        /// <param name="includeChildUpdates">If true, child updates are recursively evaluated to complete the true UpdateWarnings result for this structure.</param>
        /// <param name="processedUpdates">The ids of updates already evaluated, or null.</param>
        /// <param name="serialNumberManager">The serial number manager containing SSPs to compare to the update's SSP requirements, or null when ignoring SSP information.</param>
        /// <param name="options">Options affecting the applicability of updates.</param>
        public virtual void EvaluateUpdateWarnings(bool includeChildUpdates, ISet<string> processedUpdates, ISerialNumberManager serialNumberManager, IUpdateOptions options)
        {
            #region Avoid this update if we've already evaluated it
            // A null set turns off the repeat guard. Cyclic chains then recurse without end when
            // includeChildUpdates is true.
            if (processedUpdates != null)
            {
                if (processedUpdates.Contains(this.Id))
                {
                    return;
                }

                processedUpdates.Add(this.Id);
            }
            #endregion
            #region Perform basic update information evaluation
            // Warnings are rebuilt from scratch on each call. The SSP expiry date is not reset
            // here and keeps the last value set.
            Warnings = UpdateWarnings.None;
            #endregion

            #region Perform SSP checks if serial was passed
            if (serialNumberManager != null && this.SspRequired)
            {
                var sspStatus = serialNumberManager.GetSspStatusForUpdate(this, out var sspExpirationDate);

                switch (sspStatus)
                {
                    case SerialNumberSspStatus.NotActive:
                        Warnings |= UpdateWarnings.SspNotFound;
                        break;

                    case SerialNumberSspStatus.Expired:
                        // An Expired status with no date is reported as not found rather than
                        // expired.
                        if (sspExpirationDate == DateTime.MinValue)
                        {
                            this.Warnings |= UpdateWarnings.SspNotFound;
                        }
                        else
                        {
                            this.Warnings |= UpdateWarnings.SspExpired;
                            this.SspExpirationDate = sspExpirationDate;
                        }
                        break;

                    case SerialNumberSspStatus.Undetermined:
                        this.Warnings |= UpdateWarnings.SspUndetermined;
                        break;
                }
            }
            #endregion

            #region Check preconditions
            // Only preconditions that both evaluated true and are marked as disabling count.
            if (this.Preconditions.Any(p => p.ConditionValue && p.DisableUpdate))
            {
                this.Warnings |= UpdateWarnings.DisablingPrecondition;
            }
            #endregion

            #region Check child updates
            if (includeChildUpdates)
            {
                foreach (var childUpdate in this.ChainedUpdates)
                {
                    // The child is evaluated before its warnings are merged. If the child was
                    // already processed, it returns at once and its earlier Warnings are merged.
                    childUpdate.EvaluateUpdateWarnings(includeChildUpdates, processedUpdates, serialNumberManager, options);
                    if (childUpdate.Warnings != UpdateWarnings.None)
                    {
                        this.Warnings |= childUpdate.Warnings;
                    }
                }

                foreach (var dependencyCluster in this.RequiredDependencies)
                {
                    // A required cluster with no candidate update, or whose candidate carries any
                    // warning, adds only UnavailableRequirement. The candidate's own flags are not
                    // copied.
                    if (dependencyCluster.BestAntidependent == null)
                    {
                        this.Warnings |= UpdateWarnings.UnavailableRequirement;
                    }
                    else
                    {
                        dependencyCluster.BestAntidependent.EvaluateUpdateWarnings(includeChildUpdates, processedUpdates, serialNumberManager, options);
                        if (dependencyCluster.BestAntidependent.Warnings != UpdateWarnings.None)
                        {
                            this.Warnings |= UpdateWarnings.UnavailableRequirement;
                        }
                    }
                }
            }
            #endregion
        }


        /// <summary>
        /// In Save mode even InstallationComplete counts as incomplete; in the other modes a
        /// completed install does not.
        /// </summary>
        public bool IsStateIncomplete(OptionsDownloadMode mode)
        {
            if (mode == OptionsDownloadMode.Save)
            {
                return this.State != UpdateState.Unselected;
            }

            return this.State != UpdateState.Unselected && this.State != UpdateState.InstallationComplete;
        }

        private IEnumerable<Update> CollectChainedUpdatesRecursive(ISet<string> processedUpdates)
        {
            foreach (var chainedUpdate in this.ChainedUpdates)
            {
                // A null set yields nothing. The Id is added after the yield, so it is marked
                // visited only once the caller asks for the next item.
                if (processedUpdates != null && !processedUpdates.Contains(chainedUpdate.Id))
                {
                    yield return chainedUpdate;
                    processedUpdates.Add(chainedUpdate.Id);
                    foreach (var tail in chainedUpdate.CollectChainedUpdatesRecursive(processedUpdates))
                    {
                        yield return tail;
                    }
                }
            }
        }

        /// <summary>
        /// The base type matches nothing; derived types supply the real matching.
        /// </summary>
        public virtual bool Matches(NotificationComponentText notifyComponent)
        {
            return false;
        }

        public virtual bool Matches(UpdateComponentIdentifier component)
        {
            return false;
        }

        public virtual bool Matches(SerialNumber serialNumber)
        {
            return false;
        }
        /// <summary>
        /// The out value is an empty sequence, never null, so callers can enumerate it without a
        /// check.
        /// </summary>
        public virtual bool Matches(SerialNumber serialNumber, out IEnumerable<UpdateInfoLicensedProduct> matchingProducts)
        {
            matchingProducts = Enumerable.Empty<UpdateInfoLicensedProduct>();
            return false;
        }

        virtual public void SetInstalling(INotifyApi notifyApi) { }

        virtual public void SetAvailable(INotifyApi notifyApi) { }

        virtual public void SetInstalling(IRulesEngineApi rulesEngineApi) { }

        virtual public void SetAvailable(IRulesEngineApi rulesEngineApi) { }

        public void AddIncludingUpdate(Update update)
        {
            if (update != null && !this.includedBy.Contains(update))
            {
                this.includedBy.Add(update);
            }
        }

        public void AddIncludingUpdates(IEnumerable<Update> updates)
        {
            // Null input and null items are skipped; the HashSet drops duplicates, with equality
            // by Id.
            this.includedBy.UnionWith(from u in RefUtils.EmptyIfNull(updates) where u != null select u);
        }

        public void AddDuplicateUpdate(Update update)
        {
            if (update != null && !this.duplicateUpdates.Contains(update))
            {
                this.duplicateUpdates.Add(update);
            }
        }

        public void AddNotification(Notification notificationToAdd)
        {
            RefUtils.Validate(notificationToAdd, nameof(notificationToAdd));
            // Notifications for other target applications are dropped without error. Duplicates,
            // judged by Notification equality, are ignored. The list is re-sorted on each add to
            // keep it in Notification's own order.
            if (notificationToAdd.TargetApplication == NotificationTargetApplication.UpdateService && !this.notifications.Contains(notificationToAdd))
            {
                this.notifications.Add(notificationToAdd);
                this.notifications.Sort();
            }
        }

        public void AddNotifications(IEnumerable<Notification> notificationsToAdd)
        {
            foreach (var notification in RefUtils.EmptyIfNull(notificationsToAdd))
            {
                this.AddNotification(notification);
            }
        }

        public void RemoveNotifications(UpdateNotificationType? type)
        {
            // A null type clears every notification, not just those of no type.
            if (type is null)
            {
                this.notifications.Clear();
            }
            else
            {
                this.notifications.RemoveAll(n => n.NotificationType == type);
            }
        }

        public virtual IEnumerable<Notification> GetNotificationsFromNotifyManager(INotifyManager notifyManager)
        {
            return Enumerable.Empty<Notification>();
        }

        public void AddChainedUpdate(Update update)
        {
            // No duplicate check: adding the same update twice chains it twice, and one
            // RemoveChainedUpdates call removes only one link.
            if (update != null)
            {
                this.chainedUpdates.Add(update);
                update.chainedTo.Add(this);
            }
        }

        /// <summary>
        /// Removes all chained updates and collects any that were no longer chained to any other updates in the provided collection.
        /// </summary>
        public void RemoveAllChainedUpdates(ICollection<Update> chainedUpdatesRemoved = null)
        {
            // chainedTo is changed on the child while this.chainedUpdates is only read, so the
            // foreach stays valid; the list is cleared after the loop.
            foreach(var update in this.ChainedUpdates)
            {
                update.chainedTo.Remove(this);
                // An update still chained to another parent is not reported as removed.
                if(!update.chainedTo.Any() && chainedUpdatesRemoved != null)
                {
                    chainedUpdatesRemoved.Add(update);
                }
            }
            this.chainedUpdates.Clear();
        }

        public void RemoveChainedUpdates(IEnumerable<Update> chainedUpdatesToRemove)
        {
            if (chainedUpdatesToRemove != null)
            {
                foreach (var update in chainedUpdatesToRemove)
                {
                    update.chainedTo.Remove(this);
                    this.chainedUpdates.Remove(update);
                }
            }
        }

        protected void AddConditionalField(ConditionalFields conditionalFieldToAdd)
        {
            this.conditionalFields.Add(conditionalFieldToAdd);
        }

        protected void AddPrecondition(Precondition preconditionToAdd)
        {
            this.preconditions.Add(preconditionToAdd);
        }

        /// <summary>
        /// Returns true if this instance of a self-update is a better version than another instance of a self-update.
        /// </summary>
        /// <param name="other">The existing self update we've already found that we may want to upgrade this installation to.</param>
        public bool IsBetterSelfUpdate(Update other)
        {
            if (!this.IsSelfUpdate)
            {
                return false;
            }

            if (other == null || !other.IsSelfUpdate)
            {
                return true;
            }

            // Example: for equal versions, priorities 50 and 100 make the 50 one better; otherwise
            // the higher version wins, whatever the priority.
            return this.SelfUpdateVersion == other.SelfUpdateVersion
                ? this.SelfUpdatePriority < other.SelfUpdatePriority
                : this.SelfUpdateVersion > other.SelfUpdateVersion;
        }

        /// <summary>
        /// Calculates whether this is the update being installed based on the prior updates state and sets that on this update.
        /// </summary>
        public void SetRestartState(bool installing)
        {
            // A download in progress at restart keeps its flags and gains Paused.
            if (this.State.HasFlag(UpdateState.Downloading))
            {
                this.State |= UpdateState.Paused;
            }

            // Equality, not HasFlag: only a pure Installing state is resolved. With installing
            // true it is cleared; otherwise it is marked as an install error.
            if (this.State == UpdateState.Installing)
            {
                if (installing)
                {
                    this.State = UpdateState.Unselected;
                }
                else
                {
                    this.State = UpdateState.ErrorInstalling;
                }
            }
        }

        public virtual bool NeedUpdate()
        {
            return true;
        }

        /// <summary>
        /// Sets this update's state to "Install", and recursively sets its chained updates to
        /// "ChainInstall" (meaning that a child update has already determined it needed to install).
        /// </summary>
        public void SetInstall()
        {
            // The plugin action runs first, so the plugin has set this update's own state before
            // the children are chained.
            if (this.PluginSetInstall != null)
            {
                this.PluginSetInstall(this);

                foreach (var chainedUpdate in this.ChainedUpdates)
                {
                    chainedUpdate.SetChainedInstall(this);
                }
            }
            else
            {
                // This path throws the non-fatal type, while the chained path below throws the
                // fatal base type.
                throw new UpdateServiceNonFatalException(ErrorType.InternalApplicationError, "Attempting to install an incompatible update");
            }
        }

        public void SetChainedInstall(Update chainedToUpdate)
        {
            // A null parent is treated the same as a missing plugin action and throws.
            if (this.PluginSetChainedInstall != null && chainedToUpdate != null)
            {
                this.PluginSetChainedInstall(this, chainedToUpdate);

                // No visited set; a cycle among chained updates recurses until the stack
                // overflows.
                foreach (var chainedUpdate in this.ChainedUpdates)
                {
                    chainedUpdate.SetChainedInstall(this);
                }
            }
            else
            {
                throw new UpdateServiceException(ErrorType.InternalApplicationError, "Attempting to chain an incompatible update");
            }
        }

        public virtual bool OverridesUpdate(Update other)
        {
            // An update never overrides itself, even if its own Id is in OverrideUpdates.
            if (ReferenceEquals(this, other) || null == other)
            {
                return false;
            }

            if (this.OverrideUpdates.Contains(other.Id))
            {
                return true;
            }

            return false;
        }

        public virtual bool AppliesToHigherVersion()
        {
            return false;
        }

        public virtual bool CanChainTo(Update other)
        {
            // Only the Id is compared; MinVersion and MaxVersion are not checked here.
            return other != null && this.ChainingCriteria.Any(critereon => critereon.Id == other.Id);
        }

        public IEnumerable<ActivationPackage> GetMatchingActivationPackages(SerialNumber number)
        {
            var matchingPackages = new List<ActivationPackage>();
            IEnumerable<UpdateInfoLicensedProduct> matchingUpdateInfo;
            if (this.ActivationRequired && number != null && this.Matches(number, out matchingUpdateInfo))
            {
                foreach (var matchingProduct in matchingUpdateInfo)
                {
                    matchingPackages.Add(new ActivationPackage(matchingProduct, number.Number));
                }
            }

            // Chained updates are searched even when this update itself needs no activation.
            foreach (var chainedUpdate in this.ChainedUpdates)
            {
                matchingPackages.AddRange(chainedUpdate.GetMatchingActivationPackages(number));
            }

            return matchingPackages;
        }

        public bool EvaluateNotifications(INotifyManager notifyManager, out bool foundCriticalNotifications)
        {
            foundCriticalNotifications = false;
            if (notifyManager == null)
            {
                return false;
            }

            // Only Incompatibility notifications are cleared first; others stay, and re-adding
            // them is a no-op by equality.
            this.RemoveNotifications(UpdateNotificationType.Incompatibility);
            this.AddNotifications(GetNotificationsFromNotifyManager(notifyManager));
            foreach (var childUpdate in this.ChainedUpdates)
            {
                // Notifications from direct children only, not deeper chains, are merged into this
                // update's list.
                this.AddNotifications(childUpdate.GetNotificationsFromNotifyManager(notifyManager));
            }

            foundCriticalNotifications = this.Notifications.Any(notification => notification.Severity == NotificationSeverity.Critical);

            return this.Notifications.Any();
        }

        public virtual void DiscardIncompleteUpdate(OptionsDownloadMode mode)
        {
            if (this.IsStateIncomplete(mode))
            {
                this.State = UpdateState.Unselected;
            }

            foreach (var childUpdate in this.ChainedUpdates)
            {
                childUpdate.DiscardIncompleteUpdate(mode);
            }
        }

        public void ApplyConditionalFields(ConditionalFields conditionalFieldsToApply)
        {
            RefUtils.Validate(conditionalFieldsToApply, nameof(conditionalFieldsToApply));
            // Defaults are captured once, before the first override changes anything, so later
            // calls never record overridden values as defaults.
            if (this.conditionalFieldDefaults == null)
            {
                this.conditionalFieldDefaults = TELRAVIK.UpdateService.Common.ConditionalFields.CreateDefaults(this);
            }

            // Empty override values leave the current field as it is, so overrides layer and do
            // not blank fields.
            StringUtils.DoIfNonEmpty(conditionalFieldsToApply.Name, () => this.DisplayName = conditionalFieldsToApply.Name);
            StringUtils.DoIfNonEmpty(conditionalFieldsToApply.Description, () => this.Description = conditionalFieldsToApply.Description);
            StringUtils.DoIfNonEmpty(conditionalFieldsToApply.Url, () => this.Url = conditionalFieldsToApply.Url);
            if (!UpdateSeverity.IsNullOrNone(conditionalFieldsToApply.Severity))
            {
                this.Severity = conditionalFieldsToApply.Severity;
            }

            RefUtils.DoIfValid(conditionalFieldsToApply.DisplayInfo, () =>
            {
                // DisplayInfo is created when absent, so an override can add display info that the
                // update lacked.
                if (this.DisplayInfo == null)
                {
                    this.DisplayInfo = new UpdateDisplayInfo();
                }
                StringUtils.DoIfNonEmpty(conditionalFieldsToApply.DisplayInfo.Template, () => this.DisplayInfo.Template = conditionalFieldsToApply.DisplayInfo.Template);
                StringUtils.DoIfNonEmpty(conditionalFieldsToApply.DisplayInfo.BaseProductName, () => this.DisplayInfo.BaseProductName = conditionalFieldsToApply.DisplayInfo.BaseProductName);
                StringUtils.DoIfNonEmpty(conditionalFieldsToApply.DisplayInfo.BaseProductVersion, () => this.DisplayInfo.BaseProductVersion = conditionalFieldsToApply.DisplayInfo.BaseProductVersion);
            });
        }

        /// <summary>
        /// Does nothing if no override was ever applied. Otherwise every field is restored,
        /// including those the overrides never touched.
        /// </summary>
        public void RestoreConditionalFieldDefaults()
        {
            if (this.conditionalFieldDefaults != null)
            {
                this.DisplayName = this.conditionalFieldDefaults.Name;
                this.Description = this.conditionalFieldDefaults.Description;
                this.Severity = this.conditionalFieldDefaults.Severity;
                this.Url = this.conditionalFieldDefaults.Url;
                if (this.conditionalFieldDefaults.DisplayInfo == null)
                {
                    this.DisplayInfo = null;
                }
                else
                {
                    // Copied so that later overrides do not change the stored defaults through a
                    // shared reference.
                    this.DisplayInfo = new UpdateDisplayInfo(this.conditionalFieldDefaults.DisplayInfo);
                }
            }
        }

        public static bool operator ==(Update left, Update right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(Update left, Update right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as Update);

        public bool Equals(Update other)
        {
            // Identity is the Id alone, compared ordinally; two distinct objects with equal Ids
            // are equal and share a HashSet slot.
            return other != null && string.Equals(Id, other.Id, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            // A null Id hashes to 0, in line with Equals treating two null Ids as equal.
            return Id?.GetHashCode() ?? 0;
        }

        public int CompareTo(Update other)
        {
            if (other == null)
            {
                // Non-null sorts after null, in line with the operators below.
                return 1;
            }

            return string.Compare(Id, other.Id, StringComparison.Ordinal);
        }

        public static bool operator <(Update left, Update right)
        {
            if (ReferenceEquals(left, right))
            {
                return false;
            }

            // The == overload makes this a null test; null is less than any non-null update.
            if (left == null)
            {
                return true;
            }

            return left.CompareTo(right) < 0;
        }

        public static bool operator <=(Update left, Update right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left == null)
            {
                return true;
            }

            return left.CompareTo(right) <= 0;
        }

        public static bool operator >(Update left, Update right) => !(left <= right);

        public static bool operator >=(Update left, Update right) => !(left < right);

        public class ChainingCriteriaType
        {
            public ChainingCriteriaType(string id, AstVersion minVersion, AstVersion maxVersion)
            {
                Id = id;
                MinVersion = minVersion;
                MaxVersion = maxVersion;
            }

            public string Id { get; }
            public AstVersion MinVersion { get; }
            public AstVersion MaxVersion { get; }
        }
	}
}
