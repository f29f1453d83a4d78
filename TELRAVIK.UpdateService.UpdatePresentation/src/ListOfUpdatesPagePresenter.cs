/*
 * Drives the list-of-updates page: it loads updates from the engine, orders them, decides which
 * stay hidden and which start checked, attaches their warnings, and fills the view. It then
 * enables the toolbar elements that fit the engine's access mode and download state.
 * RefreshListOfUpdates is the main entry; PrepareUpdatesForDisplay rebuilds the list and Display
 * chooses the UI elements. The checked selection lives in the view, and size totals, notification
 * checks and installs all read it through View.GetCheckedUpdates. engine comes from the parent
 * presenter, so methods that touch it need a non-null parent, and View must be assigned before any
 * page method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.UpdatePresentation
{
    public class ListOfUpdatesPagePresenter : UpdateServicePagePresenterBase, IListOfUpdatesPagePresenter
    {
        #region Private Data

        /// <summary>
        /// The filtered, sorted engine list from the last rebuild, including updates that were then
        /// skipped as hidden. SaveUpdatesList passes this list to the view.
        /// </summary>
        private List<Update> updates;
        /// <summary>
        /// Ids whose warnings were already attached during the current rebuild. It is cleared at
        /// the start of each rebuild.
        /// </summary>
        private List<string> processedUpdateIds;
        /// <summary>
        /// Ids to check automatically, applied on the first rebuild only, because
        /// PrepareUpdatesForDisplay replaces the field with an empty sequence after reading it.
        /// </summary>
        private IEnumerable<string> initiallyCheckedUpdateIds;
        /// <summary>
        /// Set while an elevated relaunch for installation is pending, so repeated Install calls do
        /// not launch it twice. Display or a failed elevation clears it.
        /// </summary>
        private bool installLocked;
        /// <summary>
        /// True when the last rebuild added at least one update to the view. Display uses it to
        /// enable UpdatesAvailable.
        /// </summary>
        private bool updatesDisplayed;
        private IUpdateEngine engine;

        #endregion

        public ListOfUpdatesPagePresenter(IUpdateServicePresenter parentPresenter, IEnumerable<string> initiallyCheckedUpdates = null)
            : base(parentPresenter)
        {
            if (parentPresenter != null)
            {
                engine = parentPresenter.Engine;
            }

            processedUpdateIds = new List<string>();
            processedUpdateIds.Clear();

            // A null argument becomes an empty sequence, so the HashSet built from it in
            // PrepareUpdatesForDisplay does not receive null.
            initiallyCheckedUpdateIds = initiallyCheckedUpdates ?? Enumerable.Empty<string>();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the presenter's view.
        /// </summary>
        public IListOfUpdatesPageView View { get; set; }

        public bool ListOfUpdatesVisible
        {
            get { return View.ListOfUpdatesVisible; }
            set { View.ListOfUpdatesVisible = value; }
        }

        /// <summary>
        /// Gets the help page.
        /// </summary>
        public override string HelpPage
        {
            get
            {
                return "US_ListOfUpdatesPage.html";
            }
        }

        #endregion

        public bool AreUpdatesDisplayed()
        {
            return this.updatesDisplayed;
        }

        /// <summary>
        /// Displays the Update service window to show available updates.
        /// </summary>
        public override void Display()
        {
            // These three elements are offered whatever the access mode; the checks below add or
            // remove others.
            var elements = UIElements.CheckForUpdatesButton |
                           UIElements.SaveLink |
                           UIElements.ShowHiddenUpdates;

            // Preferences is enabled when the process is elevated or when UAC is enabled.
            if (OSUtils.IsElevated() || OSUtils.IsUacEnabled(engine.RegistryUtils))
            {
                elements |= UIElements.Preferences;
            }

            // Install-related controls are added only when the access mode permits more than
            // listing or retrieving updates.
            if (engine.AccessMode.AccessMode != AccessMode.DisplayListOnly &&
                engine.AccessMode.AccessMode != AccessMode.RetrieveOnly &&
                engine.AccessMode.AccessMode != AccessMode.NoAccess)
            {
                // When downloads happen at install time and updates are already ready, only the
                // Open button is added and the parent's user notification is hidden.
                if (engine.Options.DownloadMode == OptionsDownloadMode.WhenInstalling && engine.AreUpdatesReadyForInstall())
                {
                    elements |= UIElements.OpenButton;
                    ParentPresenter.HideUserNotification();
                }
                else if (engine.HasIncompleteUpdates())
                {
                    // With incomplete updates, Resume replaces Install. Cancel is offered only
                    // before installation starts, and the show-hidden option is removed and
                    // install options are disabled.
                    elements |= UIElements.SelectedItemStatusLabel | UIElements.ResumeButton;
                    if (!ParentPresenter.InstallationStarted)
                    {
                        elements |= UIElements.CancelButton;
                    }
                    elements &= ~UIElements.ShowHiddenUpdates;
                    DisableInstallOptions();
                }
                else
                {
                    elements |= UIElements.InstallButton | UIElements.SelectAllCriticalLink | UIElements.SelectNoneLink | UIElements.SelectedItemStatusLabel;
                }
            }

            if (this.updatesDisplayed)
            {
                elements |= UIElements.UpdatesAvailable;
            }

            ParentPresenter.EnableUIElements(elements);
            // Clearing the lock here lets a later Install call start another elevated relaunch.
            installLocked = false;
        }

        /// <summary>
        /// Rebuilds the view from the engine. The previous list and its checked items are copied
        /// before View.Clear, because they are needed to keep check marks and the view no longer
        /// holds them after clearing. The copy is made only when preserveCheckedState is set and a
        /// previous list exists.
        /// </summary>
        private void PrepareUpdatesForDisplay(bool displayingAllUpdates, bool preserveCheckedState)
        {
            List<Update> listUpdates = null;
            List<Update> checkedUpdates = null;
            if (updates != null && preserveCheckedState)
            {
                listUpdates = new List<Update>(updates);
                checkedUpdates = new List<Update>(View.GetCheckedUpdates(false));
            }

            View.ListOfUpdatesVisible = false;
            // Changes between StartUpdate and EndUpdate are made while the list is hidden.
            View.StartUpdate();

            View.Clear();

            updates = new List<Update>();
            processedUpdateIds.Clear();

            // The auto-check Ids are copied before the field is emptied, so they apply to this
            // rebuild only.
            var autoCheckIds = new HashSet<string>(initiallyCheckedUpdateIds);
            initiallyCheckedUpdateIds = Enumerable.Empty<string>();

            LoadUpdatesFromEngine();

            updatesDisplayed = false;

            bool foundCriticalSoftwareUpdates = false;
            bool foundUpdatesToShow = false;
            int numHiddenUpdatesToShow = 0;

            foreach (var update in updates)
            {
                EvaluateUpdateForWarnings(update);

                // An update is skipped only when hidden updates are not being shown, its severity
                // allows hiding, the user hid it, and its state is complete; incomplete updates
                // are always listed. Skipped updates are counted for the hidden-count label.
                var updateNeedsToBeHiddenAndHidden = ((engine.Context.ShowHiddenUpdates == false) &&
                                                    UpdateSeverityBehavior.CanHide(update) && update.Hidden &&
                                                    !update.IsStateIncomplete(engine.Options.DownloadMode));
                if (updateNeedsToBeHiddenAndHidden)
                {
                    numHiddenUpdatesToShow++;
                    continue;
                }

                updatesDisplayed = true;

                // Critical is detected through the grouping severity and controls the empty
                // critical placeholder below.
                if (!foundCriticalSoftwareUpdates)
                {
                    foundCriticalSoftwareUpdates = (UpdateSeverityBehavior.GetSeverityForGrouping(update.Severity) == UpdateSeverity.Critical);
                }

                if (!foundUpdatesToShow)
                {
                    // This flag uses Severity.IsCritical, a separate test from the grouping
                    // severity above, and records whether any non-critical update is listed.
                    foundUpdatesToShow = !update.Severity.IsCritical;
                }

                // The first matching rule decides the check mark. Updates that cannot be
                // downloaded are unchecked; an update from the previous list keeps its previous
                // mark. If any auto-check Ids exist, only listed Ids are checked, and the later
                // rules are skipped. For example, with auto-check Ids {"a"}, an incomplete update
                // "b" stays unchecked. Otherwise incomplete updates, then Ids accepted by
                // SessionData.RemoveIdFromSelectedUpdates, are checked, and the rest follow the
                // severity default.
                bool shouldBeChecked;
                if (!update.CanBeDownloaded)
                {
                    shouldBeChecked = false;
                }
                else if (null != listUpdates && listUpdates.Contains(update))
                {
                    shouldBeChecked = checkedUpdates.Contains(update);
                }
                else if (autoCheckIds.Count > 0)
                {
                    shouldBeChecked = autoCheckIds.Contains(update.Id);
                }
                else if (update.IsStateIncomplete(engine.Options.DownloadMode))
                {
                    shouldBeChecked = true;
                }
                else if (SessionData.RemoveIdFromSelectedUpdates(update.Id))
                {
                    shouldBeChecked = true;
                }
                else
                {
                    shouldBeChecked = UpdateSeverityBehavior.CheckedByDefault(update, engine);
                }

                View.AddUpdate(update, shouldBeChecked, UpdateSeverityBehavior.CanHide(update));
            }

            if (!foundCriticalSoftwareUpdates)
            {
                View.AddEmptyGroup(UpdateSeverity.Critical, PlaceholderGroupStatus.NoUpdatesFound);
            }

            View.ShowingAllUpdates = displayingAllUpdates;

            // When only critical updates are shown, the Upgrade group gets a "view more"
            // placeholder. When all are shown, it gets a "no updates" placeholder if no
            // non-critical update was listed.
            if (!displayingAllUpdates)
            {
                View.AddEmptyGroup(UpdateSeverity.Upgrade, PlaceholderGroupStatus.ViewMore);
            }
            else if (!foundUpdatesToShow)
            {
                View.AddEmptyGroup(UpdateSeverity.Upgrade, PlaceholderGroupStatus.NoUpdatesFound);
            }

            View.DisplayHiddenUpdateCount(numHiddenUpdatesToShow);

            View.EndUpdate(engine.HasIncompleteUpdates());

            // With nothing listed, the method returns early, so the status total is not updated
            // and neither ReportAvailableUpdates nor SetDisplayed is called on the engine.
            if (!updatesDisplayed)
            {
                View.DisplayNoUpdatesAvailable();
                return;
            }

            UpdateTotalSizeOfSelectedUpdates();
            View.DisplayView(true, false);

            engine.ReportAvailableUpdates(true);
            engine.SetDisplayed(true);
        }

        /// <summary>
        /// Runs once per Id per rebuild. Each warning flag maps to one view call, except the three
        /// maintenance-completed flags, which share a single package-manager warning. A disabled
        /// requirement adds one warning per required cluster whose best antidependent cannot be
        /// downloaded.
        /// </summary>
        private void EvaluateUpdateForWarnings(Update update)
        {
            if (processedUpdateIds.Contains(update.Id))
            {
                return;
            }

            // Ensure that notifications appear only once based on warnings
            update.RemoveNotifications(UpdateNotificationType.SspNotFound);
            update.RemoveNotifications(UpdateNotificationType.SspExpired);
            update.RemoveNotifications(UpdateNotificationType.SspUndetermined);
            update.RemoveNotifications(UpdateNotificationType.Fat32);
            update.RemoveNotifications(UpdateNotificationType.IERequired);
            update.RemoveNotifications(UpdateNotificationType.InformationOnly);
            update.RemoveNotifications(UpdateNotificationType.SystemMaintenanceCompleted);

            if (update.Warnings.HasFlag(UpdateWarnings.SspNotFound))
            {
                View.AddSspNotFoundWarningToUpdate(update);
            }

            if (update.Warnings.HasFlag(UpdateWarnings.SspExpired))
            {
                View.AddSspExpiredWarningToUpdate(update, update.SspExpirationDate);
            }

            if (update.Warnings.HasFlag(UpdateWarnings.SspMatchingFailed))
            {
                View.AddSspUndeterminedWarningToUpdate(update);
            }

            if (update.Warnings.HasFlag(UpdateWarnings.IERequired))
            {
                View.AddIERequiredWarningToUpdate(update);
            }

            if (update.Warnings.HasFlag(UpdateWarnings.FAT32FilesystemDetected))
            {
                View.AddFat32WarningToUpdate(update);
            }

            if (update.Warnings.HasFlag(UpdateWarnings.InformationOnly))
            {
                View.AddInformationOnlyWarningToUpdate(update);
            }

            if (update.Warnings.HasFlag(UpdateWarnings.SystemMaintenanceCompleted) ||
                update.Warnings.HasFlag(UpdateWarnings.LabVIEWMaintenanceCompleted) ||
                update.Warnings.HasFlag(UpdateWarnings.RepositoryMaintenanceCompleted))
            {
                View.AddPackageManagerWarningToUpdate(update);
            }

            if (update.Warnings.HasFlag(UpdateWarnings.CannotBeSaved))
            {
                View.AddCannotBeSavedWarningToUpdate(update);
            }

            if (update.Warnings.HasFlag(UpdateWarnings.IncludesDisabledRequirement))
            {
                foreach (var requirementCluster in update.RequiredDependencies)
                {
                    if (!requirementCluster.BestAntidependent.CanBeDownloaded)
                    {
                        View.AddDisabledRequirementWarningToUpdate(update, requirementCluster.BestAntidependent.DisplayName);
                    }
                }
            }

            processedUpdateIds.Add(update.Id);
        }

        public void UpdateChecked(ICollection<Update> checkedUpdates)
        {
            // Required updates are enforced before included and duplicate ones are disabled. The
            // size total is recomputed last, so it reflects the changes these calls make to the
            // view.
            View.EnforceRequiredUpdates(checkedUpdates);
            View.DisableIncludedUpdates();
            View.DisableDuplicateUpdates();
            UpdateTotalSizeOfSelectedUpdates();
        }

        public void UpdateTotalSizeOfSelectedUpdates()
        {
            int count;
            ulong combinedDownloadSize = GetTotalSizeOfSelectedUpdates(out count);

            ParentPresenter.SetStatusLabel(count, combinedDownloadSize);
        }

        public ulong GetTotalSizeOfSelectedUpdates()
        {
            int count;
            return GetTotalSizeOfSelectedUpdates(out count);
        }

        /// <summary>
        /// Every non-null checked update counts, but only updates not yet downloaded add to the
        /// size. In the installing view, chained updates are included and each adds its own
        /// DownloadSize; otherwise each adds DownloadSizeRecursive. For example, two checked
        /// updates, one already downloaded, give a count of 2 and the size of the other one only.
        /// </summary>
        public ulong GetTotalSizeOfSelectedUpdates(out int count)
        {
            ulong combinedDownloadSize = 0;
            count = 0;
            foreach (var update in View.GetCheckedUpdates(View.DisplayingInstallingUpdates))
            {
                if (update != null)
                {
                    if (!update.Downloaded)
                    {
                        if (!View.DisplayingInstallingUpdates)
                        {
                            combinedDownloadSize += update.DownloadSizeRecursive;
                        }
                        else
                        {
                            combinedDownloadSize += update.DownloadSize;
                        }
                    }

                    count++;
                }
            }

            return combinedDownloadSize;
        }

        private bool SetInstallForSelectedUpdates(bool resuming)
        {
            // Downloads are reset before the checked updates are marked for install; the second
            // argument is false when resuming.
            engine.ResetDownloads(true, !resuming);

            foreach (var update in View.GetCheckedUpdates(false))
            {
                engine.SetInstall(update.Id);
            }

            return true;
        }

        public void DisableInstallOptions()
        {
            View.DisableInstallOptions();
        }

        public void EnableInstallOptions()
        {
            View.EnableInstallOptions();
        }

        /// <summary>
        /// Loads available updates from the Engine.
        /// </summary>
        private void LoadUpdatesFromEngine()
        {
            // Self-updates are left out unless they are incomplete. The caller must have assigned
            // updates first, because this method clears that list and refills it in sorted order.
            List<Update> sortedByDisplayOrder = new List<Update>();
            foreach (Update item in engine.Updates)
            {
                if(!item.IsSelfUpdate || item.IsStateIncomplete(engine.Options.DownloadMode))
                {
                    sortedByDisplayOrder.Add(item);
                }
            }
            sortedByDisplayOrder.Sort(DisplayUpdatesInThisOrder);
            updates.Clear();
            foreach (var item in sortedByDisplayOrder)
            {
                updates.Add(item);
            }
        }

        /// <summary>
        /// Sorts by ascending severity rank and, within the same rank, by display name using
        /// current-culture comparison that ignores case.
        /// </summary>
        private static int DisplayUpdatesInThisOrder(Update u1, Update u2)
        {
            int u1SeverityRank = UpdateSeverityBehavior.GetSeverityRank(u1);
            int u2SeverityRank = UpdateSeverityBehavior.GetSeverityRank(u2);
            if(u1SeverityRank == u2SeverityRank)
            {
                return string.Compare(u1.DisplayName, u2.DisplayName, StringComparison.CurrentCultureIgnoreCase);
            }
            else
            {
                return u1SeverityRank.CompareTo(u2SeverityRank);
            }
        }

        /// <summary>
        /// When elevated, the checked updates are marked and downloading starts in this process.
        /// Otherwise the parent relaunches elevated with "/autoInstall", the checked Ids including
        /// chained updates, and the pass-through arguments. If ListToString yields "a,b" and
        /// PassThroughArgs is " -lang de", the result is "/autoInstall a,b -lang de". An exit code
        /// of -1 releases the lock and returns false. While the lock is held, the method returns
        /// true without acting.
        /// </summary>
        public override bool Install(bool resuming)
        {
            bool proceedWithInstall = true;
            if (OSUtils.IsElevated())
            {
                SetInstallForSelectedUpdates(resuming);
                ParentPresenter.StartDownloading();
            }
            else if (!installLocked)
            {
                installLocked = true;
                string commandLineArgs = string.Empty;
                string id = StringUtils.ListToString<Update>(View.GetCheckedUpdates(true), ",", update => { return (update.Id); });
                commandLineArgs = "/autoInstall " + id + ParentPresenter.PassThroughArgs;
                
                int elevatedProcessExitCode = ParentPresenter.ElevateUpdateService(commandLineArgs);
                
                if (elevatedProcessExitCode == -1)
                {
                    installLocked = false;
                    proceedWithInstall = false;
                }
            }
            return proceedWithInstall;
        }

        /// <summary>
        /// Presents the user with a file save dialog to save the list of updates in a text file.
        /// </summary>
        public override void SaveUpdatesList()
        {
            View.SaveUpdateList(updates);
        }

        public override void SelectAllCritical()
        {
            View.SelectAllCritical();
            UpdateTotalSizeOfSelectedUpdates();
        }

        public override void SelectNone()
        {
            View.SelectNone();
            UpdateTotalSizeOfSelectedUpdates();
        }

        /// <summary>
        /// Clears the view's list of updates, reloads and repopulates the list of updates, and re-displays the view.
        /// </summary>
        /// <param name="processingNonCriticals"> true if software and upgrades should be displayed; false if only critical software should be displayed</param>
        /// <param name="preserveCheckedState"> true if check marks should preserved; false otherwise</param>
        public void RefreshListOfUpdates(bool processingNonCriticals, bool preserveCheckedState)
        {
            PrepareUpdatesForDisplay(processingNonCriticals, preserveCheckedState);
            Display();
        }

        /// <summary>
        /// Clears the update view's list of updates and repopulates it using the current updates.  The engine is NOT re-queried.
        /// Use this if the view should be repopulated WITHOUT dropping or adding updates.
        /// </summary>
        /// <param name="preserveCheckedState"> true if check marks should preserved; false otherwise</param>
        private void RefreshShownUpdates(bool preserveCheckedState)
        {
            // When the view cannot refresh its current rows, the list is rebuilt from the engine
            // showing only critical updates.
            if(false == View.RefreshShownUpdates())
            {
                PrepareUpdatesForDisplay(false, preserveCheckedState);
            }

            Display();
        }

        /// <summary>
        /// LoadUpdatesFromEngine normally omits complete self-updates, so this appends the best one
        /// checked and not hideable, then closes the view batch with EndUpdate.
        /// </summary>
        public void ShowUpdateServiceUpdateInList()
        {
            Update bestSelfUpdate = engine.FindBestSelfUpdate();

            if (null != bestSelfUpdate)
            {
                View.AddUpdate(bestSelfUpdate, true, false);
                View.EndUpdate(engine.HasIncompleteUpdates());
            }
        }

        private void BringIncompatibilitiesToTop()
        {
            View.BringIncompatibilitiesToTop();
        }

        public bool CheckForNotifications(out bool foundCriticalNotifications)
        {
            return engine.EvaluateNotifications(View.GetCheckedUpdates(false), out foundCriticalNotifications);
        }

        /// <summary>
        /// A true result from the engine check returns at once. Otherwise the user sees the
        /// notification message; if DisplayNewNotificationsMessage returns false, the rows are
        /// refreshed with check marks kept, incompatibilities move to the top, and the method
        /// returns false.
        /// </summary>
        public bool EvaluateNotifications()
        {
            bool foundCriticalNotifications;
            if(CheckForNotifications(out foundCriticalNotifications))
            {
                return true;
            }

            if (false == View.DisplayNewNotificationsMessage(foundCriticalNotifications, engine.Options.DownloadMode))
            {
                RefreshShownUpdates(true);
                BringIncompatibilitiesToTop();
                return false;
            }

            return true;
        }

        public IEnumerable<Update> GetCheckedUpdates(bool includeChainedUpdates)
        {
            return View.GetCheckedUpdates(includeChainedUpdates);
        }

        public void UncheckAllUpdates()
        {
            View.UncheckAllUpdates();
        }
    }
}
