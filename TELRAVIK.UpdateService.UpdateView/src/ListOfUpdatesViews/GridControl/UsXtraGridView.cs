using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using NationalInstruments.Restricted;
using TELRAVIK.Utility.Presentation;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.UpdatePresentation;

namespace TELRAVIK.UpdateService.UpdateView.ListOfUpdatesViews.GridControl
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Class coupling is by design")]
    public partial class UsXtraGridView : XtraUserControl
    {
        /// <summary>
        /// Predicate that decides whether ChangeCheckStates may change an update's check state.
        /// </summary>
        public delegate bool CanChangeState(DisplayUpdate update);

        private List<DisplayUpdate> installingUpdates;
        private Dictionary<string, int> installingUpdatesLookup;

        public UsXtraGridPage ParentPage { get; set; }

        public IUpdateServicePresenter UpdateServicePresenter { get; set; }

        /// <summary>
        /// Null when the bound source is not an IList&lt;DisplayUpdate&gt;. Otherwise it is
        /// whichever of the display or installing lists is currently shown.
        /// </summary>
        public IList<DisplayUpdate> CurrentDataSource
        {
            get
            {
                return gridControl.DataSource as IList<DisplayUpdate>;
            }
        }

        public bool DisplayingInstallingUpdates { get; private set; }

        public UsXtraGridView()
        {
            InitializeComponent();

            // set custom style for severity  header
            colSeverity.AppearanceHeader.Options.UseFont = true;
            colSeverity.AppearanceHeader.Font = ResourceUtils.CreateFont(10, FontStyle.Bold);

            gridView.Appearance.GroupRow.Options.UseFont = true;
            gridView.Appearance.GroupRow.Font = ResourceUtils.CreateFont(10, FontStyle.Bold);

            // The progress column stays hidden until an installation shows it.
            ShowProgressColumn(false);

            displayUpdatesLookup = new Dictionary<string, DisplayUpdate>();

            DisplayingInstallingUpdates = false;
        }

        /// <summary>
        /// Rebuilds the installing list from the current check states on every call;
        /// DisplayUpdateItems is left as it is.
        /// </summary>
        public void ShowInstallingSource()
        {
            RefreshInstallingUpdates();

            gridControl.DataSource = installingUpdates;

            DisplayingInstallingUpdates = true;
        }

        public void ShowDisplaySource()
        {
            gridControl.DataSource = DisplayUpdateItems;

            DisplayingInstallingUpdates = false;
        }

        /// <summary>
        /// Ids must be unique: Dictionary.Add throws on a repeated Id, after the item has already
        /// been added to the list.
        /// </summary>
        public void AddUpdate(Update update, bool updateChecked, bool canHide)
        {
            if (update == null)
            {
                return;
            }

            DisplayUpdate displayUpdate = new DisplayUpdate(update, updateChecked, canHide);
            displayUpdate.SetHighestSeverityIcon();

            DisplayUpdateItems.Add(displayUpdate);
            displayUpdatesLookup.Add(update.Id, displayUpdate);
        }

        /// <summary>
        /// Placeholders are not added to the lookup, so GetDisplayUpdate never returns one. A
        /// status other than the two handled here leaves the title empty.
        /// </summary>
        public void AddEmptyGroup(UpdateSeverity severity, PlaceholderGroupStatus status)
        {
            string emptyDisplayTitle = string.Empty;
            if (status == PlaceholderGroupStatus.NothingPossible)
            {
                emptyDisplayTitle = Properties.Resources.UpdateListSectionTitle_Empty;
            }
            else if (status == PlaceholderGroupStatus.ExpandPossible)
            {
                emptyDisplayTitle = Properties.Resources.ExpandToCheck_Status;
            }

            DisplayUpdate displayUpdate = new DisplayUpdate(severity, status, emptyDisplayTitle);

            DisplayUpdateItems.Add(displayUpdate);
        }

        /// <summary>
        /// Must run before AddUpdate or AddEmptyGroup, because the first call creates
        /// DisplayUpdateItems and binds it to the grid. Later calls clear that same list in place,
        /// so the binding is kept. ShowUpdates repaints.
        /// </summary>
        public void Reset()
        {
            if (DisplayUpdateItems == null)
            {
                DisplayUpdateItems = new List<DisplayUpdate>();
                gridControl.DataSource = DisplayUpdateItems;
            }

            DisplayUpdateItems.Clear();
            displayUpdatesLookup.Clear();
        }

        public void ShowUpdates()
        {
            this.gridControl.RefreshDataSource();
            this.ParentPage.DisableIncludedUpdates();

            this.UpdateColumnWidths();

            // The focused row may be a group row, so ShowUpdate can receive a synthetic header
            // item or null.
            DisplayUpdateInformation(GetUpdateForRow(gridView.FocusedRowHandle));
        }

        private PlaceholderGroupStatus GetPlaceholderStatus(int rowHandle)
        {
            PlaceholderGroupStatus status = PlaceholderGroupStatus.None;

            DisplayUpdate displayUpdate = this.gridView.GetRow(rowHandle) as DisplayUpdate;
            if (displayUpdate != null)
            {
                status = displayUpdate.PlaceholderStatus;
            }

            return status;
        }

        public void RefreshData()
        {
            foreach (DisplayUpdate displayUpdate in DisplayUpdates)
            {
                displayUpdate.SetHighestSeverityIcon();
            }

            this.gridView.RefreshData();
        }

        private void RefreshInstallingUpdates()
        {
            if (installingUpdates == null)
            {
                installingUpdates = new List<DisplayUpdate>();
            }
            else
            {
                installingUpdates.Clear();
            }

            if (installingUpdatesLookup == null)
            {
                installingUpdatesLookup = new Dictionary<string, int>();
            }
            else
            {
                installingUpdatesLookup.Clear();
            }

            foreach (DisplayUpdate update in DisplayUpdates)
            {
                if (update.Checked && !update.DisabledDueToInclusion && !update.DisabledDueToDuplication)
                {
                    // du is the same object held in DisplayUpdateItems, so the two flags below
                    // stay changed after switching back with ShowDisplaySource.
                    DisplayUpdate du = update;

                    // Chained updates get rows of their own just below, so the parent row stops
                    // counting them in its size.
                    du.IncludeChainedUpdatesInDisplaySize = false;
                    du.CanHide = false;

                    installingUpdates.Add(du);
                    // The lookup maps an update id to its index in installingUpdates, for
                    // SetCurrentProgressForItem.
                    installingUpdatesLookup.Add(du.UpdateBase.Id, installingUpdates.Count - 1);

                    // Uses ChainedUpdatesRecursive, whereas GetCheckedUpdates yields only direct
                    // ChainedUpdates. The id check keeps an update chained from several checked
                    // updates to a single row.
                    foreach(Update chainedUpdate in update.UpdateBase.ChainedUpdatesRecursive)
                    {
                        DisplayUpdate chUpdate = new DisplayUpdate(chainedUpdate, true, false);
                        if (!installingUpdatesLookup.ContainsKey(chUpdate.UpdateBase.Id))
                        { 
                            installingUpdates.Add(chUpdate);
                            installingUpdatesLookup.Add(chUpdate.UpdateBase.Id, installingUpdates.Count - 1);
                        }
                    }
                }
            }
        }

        public void ShowProgressColumn(bool show)
        {
            colProgress.Visible = show;
        }

        public void SetCurrentProgressForItem(string id, int max, int value)
        {
            if (String.IsNullOrEmpty(id))
            {
                return;
            }

            // Needs ShowInstallingSource to have run first, since that creates installingUpdates
            // and its lookup. An id missing from the lookup is searched for linearly, and any
            // match is added to the lookup for the next call.
            int index = -1;
            if (installingUpdatesLookup.ContainsKey(id))
            {
                index = installingUpdatesLookup[id];
            }
            else
            {
                for (int i = 0; i < installingUpdates.Count; i++)
                {
                    if (installingUpdates[i].UpdateBase.Id == id)
                    {
                        index = i;
                        installingUpdatesLookup.Add(id, index);
                    }
                }
            }

            if (index != -1)
            {
                // Maps the reported progress to a percentage. A max of 0 gives -1, which
                // CustomRowCellEdit shows as a marquee bar. A max of 100 passes value through
                // unchanged. Any other max is scaled, e.g. value 50 of max 250 gives 100*50/250 =
                // 20. The 100L keeps the product in long so large byte counts do not overflow int.
                installingUpdates[index].Progress = max != 0 ? max != 100 ? (int)(100L * value / max) : value : -1;
                gridView.RefreshData();
            }
        }

        public void BringIncompatibilitiesToTop()
        {
            // Scrolls to and focuses the first row that has an Uninstallable notification above
            // Verbose; rows are not reordered.
            for (int rowIndex = 0; rowIndex < gridView.DataRowCount; rowIndex++)
            {
                NotificationSeverity? maxNotificationSeverity = GetUpdateForRow(rowIndex).GetHighestNotificationSeverity(UpdateNotificationType.Uninstallable, false);
                if (maxNotificationSeverity != null && maxNotificationSeverity != NotificationSeverity.Verbose)
                {
                    this.gridView.MakeRowVisible(rowIndex, false);
                    this.gridView.FocusedRowHandle = rowIndex;
                    return;
                }
            }
        }

        /// <summary>
        /// Lower values sort first. columnLevel is the group index: 0 is severity and 1 is software
        /// type. Severity titles match by prefix and software types match exactly. Unmatched text
        /// gets 100, which places an unknown severity after Patch but before Other (1000), and an
        /// unknown software type after every known one. Any other level gives 100 to both sides, so
        /// they compare equal.
        /// </summary>
        private static int GetPriority(int columnLevel, string text)
        {
            switch (columnLevel)
            {
                case 0: // severity
                    if (text.StartsWith(Properties.Resources.UpdateListSectionTitle_Urgent, StringComparison.CurrentCulture))
                    {
                        return 1;
                    }
                    if (text.StartsWith(Properties.Resources.UpdateListSectionTitle_Critical, StringComparison.CurrentCulture))
                    {
                        return 2;
                    }
                    if (text.StartsWith(Properties.Resources.UpdateListSectionTitle_Patch, StringComparison.CurrentCulture))
                    {
                        return 3;
                    }
                    if (text.StartsWith(Properties.Resources.UpdateListSectionTitle_Other, StringComparison.CurrentCulture))
                    {
                        return 1000;
                    }
                    break;

                case 1: // Software Type
                    // Software type order here is ade, application, module, toolkit, driver,
                    // run-time, utility, firmware, hardware, reference.
                    if (text.Equals(Properties.Resources.Control_adeSection))
                    {
                        return 0;
                    }
                    if (text.Equals(Properties.Resources.Control_applicationSection))
                    {
                        return 1;
                    }
                    if (text.Equals(Properties.Resources.Control_driverSection))
                    {
                        return 4;
                    }
                    if (text.Equals(Properties.Resources.Control_firmwareSection))
                    {
                        return 8;
                    }
                    if (text.Equals(Properties.Resources.Control_hardwareSection))
                    {
                        return 9;
                    }
                    if (text.Equals(Properties.Resources.Control_moduleSection))
                    {
                        return 2;
                    }
                    if (text.Equals(Properties.Resources.Control_referenceSection))
                    {
                        return 10;
                    }
                    if (text.Equals(Properties.Resources.Control_runTimeSection))
                    {
                        return 5;
                    }
                    if (text.Equals(Properties.Resources.Control_toolkitSection))
                    {
                        return 3;
                    }
                    if (text.Equals(Properties.Resources.Control_utilitySection))
                    {
                        return 6;
                    }
                    break;
            }

            return 100;
        }

        private void gridView1_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            // The priority table is chosen by the column's GroupIndex, not by the column itself,
            // so changing the group order swaps which table each column uses.
            var firstPriority = UsXtraGridView.GetPriority(e.Column.GroupIndex, e.Value1 != null ? e.Value1.ToString() : string.Empty);
            var secondPriority = UsXtraGridView.GetPriority(e.Column.GroupIndex, e.Value2 != null ? e.Value2.ToString() : string.Empty);
            
            e.Result = Comparer<int>.Default.Compare(firstPriority, secondPriority);
            e.Handled = true;
        }

        /// <summary>
        /// Level 0 is the severity group, and an empty placeholder that cannot expand is greyed.
        /// Deeper levels are software-type groups.
        /// </summary>
        private void gridView1_CustomDrawGroupRow(object sender, RowObjectCustomDrawEventArgs e)
        {
            e.Handled = false;

            int rowLevel = gridView.GetRowLevel(e.RowHandle);

            if (rowLevel == 0)
            {
                switch (GetPlaceholderStatus(e.RowHandle))
                {
                    case PlaceholderGroupStatus.NothingPossible: e.Appearance.ForeColor = Color.Gray; break;
                    case PlaceholderGroupStatus.ExpandPossible: e.Appearance.ForeColor = Color.Black; break;
                    default: e.Appearance.ForeColor = Color.Black; break;
                }
                
            }
            else
            {
                e.Appearance.ForeColor = Color.Blue;
                e.Appearance.Font = ResourceUtils.CreateFont(8.25f, FontStyle.Regular);
            }
        }

        private void gridControl1_Resize(object sender, EventArgs e)
        {
            this.UpdateColumnWidths();
        }

        private void UpdateColumnWidths()
        {
            this.gridView.BestFitColumns();
        }

        /// <summary>
        /// Best fit is skipped until a data source is bound.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            if (this.gridControl.DataSource != null)
            {
                this.gridView.BestFitColumns();
            }
        }

        private void DisplayUpdateInformation(DisplayUpdate displayUpdate)
        {
            ParentPage.ShowUpdate(displayUpdate);
        }

        private void gridView1_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            this.gridView.LayoutChanged();
            this.gridControl.Refresh();

            DisplayUpdateInformation(GetUpdateForRow(e.FocusedRowHandle));
        }

        /// <summary>
        /// Chooses the editor per cell. Group rows and placeholders keep the column defaults.
        /// </summary>
        private void gridView1_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            if (this.gridView.IsDataRow(e.RowHandle))
            {
                var displayUpdate = GetUpdateForRow(e.RowHandle);
                if (displayUpdate != null && !displayUpdate.IsPlaceholder)
                {
                    if (e.Column == colChecked)
                    {
                        switch (displayUpdate.GetUpdateCheckboxBehavior(this.UpdateServicePresenter.Engine))
                        {
                            case DisplayUpdate.CheckboxBehavior.Allowed:
                            case DisplayUpdate.CheckboxBehavior.Disabled:
                                e.RepositoryItem = repositoryItemCheckEdit;
                                break;

                            case DisplayUpdate.CheckboxBehavior.NotAllowed:
                                e.RepositoryItem = includedUpdateRepositoryItemCheckEdit;
                                break;

                            case DisplayUpdate.CheckboxBehavior.SspLocked:
                                e.RepositoryItem = sspLockedRepositoryItemCheckEdit;
                                break;

                            case DisplayUpdate.CheckboxBehavior.InformationOnly:
                                e.RepositoryItem = informationOnlyRepositoryItemCheckEdit;
                                break;
                        }
                    } 
                    else if (e.Column == colProgress)
                    {
                        switch(displayUpdate.UpdateBase.State)
                        {
                            case UpdateState.Downloaded:
                            case UpdateState.InstallationPending:
                            case UpdateState.InstallationPendingVerification:
                            case UpdateState.Installing:
                                
                                // A negative Progress means the total is unknown, so a marquee is
                                // shown instead of a percentage.
                                if (displayUpdate.Progress >= 0)
                                {
                                    e.RepositoryItem = repositoryItemProgressBar;
                                }
                                else
                                {
                                    e.RepositoryItem = repositoryItemMarqueeProgressBar;
                                }

                                break;
                                
                            default:
                            
                                // A read-only text edit whose PasswordChar is a space, so the
                                // progress value renders blank.
                                e.RepositoryItem = hiddenRepositoryItemProgressBar;

                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A data row returns its own item. A placeholder group returns its placeholder item. A
        /// severity group returns a new GroupHeader item that carries the first row's UpdateBase;
        /// it is built fresh on each call and is in neither DisplayUpdateItems nor the lookup. Any
        /// other handle returns null.
        /// </summary>
        private DisplayUpdate GetUpdateForRow(int rowHandle)
        {
            if (this.gridView.IsDataRow(rowHandle))
            {
                return this.gridView.GetRow(rowHandle) as DisplayUpdate;
            }
            
            if (this.gridView.IsGroupRow(rowHandle))
            {
                if (GetPlaceholderStatus(rowHandle) != PlaceholderGroupStatus.None)
                {
                    return this.gridView.GetRow(this.gridView.GetDataRowHandleByGroupRowHandle(rowHandle)) as DisplayUpdate;
                }

                // extract severity title from the all text
                string severityTitle = gridView.GetGroupRowDisplayText(rowHandle).Trim();

                DisplayUpdate realRow = gridView.GetRow(gridView.GetDataRowHandleByGroupRowHandle(rowHandle)) as DisplayUpdate;

                // Only a severity-level group row's text equals the row's Severity. Software-type
                // group rows fall through to null.
                if (realRow != null && realRow.Severity == severityTitle)
                {
                    if (realRow.IsPlaceholder)
                    {
                        return realRow;
                    }

                    return new DisplayUpdate(realRow.UpdateBase.Severity, PlaceholderGroupStatus.GroupHeader, string.Empty)
                        {
                            UpdateBase = realRow.UpdateBase 
                        };
                }
            }

            return null;
        }
        
        /// <summary>
        /// The view is not editable, so check boxes change only through this method, which is
        /// called from mouse down and the space key. Only Allowed toggles; Disabled rows use the
        /// same editor but stay unchanged. SetRowCellValue raises CellValueChanged, which reports
        /// the change to ParentPage.
        /// </summary>
        private bool ToggleCheckboxIfAllowed(int rowHandle)
        {
            var update = GetUpdateForRow(rowHandle);
            var checkBoxBehavior = update.GetUpdateCheckboxBehavior(this.UpdateServicePresenter.Engine);
            if (checkBoxBehavior == DisplayUpdate.CheckboxBehavior.Allowed)
            {
                // allowed holds the current Checked value, and its negation is written back.
                bool allowed = (bool)gridView.GetRowCellValue(rowHandle, colChecked);

                gridView.SetRowCellValue(rowHandle, colChecked, (object)!allowed);
                gridView.LayoutChanged(); //Needed to perform cell styling updates.

                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns only the updates whose check state was actually toggled.
        /// </summary>
        public IEnumerable<DisplayUpdate> ToggleCheckboxesIfAllowed(IEnumerable<DisplayUpdate> displayUpdates)
        {
            var togglesMade = new List<DisplayUpdate>();
            for (var rowHandle = 0; rowHandle < this.gridView.DataRowCount; ++rowHandle)
            {
                if (this.gridView.IsDataRow(rowHandle))
                {
                    var currDisplayUpdateInRow = gridView.GetRow(rowHandle) as DisplayUpdate;

                    if (displayUpdates.Contains(currDisplayUpdateInRow) &&
                        ToggleCheckboxIfAllowed(rowHandle))
                    {
                        togglesMade.Add(currDisplayUpdateInRow);
                    }
                }
            }
            return togglesMade;
        }

        private void GridView_MouseDown(object sender, MouseEventArgs e)
        {
            GridHitInfo hi = gridView.CalcHitInfo((e as DXMouseEventArgs).Location);
            if (hi.HitTest == GridHitTest.RowCell &&
                hi.Column == colChecked &&
                this.gridView.IsDataRow(hi.RowHandle))
            {
                ToggleCheckboxIfAllowed(hi.RowHandle);
            }
        }

        private void GridView_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == ' ' &&
                this.gridView.IsDataRow(this.gridView.FocusedRowHandle))
            {
                ToggleCheckboxIfAllowed(this.gridView.FocusedRowHandle);
            }
        }

        private void gridView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column == this.colChecked)
            {
                this.ParentPage.ItemChecked(this.GetUpdateForRow(e.RowHandle).UpdateBase);
            }
        }

        /// <summary>
        /// Tooltips are supplied only for the severity icon and for SSP-locked check boxes.
        /// </summary>
        private void GridToolTipController_GetActiveObjectInfo(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e)
        {
            GridHitInfo hitInfo = gridView.CalcHitInfo(e.ControlMousePosition);

            if (hitInfo.InRowCell && hitInfo.Column == colIcon)
            {
                e.Info = new ToolTipControlInfo(gridView, GetUpdateForRow(hitInfo.RowHandle).SeverityIconTooltip);
            }
            else if (hitInfo.InRowCell && hitInfo.Column == colChecked && GetUpdateForRow(hitInfo.RowHandle).SspLocked)
            {
                e.Info = new ToolTipControlInfo(gridView, Properties.Resources.SspIconTooltip);
            }
        }

        /// <summary>
        /// Placeholder groups never expand. ExpandPossible starts an online check instead, and the
        /// row stays collapsed.
        /// </summary>
        private void gridView_GroupRowExpanding(object sender, RowAllowEventArgs e)
        {
            e.Allow = true;

            switch (GetPlaceholderStatus(e.RowHandle))
            {
                case PlaceholderGroupStatus.NothingPossible:
                    e.Allow = false;
                    break;

                case PlaceholderGroupStatus.ExpandPossible:
                    e.Allow = false;
                    UpdateServicePresenter.CheckForUpdates(System.Threading.CancellationToken.None, OptionsUpdateSearchType.FromWeb, StartupCheckType.Manual);
                    break;
            }
        }

        /// <summary>
        /// Walks by visible index and fetches the next visible row after each expansion, so groups
        /// nested in a just-expanded group are reached too. The loop ends when the handle becomes
        /// invalid. Placeholder groups are left collapsed.
        /// </summary>
        public void ExpandAllGroups()
        {
            int visibleIndex = 0;
            int rowHandle = this.gridView.GetVisibleRowHandle(visibleIndex);

            while (this.gridView.IsValidRowHandle(rowHandle))
            {
                if (this.gridView.IsGroupRow(rowHandle))
                {
                    PlaceholderGroupStatus status = GetPlaceholderStatus(rowHandle);
                    if (status != PlaceholderGroupStatus.NothingPossible && status != PlaceholderGroupStatus.ExpandPossible)
                    {
                        this.gridView.ExpandGroupRow(rowHandle);
                    }
                }

                visibleIndex = this.gridView.GetNextVisibleRow(visibleIndex);
                rowHandle = this.gridView.GetVisibleRowHandle(visibleIndex);
            }
        }

        /// <summary>
        /// Placeholders are excluded. The sequence is empty before the first Reset.
        /// </summary>
        public IEnumerable<DisplayUpdate> DisplayUpdates
        {
            get
            {
                if(this.DisplayUpdateItems == null)
                {
                    yield break;
                }
                foreach (var update in this.DisplayUpdateItems)
                {
                    if (update.IsPlaceholder == false)
                    {
                        yield return update;
                    }
                }
            }
        }

        private IList<DisplayUpdate> DisplayUpdateItems { get; set; }

        public DisplayUpdate GetDisplayUpdate(string id)
        {
            if (!displayUpdatesLookup.ContainsKey(id))
            {
                return null;
            }

            return displayUpdatesLookup[id];
        }

        private Dictionary<String, DisplayUpdate> displayUpdatesLookup;
        private const int ProgressBarMaxHeight = 18;

        /// <summary>
        /// With a null delegate nothing changes, but ShowUpdates still runs.
        /// </summary>
        public void ChangeCheckStates(bool checkState, CanChangeState changeStateAllowed)
        {
            foreach (DisplayUpdate displayUpdate in DisplayUpdates)
            {
                if (changeStateAllowed != null && changeStateAllowed(displayUpdate))
                {
                    displayUpdate.Checked = checkState;
                }
            }

            ShowUpdates();
        }

        public void ChangeCheckStates(bool checkState)
        {
            ChangeCheckStates(checkState, x => true);
        }

        public Boolean IsAnyUpdateChecked()
        {
            foreach (DisplayUpdate displayUpdate in DisplayUpdates)
            {
                if (displayUpdate.Checked)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Yields lazily, so the check states are read during enumeration. Updates disabled by
        /// inclusion or duplication are skipped.
        /// </summary>
        public IEnumerable<Update> GetCheckedUpdates(bool includeChainedUpdates)
        {
            foreach (DisplayUpdate displayUpdate in DisplayUpdates)
            {
                if (displayUpdate.Checked && !displayUpdate.DisabledDueToInclusion && !displayUpdate.DisabledDueToDuplication)
                {
                    yield return displayUpdate.UpdateBase;

                    if (includeChainedUpdates)
                    {
                        foreach (Update chainedUpdate in displayUpdate.UpdateBase.ChainedUpdates)
                        {
                            yield return chainedUpdate;
                        }
                    }
                }
            }
        }
    }
}
