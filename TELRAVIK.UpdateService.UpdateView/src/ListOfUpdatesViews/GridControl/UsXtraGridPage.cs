using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;
using TELRAVIK.UpdateService.UpdatePresentation;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.UpdateView.Dialogs;
using TELRAVIK.UpdateService.UpdateView.Properties;

using Resources = TELRAVIK.UpdateService.UpdateView.Properties.Resources;

namespace TELRAVIK.UpdateService.UpdateView.ListOfUpdatesViews.GridControl
{
    /// <summary>
    /// Implements the list of updates view interface.
    /// </summary>
    public class UsXtraGridPage : XtraUserControl, IListOfUpdatesPageView
    {
        private IListOfUpdatesPagePresenter presenter;
        private int ignoreCheckEvent;
        private Dictionary<UpdateSeverity, int> sectionCounts;
        private bool displayingUpdates;

        private IContainer components;
        private LayoutControl gridLayoutControl;
        private LayoutControlGroup layoutControlGroup1;
        private UsXtraGridView usXtraGridView1;
        private LayoutControlItem layoutControlItem2;
        private LayoutControlGroup listViewLayoutControlGroup;
        private PanelControl panelControl1;
        private LayoutControlItem layoutControlItem7;
        private EmptySpaceItem emptySpaceItem4;
        private UsXtraUpdateDescription usXtraUpdateDescription1;
        private SaveFileDialog saveFileDialog1;
        private LabelControl updatesHiddenLabel;
        private LayoutControlItem layoutControlItemUpdatesHidden;

        /// <summary>
        /// Gets or sets the presenter for the updates page.
        /// </summary>
        public IListOfUpdatesPagePresenter Presenter
        {
            get
            {
                return presenter;
            }
            set
            {
                // A null value keeps the current presenter. ParentPresenter and its Engine must be
                // non-null, because the child controls are wired from them straight away.
                if (value == null) { return; }

                presenter = value;
                presenter.View = this;

                usXtraGridView1.UpdateServicePresenter = presenter.ParentPresenter;
                usXtraUpdateDescription1.Context = presenter.ParentPresenter.Engine.Context;
            }
        }

        /// <summary>
        /// Getter/Setter for list of updated being visible.
        /// Needed because of this error in .NET 2:
        /// http://social.msdn.microsoft.com/forums/en-US/Vsexpressvb/thread/1cbd7d91-9f92-40da-8ced-a3b201230c01/
        /// </summary>
        public bool ListOfUpdatesVisible
        {
            get
            {
                return Visible;
            }
            set
            {
                Visible = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not all updates are shown, or only a subset of updates.
        /// </summary>
        public bool ShowingAllUpdates { get; set; }

        /// <summary>
        /// Gets a value indicating whether the list is currently displaying updates to be installed.
        /// </summary>
        public bool DisplayingInstallingUpdates { get { return this.usXtraGridView1.DisplayingInstallingUpdates; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="UsXtraGridPage"/> class.
        /// </summary>
        public UsXtraGridPage()
        {
            // InitializeComponent sets the grid's ParentPage to null, so the back-link has to be
            // assigned after it.
            InitializeComponent();
            this.usXtraGridView1.ParentPage = this;
            sectionCounts = new Dictionary<UpdateSeverity, int>();
            Localizer.Localize(this);
        }

        /// <summary>
        /// Called by the presenter when the service engine is about to start checking for updates.
        /// </summary>
        public void StartUpdate()
        {
            // Counts and the displaying flag are reset here, so section counts do not carry over
            // from one check to the next.
            ListOfUpdatesVisible = false;
            usXtraGridView1.Reset();
            sectionCounts.Clear();
            displayingUpdates = false;
        }

        /// <summary>
        /// Called by the presenter when the service engine has just finished checking for updates.
        /// </summary>
        /// <param name="installing">If true, only update in the installing queue are shown.</param>
        public void EndUpdate(bool installing)
        {
            ShowListOfUpdates(installing);
        }

        /// <summary>
        /// Updates the items in the grid view to display the proper severity for each group.
        /// </summary>
        public void UpdateGroupSeverityHeaders(bool installing = false)
        {
            var list = installing ? usXtraGridView1.CurrentDataSource : usXtraGridView1.DisplayUpdates;
            foreach (var item in list)
            {
                if (!item.IsPlaceholder)
                {
                    if (installing)
                    {
                        item.SetGroupSeverity(0, false);
                    }
                    else
                    {
                        // Every non-placeholder item must have its grouped severity in
                        // sectionCounts, which only AddUpdate fills. An item added any other way
                        // since the last StartUpdate throws KeyNotFoundException here.
                        // Placeholders come from AddEmptyGroup and are never counted.
                        item.SetGroupSeverity(sectionCounts[UpdateSeverityBehavior.GetSeverityForGrouping(item.UpdateBase.Severity)], true);
                    }

                }
            }
            
            usXtraGridView1.RefreshData();
        }

        private void ShowListOfUpdates(bool installing)
        {
            // The source is chosen before the rows are built, and the severity headers need the
            // built rows. The page is made visible only after the grid is filled and expanded.
            listViewLayoutControlGroup.Visibility = LayoutVisibility.Always;
           
            if (installing)
            {
                usXtraGridView1.ShowInstallingSource();
            }
            else
            {
                usXtraGridView1.ShowDisplaySource();
            }
            
            usXtraGridView1.ShowUpdates();
            UpdateGroupSeverityHeaders(installing);
            usXtraGridView1.ExpandAllGroups();
            ListOfUpdatesVisible = true;
        }

        /// <summary>
        /// Shows or hides a progress column.
        /// </summary>
        /// <param name="show">If true, the progess column is rendered visible, else it is hidden.</param>
        public void ShowProgressColumn(bool show)
        {
            usXtraGridView1.ShowProgressColumn(show);
        }

        /// <summary>
        /// Sets an update's current progress based on the progresss column.
        /// </summary>
        /// <param name="id">ID of the update to update.</param>
        /// <param name="max">Max value of the progress.</param>
        /// <param name="value">Value of the progress.</param>
        public void SetCurrentProgressForItem(string id, int max, int value)
        {
            usXtraGridView1.SetCurrentProgressForItem(id, max, value);
        }

        /// <summary>
        /// Shows the description of the specified update.
        /// </summary>
        public void ShowUpdate(DisplayUpdate update)
        {
            usXtraUpdateDescription1.ShowUpdate(update, this.displayingUpdates);
        }

        /// <summary>
        /// Disables the installation option controls.
        /// </summary>
        public void DisableInstallOptions()
        {
            usXtraUpdateDescription1.DisableInstallOptions();
        }

        /// <summary>
        /// Enables the installation option controls.
        /// </summary>
        public void EnableInstallOptions()
        {
            usXtraUpdateDescription1.EnableInstallOptions();
        }

        /// <summary>
        /// Event handler when an update is checked.
        /// </summary>
        /// <param name="update">Update that was checked.</param>
        public void ItemChecked(Update update)
        {
            // A single checked update is wrapped in a list to match the presenter's signature.
            if (ignoreCheckEvent > 0) { return; }

            var list = new List<Update> { update };
            Presenter.UpdateChecked(list);
        }

        /// <summary>
        /// Clears all that has been added to the control.
        /// </summary>
        public void Clear()
        {
            usXtraGridView1.Reset();
        }

        /// <summary>
        /// Adds an update to the grid view.
        /// </summary>
        /// <param name="update">Item to add to the grid view.</param>
        /// <param name="updateChecked">Whether or not the update should be checked.</param>
        /// <param name="canHide">Whether or not the update can be hidden.</param>
        public void AddUpdate(Update update, bool updateChecked, bool canHide)
        {
            if (update == null) { return; }
            // This flag is later passed to the description control when it shows or refreshes an
            // update.
            this.displayingUpdates = true;

            // handle the add into the grid and also handle the group section count
            usXtraGridView1.AddUpdate(update, updateChecked, canHide);
            // Updates are counted by their grouping severity, not their raw severity. Two updates
            // whose severities map to the same group both add to one count, giving 2.
            var severity = UpdateSeverityBehavior.GetSeverityForGrouping(update.Severity);

            if (!sectionCounts.ContainsKey(severity))
            {
                sectionCounts[severity] = 0;
            }
            sectionCounts[severity]++;
        }

        /// <summary>
        /// Add an empty group to the grid view.
        /// </summary>
        /// <param name="severity">Group section that the empty group should be added to.</param>
        /// <param name="status">status displayed on the empty group</param>
        public void AddEmptyGroup(UpdateSeverity severity, PlaceholderGroupStatus status)
        {
            usXtraGridView1.AddEmptyGroup(severity, status);
        }

        /// <summary>
        /// (Addresses GBIL00008096)
        /// Returns a list of updates that are checked.
        /// </summary>
        /// <param name="includeChainedUpdates">
        /// Whether to include other updates chained from the items in the list displayed.
        /// Also causes chained updates to be displayed in teh grid control.
        /// </param>
        public IEnumerable<Update> GetCheckedUpdates(bool includeChainedUpdates)
        {
            return usXtraGridView1.GetCheckedUpdates(includeChainedUpdates);
        }

        /// <summary>
        /// Returns true if any update is checked, even if it is checked in the other page view.
        /// </summary>
        public bool IsAnyUpdateChecked()
        {
            return usXtraGridView1.IsAnyUpdateChecked();
        }

        /// <summary>
        /// Displays a list of warning notifications to the user.
        /// </summary>
        public bool DisplayWarningMessages(IEnumerable<Notification> enumerable)
        {
            return false;
        }

        /// <summary>
        /// Selects all critical updates.
        /// </summary>
        public void SelectAllCritical()
        {
            // These queries are lazy, so each one is evaluated against the current check states
            // when it is enumerated. Only selectable critical updates that are still unchecked are
            // toggled.
            var criticalUpdates = usXtraGridView1.DisplayUpdates.Where(u => u.UpdateBase.Severity.IsCritical);
            var selectableCriticalUpdates = criticalUpdates.Where(u => !u.DisabledDueToInclusion && !u.DisabledDueToDuplication);
            var uncheckedCriticalUpdates = selectableCriticalUpdates.Where(u => !u.Checked);
            var displayedCriticalUpdatesList = criticalUpdates.Except(selectableCriticalUpdates).ToList();
            var togglableUpdates = usXtraGridView1.ToggleCheckboxesIfAllowed(uncheckedCriticalUpdates);
            var nonSelectableCriticalUpdatesExist = criticalUpdates
                                                   .Where(u => u.DisabledDueToDuplication || u.DisabledDueToInclusion)
                                                   .Except(displayedCriticalUpdatesList).Any();


            // Warning if any non-viewable critical updates were hidden/excluded/duplicates
            if (nonSelectableCriticalUpdatesExist)
            {
                AstMessageBox.Show(
                    Resources.SelectAllCriticalWarning, 
                    null,
                    AstMessageBoxIcon.Warning,
                    AstMessageBoxButtons.OK);
                // After the warning, the updates this call toggled are unselected again, so the
                // call leaves no new selection behind.
                UnselectUpdates(togglableUpdates);
            }
        }

        /// <summary>
        /// Unselects all updates.
        /// </summary>
        public void SelectNone()
        {
            UnselectUpdates(usXtraGridView1.DisplayUpdates);
        }

        void UnselectUpdates(IEnumerable<DisplayUpdate> updates)
        {
            // The Where is lazy, so an update unchecked since the call began drops out. Each pass
            // removes whatever the grid reports as toggled.
            var remainingUpdates = updates.Where(u => u.Checked);
            do
            {
                var toggledUpdates = usXtraGridView1.ToggleCheckboxesIfAllowed(remainingUpdates).ToList();
                if (toggledUpdates.Count == 0) { break; }
                remainingUpdates = remainingUpdates.Except(toggledUpdates);
            } while (remainingUpdates.Count() > 0);
        }

        /// <summary>
        /// Displays a SaveFileDialog and writes the currently displayed list of updates to a text file the user has specified.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported. A message box will also be displayed to the user.")]
        public void SaveUpdateList(IEnumerable<Update> updates)
        {
            saveFileDialog1.Filter = Resources.SaveFileDialogFilters;
            // If the dialog returns anything other than OK, nothing is written and no error is
            // shown.
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    var extension = new FileInfo(saveFileDialog1.FileName).Extension;
                    // The match on the extension is exact, so only a lowercase ".pdf" produces a
                    // PDF. Every other extension, including none, uses the plain-text writer
                    // because the default label shares the ".txt" branch.
                    switch (extension)
                    {
                        case ".pdf":
                            using (var writer = new PdfWriter())
                            {
                                UpdateListWriter.WriteFile(saveFileDialog1.FileName, updates, writer, Presenter.ParentPresenter.Engine);
                            }
                            break;
                        default:
                        case ".txt":
                            UpdateListWriter.WriteFile(saveFileDialog1.FileName, updates, new PlaintextWriter("* "), Presenter.ParentPresenter.Engine);
                            break;
                    }
                }
                catch (IOException ex)
                {
                    Record.ReportError(Presenter.ParentPresenter.Engine.Report, ErrorCode.SaveFileError, "USXtraGridPage.SaveUpdateList", true, ex, "Unable to save the specified file.");
                AstMessageBox.Show(
                    Resources.SaveErrorString,
                    Resources.SaveErrorTitle,
                    AstMessageBoxIcon.Warning,
                    AstMessageBoxButtons.OK);
                }
                catch (Exception ex)
                {
                    Record.ReportError(Presenter.ParentPresenter.Engine.Report, ErrorCode.SaveFileError, "USXtraGridPage.SaveUpdateList", true, ex, "There was an error generating the file.");
                AstMessageBox.Show(
                    Resources.SaveGeneralError,
                    Resources.SaveErrorTitle,
                    AstMessageBoxIcon.Warning,
                    AstMessageBoxButtons.OK);
                }
            }
        }

        /// <summary>
        /// Updates the notification text for SSP server errors
        /// </summary>
        public void AddSspExpiredWarningToUpdate(Update update, DateTime sspExpiration)
        {
            if (update == null) { return; }

            Notification notification = new Notification(UpdateNotificationType.Notification)
            {
                Severity = NotificationSeverity.Critical,
                Title = StringUtils.FormatLocal(Resources.SspServiceExpired, sspExpiration.ToShortDateString()),
                Url = Resources.SspServiceExpiredMoreInfoURL, 
                TargetApplication = NotificationTargetApplication.LabVIEW
            };

            update.AddNotification(notification);
        }

        /// <summary>
        /// Updates the notification text for SSP server errors
        /// </summary>
        public void AddSspNotFoundWarningToUpdate(Update update)
        {
            if (update == null) { return; }
            
            bool nilmNeedsToBeUpdated = false;
            // The installed version is checked only in a 64-bit process. A version of
            // AstVersion.MinValue never selects the alternate title. A version of 3.5, for
            // example, does.
            if (Environment.Is64BitProcess)
            {
                var nilmVersion = presenter.ParentPresenter.Engine.Context.InstalledNilmVersion;
                nilmNeedsToBeUpdated = (nilmVersion != AstVersion.MinValue && nilmVersion < new AstVersion(4, 0)) ;
            }


            Notification notification = new Notification(UpdateNotificationType.Notification)
                {
                    Severity = NotificationSeverity.Critical,
                    Title =nilmNeedsToBeUpdated ? Resources.SspNilm41Required : Resources.SspServiceNotFound,
                    Url = Resources.SspServiceNotFoundMoreInfoURL, 
                    TargetApplication = NotificationTargetApplication.LabVIEW
                };

            update.AddNotification(notification);
        }

        /// <summary>
        /// Updates the notification text for SSP server errors
        /// </summary>
        public void AddSspUndeterminedWarningToUpdate(Update update)
        {
            if (update == null) { return; }

            Notification notification = new Notification(UpdateNotificationType.Notification)
            {
                Severity = NotificationSeverity.Critical,
                Title = Resources.SspServiceUndetermined, 
                TargetApplication = NotificationTargetApplication.LabVIEW
            };

            update.AddNotification(notification);
        }

        /// <summary>
        /// Updates the notification text to indicate that IE is required
        /// </summary>
        public void AddIERequiredWarningToUpdate(Update update)
        {
            if (update == null) { return; }

            Notification notification = new Notification(UpdateNotificationType.UpdateInclusion)
            {
                Severity = NotificationSeverity.Warning,
                Title = Resources.IEVersionRequired,
                TargetApplication = NotificationTargetApplication.LabVIEW
            };

            update.AddNotification(notification);
        }

        /// <summary>
        /// Updates the notification text to indicate that FAT32 is not supported
        /// </summary>
        public void AddFat32WarningToUpdate(Update update)
        {
            if (update == null) { return; }

            Notification notification = new Notification(UpdateNotificationType.Fat32Warning)
            {
                Severity = NotificationSeverity.Warning,
                Title = Resources.FatWarning,
                TargetApplication = NotificationTargetApplication.LabVIEW
            };

            update.AddNotification(notification);
        }

        /// <summary>
        /// Updates the notification text to indicate that the update is for information only
        /// </summary>
        public void AddInformationOnlyWarningToUpdate(Update update)
        {
            if (update == null) { return; }

            Notification notification = new Notification(UpdateNotificationType.InformationOnly)
            {
                Severity = NotificationSeverity.Information,
                Title = Resources.InformationOnlyAlert,
                TargetApplication = NotificationTargetApplication.LabVIEW
            };

            update.AddNotification(notification);
        }

        /// <summary>
        /// Updates the notification text to indicate that a requirement of the update is disabled
        /// </summary>
        public void AddDisabledRequirementWarningToUpdate(Update update, string requirementName)
        {
            if (update == null) { return; }

            Notification notification = new Notification(UpdateNotificationType.DisabledRequirement)
            {
                Severity = NotificationSeverity.Warning,
                Title = StringUtils.FormatLocal(Resources.DisabledRequirementWarning, requirementName),
                TargetApplication = NotificationTargetApplication.LabVIEW
            };

            update.AddNotification(notification);
        }

        /// <summary>
        /// Updates the notification text to indicate that the update is handled by a package manager
        /// </summary>
        public void AddPackageManagerWarningToUpdate(Update update)
        {
            update?.AddNotification(new Notification(UpdateNotificationType.PackageManager)
            {
                Severity = NotificationSeverity.Warning,
                Title = Resources.PackageManagerWarning,
                TargetApplication = NotificationTargetApplication.LabVIEW
            });
        }

        /// <summary>
        /// Updates the notification text to indicate that the update cannot be saved locally
        /// </summary>
        public void AddCannotBeSavedWarningToUpdate(Update update)
        {
            update?.AddNotification(new Notification(UpdateNotificationType.CannotBeSaved)
            {
                Severity = NotificationSeverity.Warning,
                Title = Resources.CannotBeSavedWarning,
                TargetApplication = NotificationTargetApplication.LabVIEW
            });
        }

        /// <summary>
        /// Disables updates included in checked updates.
        /// </summary>
        public void DisableIncludedUpdates()
        {
            // The first pass clears every inclusion flag and includer name. The second pass
            // therefore works from a clean state, and an update is no longer disabled once its
            // includer is unchecked.
            foreach (var updateDisplay in usXtraGridView1.DisplayUpdates)
            {
                updateDisplay.DisabledDueToInclusion = false;
                updateDisplay.IncluderUpdateNames.Clear();
            }

            var anyRefreshed = false;
            foreach (var updateDisplay in usXtraGridView1.DisplayUpdates)
            {
                if (DisableIfIncluded(updateDisplay)) 
                {
                    anyRefreshed = true;
                }
            }

            if (anyRefreshed)
            {
                usXtraGridView1.RefreshData(); // This cause the update control to graphically show the change
            }
        }

        private bool DisableIfIncluded(DisplayUpdate updateControl)
        {
            var processedUpdates = new List<DisplayUpdate>();
            var includingUpdates = new List<string>();
            if (ShouldDisableIfIncluded(updateControl, ref processedUpdates, ref includingUpdates))
            {
                foreach (var name in includingUpdates)
                {
                    if (!updateControl.IncluderUpdateNames.Contains(name))
                    {
                        updateControl.IncluderUpdateNames.Add(name);
                    }
                }

                // When an update appears among its own includers, it stays disabled only while it
                // is checked itself. In every other case, a checked includer disables it.
                if (processedUpdates.Contains(updateControl))
                {
                    updateControl.DisabledDueToInclusion = updateControl.Checked;
                }
                else
                {
                    updateControl.DisabledDueToInclusion = true;
                }
            }
            // The update's AlreadyIncluded value is synced to the display flag. The method returns
            // true only when that value changed, so the grid is refreshed only when something
            // visible differs.
            if (updateControl.UpdateBase.AlreadyIncluded != updateControl.DisabledDueToInclusion)
            {
                updateControl.UpdateBase.AlreadyIncluded = (updateControl.DisabledDueToInclusion);
                return true;
            }
            return false;
        }

        private bool ShouldDisableIfIncluded(DisplayUpdate updateControl, ref List<DisplayUpdate> processedUpdates, ref List<string> includingUpdates)
        {
            if (processedUpdates.Contains(updateControl))
            {
                return false;
            }

            var anyUpdated = false;
            foreach (var includingUpdate in updateControl.UpdateBase.IncludedBy)
            {
                var updateControl1 = GetControlForUpdate(includingUpdate);
                if (updateControl1 == null)
                {
                    continue;
                }
                processedUpdates.Add(updateControl1);
                if (updateControl1.Checked ||
                    ShouldDisableIfIncluded(updateControl1, ref processedUpdates, ref includingUpdates))
                {
                    anyUpdated = true;
                    includingUpdates.Add(includingUpdate.DisplayName);
                }
            }

            return anyUpdated;
        }

        /// <summary>
        /// Disables updates that are duplicates of checked updates.
        /// </summary>
        public void DisableDuplicateUpdates()
        {
            var anyRefreshed = false;
            foreach (var updateDisplay in usXtraGridView1.DisplayUpdates)
            {
                // The reset pass ensures duplicates of an update that has since been unchecked are
                // enabled again.
                updateDisplay.DisabledDueToDuplication = false; 
                updateDisplay.DuplicateUpdateNames.Clear();
            }

            // The second pass reads flags as it goes. If two checked updates are duplicates of
            // each other, the one earlier in DisplayUpdates disables the later one, and the later
            // one is then skipped as a source. Inclusion flags are read as they stand, so the
            // result depends on whether DisableIncludedUpdates has run.
            foreach (var updateDisplay in usXtraGridView1.DisplayUpdates)
            {
                if (updateDisplay.Checked && 
                    !updateDisplay.DisabledDueToInclusion && 
                    !updateDisplay.DisabledDueToDuplication)
                {
                    foreach (var duplicateUpdateBase in updateDisplay.UpdateBase.DuplicateUpdates)
                    {
                        var duplicateUpdate = GetControlForUpdate(duplicateUpdateBase);
                        if (duplicateUpdate != null)
                        {
                            duplicateUpdate.DisabledDueToDuplication = true;
                            duplicateUpdate.DuplicateUpdateNames.Add(updateDisplay.DisplayTitle);
                            anyRefreshed = true;
                        }
                    }
                }
            }

            if (anyRefreshed)
            {
                usXtraGridView1.RefreshData(); // This cause the update control to graphically show the change
            }
        }

        /// <summary>
        /// Callers treat a null result as an update not shown in this grid and skip it.
        /// </summary>
        private DisplayUpdate GetControlForUpdate(Update update)
        {
            if (update == null)
            {
                return null;
            }

            var updateControl = usXtraGridView1.GetDisplayUpdate(update.Id);
            return updateControl;
        }

        /// <summary>
        /// Displays that no updates are available.
        /// </summary>
        public void DisplayNoUpdatesAvailable()
        {
            usXtraUpdateDescription1.DisplayNoUpdatesAvailable();
        }

        /// <summary>
        /// Displays views as list only or with other info.
        /// </summary>
        public void DisplayView(bool showList, bool showInfo)
        {
        }

        /// <summary>
        /// Shows a warning dialog when checking updates that are required by the given updates before users
        /// can check the given updates.
        /// </summary>
        public void EnforceRequiredUpdates(ICollection<Update> updates)
        {
            try
            {
                ignoreCheckEvent += 1;
                // This snapshot is taken before any required or disallowed update is toggled
                // automatically. If a step is refused, every displayed item not in the given
                // collection is put back to this state, which undoes changes made for earlier
                // updates in the loop.
                var originallyCheckedUpdateList = new List<Update>(GetCheckedUpdates(false));

                if (updates == null) { return; }
                foreach(var update in updates)
                {
                    if (!EnforceRequiredUpdates(update))
                    {
                        foreach (var item in usXtraGridView1.DisplayUpdates)
                        {
                            // EnforceRequiredUpdates() could return false for two different reasons:
                            // 1. User clicked to not check required and disallowed updates.
                            // 2. User cancelled the operation by clicking the title bar close [x].
                            // 
                            // If it returned false, revert changes to check/uncheck updates.
                            if (updates.Contains(item.UpdateBase))
                            {
                                // Revert the toggle of the current update
                                SetUpdateChecked(item.UpdateBase, !item.Checked);
                            }
                            else
                            {
                                SetUpdateChecked(item.UpdateBase, originallyCheckedUpdateList.Contains(item.UpdateBase));
                            }
                        }
                        return;
                    }
                }
            }
            finally
            {
                ignoreCheckEvent -= 1;
            }
        }

        /// <summary>
        /// Shows a warning dialog when checking updates that are required by the given update before users can check the given updte.
        /// </summary>
        bool EnforceRequiredUpdates(Update update)
        {
            // The direction comes from the update's current state, which the user has already
            // toggled. Checked means required updates are added and disallowed ones cleared.
            // Unchecked means the updates that depend on it are cleared.
            if (IsUpdateChecked(update))
            {
                // handle checking an item
                foreach (DependencyCluster cluster in update.RequiredDependencies)
                {
                    // check to see if we have a required update that's a service pack but does not have a valid ssp
                    if (cluster.BestAntidependent.SspRequired)
                    {
                        var status = presenter.ParentPresenter.Engine.SerialNumberManager.GetSspStatusForUpdate(cluster.BestAntidependent);
                        if (status == SerialNumberSspStatus.Expired || status == SerialNumberSspStatus.NotFound)
                        {
                            AstMessageBox.Show(
                                StringUtils.FormatLocal(Resources.RequiredUpdateSSPExpiredMessage, cluster.BestAntidependent.DisplayName, update.DisplayName),
                                null,
                                AstMessageBoxIcon.Warning,
                                AstMessageBoxButtons.OK);
                            return false;
                        }
                    }
                }

                List<Update> requiredUpdates = new List<Update>();
                List<Update> disallowedUpdates = new List<Update>();

                // call a member function that will collect all of the updates that needs to be selected and update who they are.
                CollectRequiredUpdates(update.RequiredDependencies, ref requiredUpdates, ref disallowedUpdates);
                CollectDisallowedUpdates(update.DisallowedDependencies, ref disallowedUpdates);

                string requiredMessage = StringUtils.FormatLocal(Resources.RequiredUpdatesMessage, update.DisplayName);
                if (!ShowRequiredUpdatesMessage(requiredMessage, requiredUpdates))
                {
                    return false;
                }

                string disallowedMessage = StringUtils.FormatLocal(Resources.DisallowedUpdatesMessage, update.DisplayName);
                if (!ShowRequiredUpdatesMessage(disallowedMessage, disallowedUpdates))
                {
                    return false;
                }

                // post warning for any updates that are about to be selected/cleared
                foreach (Update reqUpdate in requiredUpdates)
                {
                    SetUpdateChecked(reqUpdate, true);
                }

                foreach (Update disUpdate in disallowedUpdates)
                {
                    SetUpdateChecked(disUpdate, false);
                }
            }
            else
            {
                // handle unchecking an item
                List<Update> dependentUpdates = new List<Update>();
                CollectDependentUpdates(update.DependentDependencies, ref dependentUpdates);

                string dependentMessage = StringUtils.FormatLocal(Resources.DependentUpdatesMessage, update.DisplayName);
                if (!ShowRequiredUpdatesMessage(dependentMessage, dependentUpdates))
                {
                    return false;
                }

                foreach (Update depUpdate in dependentUpdates)
                {
                    SetUpdateChecked(depUpdate, false);
                }
            }

            return true;
        }

        private void CollectRequiredUpdates(IEnumerable<DependencyCluster> requiredDependencyClusters, ref List<Update> requiredUpdates, ref List<Update> disallowedUpdates)
        {
            // handle checking an item
            List<Update> boundRequiredUpdates = new List<Update>();
            
            // identify any antidependency clusters that do not already have anything checked that satisfies it.
            foreach (DependencyCluster cluster in requiredDependencyClusters)
            {
                bool containsSatisfiedUpdate = false;
                foreach (Update antidependent in cluster.Antidependents)
                {
                    if (IsUpdateChecked(antidependent))
                    {
                        containsSatisfiedUpdate = true;
                        break;
                    }
                }
                if (!containsSatisfiedUpdate)
                {
                    boundRequiredUpdates.Add(cluster.BestAntidependent);
                }
            }
            
            // Find any newly required updates from the unsatisfied antidependency clusters, we make sure we don't test this against 
            // anything that is already in the list, because that list could be circular and we don't need to test something that we already tested
            // recursive update enumerator starts here
            foreach (Update requiredUpdate in boundRequiredUpdates)
            {
                if (!requiredUpdates.Contains(requiredUpdate))
                {
                    requiredUpdates.Add(requiredUpdate);
                    CollectRequiredUpdates(requiredUpdate.RequiredDependencies, ref requiredUpdates, ref disallowedUpdates);
                    CollectDisallowedUpdates(requiredUpdate.DisallowedDependencies, ref disallowedUpdates);
                }
            }
        }

        private void CollectDisallowedUpdates(IEnumerable<DependencyCluster> disallowedDependencyClusters, ref List<Update> disallowedUpdates)
        {
            // collect disallowed updates from clusters
            foreach (DependencyCluster cluster in disallowedDependencyClusters)
            {
                // Only antidependents that are currently checked are collected, since unchecked
                // ones need no change. Each one added also pulls in its checked dependents, which
                // would lose their requirement once it is cleared.
                foreach (Update antidependent in cluster.Antidependents)
                {
                    if (IsUpdateChecked(antidependent))
                    {
                        if (!disallowedUpdates.Contains(antidependent))
                        {
                            disallowedUpdates.Add(antidependent);
                            // since an update can be disallowed in two ways, by being in a disallowed cluster
                            // or because it is required by a required update:
                            CollectDependentUpdates(antidependent.DependentDependencies, ref disallowedUpdates);
                        }
                    }
                }
            }
        }

        private void CollectDependentUpdates(IEnumerable<DependencyCluster> dependentDependencyClusters, ref List<Update> dependentUpdates)
        {
            List<Update> boundDependentUpdates = new List<Update>();

            // handle unchecking an item
            foreach (DependencyCluster cluster in dependentDependencyClusters)
            {
                if (IsUpdateChecked(cluster.Dependent))
                {
                    bool depClusterContainsSatisfiedUpdate = false;

                    // An antidependent already in the removal list does not count as satisfying
                    // the cluster. For example, if A depends on the cluster {B, C} and only B is
                    // checked, unchecking B adds A. If C is checked as well, A stays. This reads
                    // the raw Checked flag rather than IsUpdateChecked, so disabled items still
                    // count here.
                    foreach (Update antidependent in cluster.Antidependents)
                    {
                        if (usXtraGridView1.GetDisplayUpdate(antidependent.Id)?.Checked == true &&
                            !dependentUpdates.Contains(antidependent))
                        {
                            depClusterContainsSatisfiedUpdate = true;
                            break;
                        }
                    }

                    if (!depClusterContainsSatisfiedUpdate)
                    {
                        boundDependentUpdates.Add(cluster.Dependent);
                    }
                }
            }
            
            // recursive update enumerator starts here
            foreach (Update boundDependentUpdate in boundDependentUpdates)
            {
                if (!dependentUpdates.Contains(boundDependentUpdate))
                {
                    dependentUpdates.Add(boundDependentUpdate);
                    CollectDependentUpdates(boundDependentUpdate.DependentDependencies, ref dependentUpdates);                 
                }
            }
        }

        /// <summary>
        /// Sets the checked state of the item with the specified update.
        /// </summary>
        public void SetUpdateChecked(Update update, bool checkState)
        {
            if (update == null) { return; }

            // Read-only and automation modes never change a check state. A limited user can change
            // only critical updates. All other modes fall through to the change below.
            switch (Presenter.ParentPresenter.Engine.AccessMode.AccessMode)
            {
                case AccessMode.ReadOnly:
                case AccessMode.AutomationSettings:
                case AccessMode.AutomationQuery:
                case AccessMode.AutomationNotify:
                    return; // tests will fail if this causes UncheckDependent to be invoked from this point OR a MessageBox to progress
                case AccessMode.LimitedUser:
                    if (!update.Severity.IsCritical)
                    {
                        return; // tests will fail if this causes UncheckDependent to be invoked from this point OR a MessageBox to progress
                    }
                    break;
            }
           

            try
            {
                ignoreCheckEvent += 1;
                bool anyRefreshed = false;

                DisplayUpdate updateControl = usXtraGridView1.GetDisplayUpdate(update.Id);
                // The grid is rebuilt only when the state actually changes. An update with no item
                // in this grid is ignored.
                if (updateControl != null && updateControl.Checked != checkState)
                {
                    updateControl.Checked = checkState;
                    anyRefreshed = true;
                }

                if (anyRefreshed)
                {
                    usXtraGridView1.ShowUpdates();
                }
            }
            finally
            {
                ignoreCheckEvent -= 1;
            }
        }

        /// <summary>
        /// Unchecks all updates in the list and refreshes the display.
        /// </summary>
        public void UncheckAllUpdates()
        {
            foreach (DisplayUpdate item in usXtraGridView1.DisplayUpdates)
            {
                // This sets the flag directly, without the access-mode check or the check-event
                // counter that SetUpdateChecked applies.
                item.Checked = false;
            }
            usXtraGridView1.ShowUpdates();
        }

        /// <summary>
        /// Displays a dialog with a list of required updates if there are any required updates that will automatically be selected; otherwise does nothing.
        /// Returns true if the user is informed of a list of updates to be selected and clicked to accept.
        /// Returns false if the user clicked cancel or if the update in question is not selected in the list of updates.
        /// </summary>
        public bool ShowRequiredUpdatesMessage(string message, IEnumerable<Update> requiredUpdates) // Called from unit tests.
        {
            // An empty or null list returns true without showing a dialog, so callers can pass
            // every list unconditionally. Otherwise the page must be hosted in a form, because
            // ParentForm supplies the title and the owner.
            if (requiredUpdates == null || !requiredUpdates.Any())
            {
                return true;
            }
            using (RequiredUpdatesDialog requiredUpdatesDialog = new RequiredUpdatesDialog(message, ParentForm.Text, requiredUpdates))
            {
                return requiredUpdatesDialog.ShowDialog(ParentForm) == DialogResult.OK;
            }
        }

        private bool IsUpdateChecked(Update update)
        {
            if (null != update)
            {
                DisplayUpdate item = usXtraGridView1.GetDisplayUpdate(update.Id);
                if (item != null)
                {
                    // An item disabled by inclusion or duplication counts as unchecked. A null
                    // update, or one with no item in this grid, also returns false.
                    return item.Checked && !item.DisabledDueToInclusion && !item.DisabledDueToDuplication;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true to proceed with incompatibility checking, or false if the cancel operation should be invoked.
        /// </summary>
        public bool DisplayNewNotificationsMessage(bool critical, OptionsDownloadMode downloadMode)
        {
            if (downloadMode == OptionsDownloadMode.Install)
            {

                // The result is true only when the dialog returns No. In install mode the critical
                // flag selects both the text and the icon; in other modes it selects only the
                // icon.
                return AstMessageBox.Show(critical ? Resources.IncompatibilitiesPrompt_Critical : Resources.IncompatibilitiesPrompt_Warning,
                   icon: critical ? AstMessageBoxIcon.Error : AstMessageBoxIcon.Warning,
                   buttons: AstMessageBoxButtons.ViewIncompatibilitiesProceedWithInstallation) == DialogResult.No;
            }
            return AstMessageBox.Show(Resources.IncompatibilitiesPrompt_Save,
            icon: critical ? AstMessageBoxIcon.Error : AstMessageBoxIcon.Warning,
            buttons: AstMessageBoxButtons.ViewIncompatibilitiesProceedWithDownload) == DialogResult.No;
        }

        /// <summary>
        /// Refreshes the display on the current data source
        /// </summary>
        /// <returns>is the data source is refreshed</returns>
        public bool RefreshShownUpdates()
        {
            usXtraGridView1.RefreshData();
            usXtraUpdateDescription1.RefreshData(displayingUpdates);
            // The result is always true.
            return true;
        }

        /// <summary>
        /// Puts the incompatibilities at the top of the grid.
        /// </summary>
        public void BringIncompatibilitiesToTop()
        {
            usXtraGridView1.BringIncompatibilitiesToTop();
        }

        /// <summary>
        /// Displays the number of hidden updates on the updates page.
        /// </summary>
        public void DisplayHiddenUpdateCount(int hiddenCount)
        {
            // A count of 0 hides the row entirely. A count of 1 uses the singular text, and any
            // other count, including a negative one, goes into the formatted plural text.
            switch (hiddenCount)
            {
                case 0:
                    this.layoutControlItemUpdatesHidden.Visibility = LayoutVisibility.Never;
                    return;
                case 1:
                    this.updatesHiddenLabel.Text = Resources.SingleUpdateHidden;
                    this.layoutControlItemUpdatesHidden.Visibility = LayoutVisibility.Always;
                    return;
                default:
                    this.updatesHiddenLabel.Text = StringUtils.FormatLocal(Resources.MultipleUpdatesHidden, hiddenCount);
                    this.layoutControlItemUpdatesHidden.Visibility = LayoutVisibility.Always;
                    return;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The hidden-count label sits at the top, 13 pixels high. Below it come the grid, a fixed
        /// 5-pixel spacer and the description panel. ParentPage, UpdateServicePresenter and Context
        /// are left null here and wired by the constructor and the Presenter setter.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UsXtraGridPage));
            this.gridLayoutControl = new DevExpress.XtraLayout.LayoutControl();
            this.updatesHiddenLabel = new DevExpress.XtraEditors.LabelControl();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.usXtraUpdateDescription1 = new UsXtraUpdateDescription();
            this.usXtraGridView1 = new UsXtraGridView();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.listViewLayoutControlGroup = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem7 = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem4 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItemUpdatesHidden = new DevExpress.XtraLayout.LayoutControlItem();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.gridLayoutControl)).BeginInit();
            this.gridLayoutControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listViewLayoutControlGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemUpdatesHidden)).BeginInit();
            this.SuspendLayout();
            // 
            // gridLayoutControl
            // 
            this.gridLayoutControl.AllowCustomization = false;
            this.gridLayoutControl.BackColor = System.Drawing.Color.White;
            this.gridLayoutControl.Controls.Add(this.updatesHiddenLabel);
            this.gridLayoutControl.Controls.Add(this.panelControl1);
            this.gridLayoutControl.Controls.Add(this.usXtraGridView1);
            resources.ApplyResources(this.gridLayoutControl, "gridLayoutControl");
            this.gridLayoutControl.Name = "gridLayoutControl";
            this.gridLayoutControl.Root = this.layoutControlGroup1;
            // 
            // updatesHiddenLabel
            // 
            this.updatesHiddenLabel.Appearance.ForeColor = ((System.Drawing.Color)(resources.GetObject("updatesHiddenLabel.Appearance.ForeColor")));
            this.updatesHiddenLabel.Appearance.Options.UseForeColor = true;
            resources.ApplyResources(this.updatesHiddenLabel, "updatesHiddenLabel");
            this.updatesHiddenLabel.Name = "updatesHiddenLabel";
            this.updatesHiddenLabel.StyleController = this.gridLayoutControl;
            // 
            // panelControl1
            // 
            this.panelControl1.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("panelControl1.Appearance.BackColor")));
            this.panelControl1.Appearance.BorderColor = ((System.Drawing.Color)(resources.GetObject("panelControl1.Appearance.BorderColor")));
            this.panelControl1.Appearance.Options.UseBackColor = true;
            this.panelControl1.Appearance.Options.UseBorderColor = true;
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.panelControl1.Controls.Add(this.usXtraUpdateDescription1);
            resources.ApplyResources(this.panelControl1, "panelControl1");
            this.panelControl1.Name = "panelControl1";
            // 
            // usXtraUpdateDescription1
            // 
            this.usXtraUpdateDescription1.Context = null;
            resources.ApplyResources(this.usXtraUpdateDescription1, "usXtraUpdateDescription1");
            this.usXtraUpdateDescription1.Name = "usXtraUpdateDescription1";
            // 
            // usXtraGridView1
            // 
            this.usXtraGridView1.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("usXtraGridView1.Appearance.BackColor")));
            this.usXtraGridView1.Appearance.Options.UseBackColor = true;
            resources.ApplyResources(this.usXtraGridView1, "usXtraGridView1");
            this.usXtraGridView1.Name = "usXtraGridView1";
            this.usXtraGridView1.ParentPage = null;
            this.usXtraGridView1.UpdateServicePresenter = null;
            // 
            // layoutControlGroup1
            // 
            this.layoutControlGroup1.AllowCustomizeChildren = false;
            this.layoutControlGroup1.AppearanceGroup.BackColor = ((System.Drawing.Color)(resources.GetObject("layoutControlGroup1.AppearanceGroup.BackColor")));
            this.layoutControlGroup1.AppearanceGroup.BorderColor = ((System.Drawing.Color)(resources.GetObject("layoutControlGroup1.AppearanceGroup.BorderColor")));
            this.layoutControlGroup1.AppearanceGroup.Options.UseBackColor = true;
            this.layoutControlGroup1.AppearanceGroup.Options.UseBorderColor = true;
            resources.ApplyResources(this.layoutControlGroup1, "layoutControlGroup1");
            this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroup1.GroupBordersVisible = false;
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.listViewLayoutControlGroup});
            this.layoutControlGroup1.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroup1.Name = "layoutControlGroup1";
            this.layoutControlGroup1.OptionsItemText.TextToControlDistance = 5;
            this.layoutControlGroup1.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this.layoutControlGroup1.Size = new System.Drawing.Size(649, 473);
            this.layoutControlGroup1.TextVisible = false;
            // 
            // listViewLayoutControlGroup
            // 
            this.listViewLayoutControlGroup.AllowCustomizeChildren = false;
            resources.ApplyResources(this.listViewLayoutControlGroup, "listViewLayoutControlGroup");
            this.listViewLayoutControlGroup.GroupBordersVisible = false;
            this.listViewLayoutControlGroup.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem2,
            this.layoutControlItem7,
            this.emptySpaceItem4,
            this.layoutControlItemUpdatesHidden});
            this.listViewLayoutControlGroup.Location = new System.Drawing.Point(0, 0);
            this.listViewLayoutControlGroup.Name = "listViewLayoutControlGroup";
            this.listViewLayoutControlGroup.OptionsItemText.TextToControlDistance = 5;
            this.listViewLayoutControlGroup.Size = new System.Drawing.Size(649, 473);
            this.listViewLayoutControlGroup.TextVisible = false;
            // 
            // layoutControlItem2
            // 
            this.layoutControlItem2.Control = this.usXtraGridView1;
            resources.ApplyResources(this.layoutControlItem2, "layoutControlItem2");
            this.layoutControlItem2.Location = new System.Drawing.Point(0, 13);
            this.layoutControlItem2.Name = "layoutControlItem2";
            this.layoutControlItem2.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 1, 0);
            this.layoutControlItem2.Size = new System.Drawing.Size(649, 298);
            this.layoutControlItem2.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem2.TextVisible = false;
            // 
            // layoutControlItem7
            // 
            this.layoutControlItem7.AppearanceItemCaption.BackColor = ((System.Drawing.Color)(resources.GetObject("layoutControlItem7.AppearanceItemCaption.BackColor")));
            this.layoutControlItem7.AppearanceItemCaption.Options.UseBackColor = true;
            this.layoutControlItem7.Control = this.panelControl1;
            resources.ApplyResources(this.layoutControlItem7, "layoutControlItem7");
            this.layoutControlItem7.Location = new System.Drawing.Point(0, 316);
            this.layoutControlItem7.Name = "layoutControlItem7";
            this.layoutControlItem7.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this.layoutControlItem7.Size = new System.Drawing.Size(649, 157);
            this.layoutControlItem7.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem7.TextVisible = false;
            // 
            // emptySpaceItem4
            // 
            this.emptySpaceItem4.AllowHotTrack = false;
            resources.ApplyResources(this.emptySpaceItem4, "emptySpaceItem4");
            this.emptySpaceItem4.Location = new System.Drawing.Point(0, 311);
            this.emptySpaceItem4.MaxSize = new System.Drawing.Size(0, 5);
            this.emptySpaceItem4.MinSize = new System.Drawing.Size(10, 5);
            this.emptySpaceItem4.Name = "emptySpaceItem4";
            this.emptySpaceItem4.Size = new System.Drawing.Size(649, 5);
            this.emptySpaceItem4.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.emptySpaceItem4.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItemUpdatesHidden
            // 
            this.layoutControlItemUpdatesHidden.Control = this.updatesHiddenLabel;
            this.layoutControlItemUpdatesHidden.ControlAlignment = System.Drawing.ContentAlignment.MiddleRight;
            resources.ApplyResources(this.layoutControlItemUpdatesHidden, "layoutControlItemUpdatesHidden");
            this.layoutControlItemUpdatesHidden.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItemUpdatesHidden.Name = "layoutControlItemUpdatesHidden";
            this.layoutControlItemUpdatesHidden.Padding = new DevExpress.XtraLayout.Utils.Padding(5, 5, 0, 0);
            this.layoutControlItemUpdatesHidden.Size = new System.Drawing.Size(649, 13);
            this.layoutControlItemUpdatesHidden.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemUpdatesHidden.TextVisible = false;
            // 
            // UsXtraGridPage
            // 
            this.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("UsXtraGridPage.Appearance.BackColor")));
            this.Appearance.Options.UseBackColor = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gridLayoutControl);
            this.Name = "UsXtraGridPage";
            ((System.ComponentModel.ISupportInitialize)(this.gridLayoutControl)).EndInit();
            this.gridLayoutControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listViewLayoutControlGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemUpdatesHidden)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
