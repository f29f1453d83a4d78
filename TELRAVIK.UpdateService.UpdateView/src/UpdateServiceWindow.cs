/*
 * Implements the main update-service view as a DevExpress user control that forwards menu, button
 * and notification clicks to an IUpdateServicePresenter. The presenter calls back through the
 * public IUpdateServiceView methods to change what the window shows. The upper area reuses three
 * layout regions: a notification group, an inline progress control and the updates grid. The Show
 * and Hide methods toggle their layout items, and the bottom row of buttons and the status label
 * follow a UIElements flag set. A check can instead show progress in a separate dialog while the
 * parent form is disabled through its Win32 style bits, and the checkingInModalDialog flag tells
 * later calls where progress text and close requests go. A pipeline timer, restarted for each
 * check, raises a timeout dialog or a status note if the check runs too long.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using DevExpress.XtraEditors;
using DevExpress.Utils;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using TELRAVIK.UpdateService.UpdatePresentation;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.UpdateView.Controls;
using TELRAVIK.UpdateService.UpdateView.Dialogs;

using TELRAVIK.UpdateService.UpdateView.ListOfUpdatesViews.GridControl;

namespace TELRAVIK.UpdateService.UpdateView
{
    /// <summary>
    /// Main user control for the update service.
    /// </summary>
    public partial class UpdateServiceWindow : DevExpress.XtraEditors.XtraUserControl, IUpdateServiceView
    {
        /// <summary>
        /// P/Invoke declarations for reading and writing a window's 32-bit long value in user32;
        /// within this class they are used only by SetNativeEnabled to change the parent form's
        /// style.
        /// </summary>
        internal static class NativeMethods
        {
            /// <summary>
            /// Returns the current value stored at index nIndex for the window handle; here it is
            /// always called with GWL_STYLE to read the style bits.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowLong")]
            internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);
            /// <summary>
            /// Writes a new value at index nIndex and returns the previous value, which is zero on
            /// failure; SetNativeEnabled turns that into its bool result.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLong")]
            internal static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        }

        #region Calling the native function with the number 134217728
        /// <summary>
        /// Index passed to both native calls so that they read and write the window style rather
        /// than another per-window value.
        /// </summary>
        const int GWL_STYLE = -16;
        /// <summary>
        /// Style bit named WS_DISABLED in the Win32 window style; while it is set on the parent
        /// form's handle, that form takes no mouse or keyboard input.
        /// </summary>
        const int WS_DISABLED = 134217728;
        #endregion

        /// <summary>
        /// Query for the update service presenter for this view.
        /// </summary>
        public IUpdateServicePresenter Presenter { get; protected set; }

        /// <summary>
        /// Query or set the top level window that contains this view.
        /// </summary>
        public IMainWindowView ParentView { get; set; }

        /// <summary>
        /// Determine which user notification case and error condition, if any, is currently being displayed.
        /// </summary>
        public UserNotificationType CurrentlyDisplayedUserNotification { get; protected set; }

        #region Progress View Stuff
        /// <summary>
        /// Created on the first DisplayHelp call and reused for every later help request.
        /// </summary>
        private IHelpLauncher helpLauncher;

        /// <summary>
        /// When non-null, HideUpdateService answers this dialog with No and hides it before hiding
        /// the parent view.
        /// </summary>
        private MessageBoxDialog confirmExitDialog;

        /// <summary>
        /// A new instance is made by each modal ShowProgressView; HideProgressView and
        /// RefreshListOfUpdates close it with OK, and closing it with Cancel stops the check.
        /// </summary>
        private CheckingProgressDialog checkingProgressDialog;
        /// <summary>
        /// Set true by a modal ShowProgressView and false only by a non-modal one; while true,
        /// progress text, timer ticks and close requests go to checkingProgressDialog instead of
        /// the inline progress control.
        /// </summary>
        private bool checkingInModalDialog;

        /// <summary>
        /// Created by each pipeline timer tick outside modal mode; HideProgressView closes it with
        /// OK if it is still visible.
        /// </summary>
        private PipelineTimeoutDialog pipelineTimeoutDialog;
        #endregion

        #region Constructor

        /// <summary>
        /// Construct the update service window.
        /// </summary>
        /// <param name="presenter">The update service presenter to use for this view.</param>
        public UpdateServiceWindow(IUpdateServicePresenter presenter)
        {
            // Must run first, because the wiring below reads usXtraGridPage and the designer sets
            // that page's Presenter to null.
            InitializeComponent();

            {
                // set up presenter and view for this window
                Presenter = presenter;
                // Links the presenter back to this view so that it can drive the window through
                // the IUpdateServiceView methods.
                Presenter.View = this;

                // Replaces the null presenter set by the designer with the list-of-updates
                // sub-presenter owned by the main presenter.
                usXtraGridPage.Presenter = Presenter.ListOfUpdatesPresenter;
                // Completes the two-way link for the grid page, so its presenter can refresh the
                // grid directly.
                usXtraGridPage.Presenter.View = usXtraGridPage;
            }

            // Runs after the wiring above because Initialize reads Presenter.Engine; being
            // virtual, a subclass override also runs here, before the subclass constructor body.
            Initialize();
        }
        #endregion

        #region Initialize UI Components

        /// <summary>
        /// Initialize the list of updates page and the user notification area.
        /// </summary>
        protected virtual void Initialize()
        {
            // initialize all text components
            Localize();

            {
                // The notification button has a single handler; OnNotificationClick decides what a
                // click means from CurrentlyDisplayedUserNotification at click time.
                dxNotificationButton1.Click += new EventHandler(OnNotificationClick);
            }

            // hide user notification
            HideUserNotification();

            // hide the progress view
            HideProgressView();

            // hide the list of updates
            HideListOfUpdates();

            // put shields next to the button text
            ResourceUtils.SetShieldIcon(installButton);
            // Both install and resume get the elevation shield on their button face; the
            // notification button gets one later only in the self-update case.
            ResourceUtils.SetShieldIcon(resumeButton);

            // add the shield to the preference window
            if (OSUtils.IsVistaOrLater() && !OSUtils.IsElevated())
            {
                // The preferences item gets a shield glyph only when the OS check passes and the
                // process is not already elevated; otherwise it keeps its designer glyph.
                preferencesBarButtonItem.Glyph = UIUtils.CreateShieldIcon();
            }

            // Sets the install button caption from the current download mode;
            // SetInstallButtonBehavior is public so the same choice can be reapplied when that
            // mode changes.
            SetInstallButtonBehavior(Presenter.Engine.Options.DownloadMode);

            // Starts the menu check item in the same state as the engine context's hidden-updates
            // setting.
            showHiddenUpdatesBarCheckItem.Checked = Presenter.Engine.Context.ShowHiddenUpdates;
        }

        /// <summary>
        /// Localize all of the text components of the this view
        /// </summary>
        private void Localize()
        {
            // The general localization pass runs first, so the explicit caption assignments below,
            // taken from the resources, are the values the menu finally shows.
            Localizer.Localize(this);
            fileBarSubItem.Caption = Properties.Resources.Control_fileBarSubItem;
            checkForUpdatesBarButtonItem.Caption = Properties.Resources.Control_checkForUpdatesBarButtonItem;
            preferencesBarButtonItem.Caption = Properties.Resources.Control_preferencesBarButtonItem;
            exitBarButtonItem.Caption = Properties.Resources.Control_exitBarButtonItem;
            editBarSubItem.Caption = Properties.Resources.Control_editBarSubItem;
            selectAllCriticalBarButtonItem.Caption = Properties.Resources.Control_selectAllCriticalBarButtonItem;
            selectNoneBarButtonItem.Caption = Properties.Resources.Control_selectNoneBarButtonItem;
            exportListBarButtonItem.Caption = Properties.Resources.Control_exportListBarButtonItem;
            showHiddenUpdatesBarCheckItem.Caption = Properties.Resources.Control_showHiddenUpdatesBarCheckItem;
            helpBarSubItem.Caption = Properties.Resources.Control_helpBarSubItem;
            helpContentsBarButtonItem.Caption = Properties.Resources.Control_helpContentsBarButtonItem;
            privacyPolicyBarButtonItem.Caption = Properties.Resources.Control_privacyPolicyBarButtonItem;
            aboutBarButtonItem.Caption = Properties.Resources.Control_aboutBarButtonItem;
            driversAndUpdatesBarButtonItem.Caption = Properties.Resources.Control_driversAndUpdatesBarButtonItem;
        }

        #endregion
        #region Event Handling

        /// <summary>
        /// Clicking on the notification link text.
        /// </summary>
        /// <param name="sender">Notification label.</param>
        /// <param name="args">Click argument event.</param>
        private void OnNotificationClick(Object sender, EventArgs args)
        {
            // The same button does different things depending on which notification is on screen,
            // so the action is chosen from the stored notification type.
            switch (CurrentlyDisplayedUserNotification)
            {
                // Both self-update cases, required and available, ask the presenter to update the
                // update service itself.
                case UserNotificationType.UpdateServiceSelfUpdateRequired:
                case UserNotificationType.UpdateServiceSelfUpdateAvailable:
                    Presenter.UpdateUpdateService();
                    break;
                // Every error case, and a partial success, retries with a new check for updates.
                case UserNotificationType.NetworkError:
                case UserNotificationType.UncompressError:
                case UserNotificationType.DownloadDirectoryError:
                case UserNotificationType.PathTooLongError:
                case UserNotificationType.InstallError:
                case UserNotificationType.OutOfDiskSpace:
                case UserNotificationType.DownloadError:
                case UserNotificationType.ChecksumError:
                case UserNotificationType.DownloadedFileNotFound:
                case UserNotificationType.MetaSuiteBuilderNotFound:
                case UserNotificationType.MetaSuiteBuilderError:
                case UserNotificationType.MetaSuiteNotFound:
                case UserNotificationType.PartialSuccess:
                    // Passing CancellationToken.None means this check cannot be canceled through a
                    // token from here; canceling goes through the progress dialog's Cancel path
                    // instead.
                    Presenter.CheckForUpdates(System.Threading.CancellationToken.None);
                    break;
                // Any other type, such as NIPackageUpdateRequired (which hides the button in
                // UpdateDisplayedNotification), makes a click do nothing.
                default:
                    break;
            }
        }

        /// <summary>
        /// Install button clicked.  Delegate to the presenter.
        /// </summary>
        /// <param name="sender">Install Button.</param>
        /// <param name="e">Click event argument.</param>
        private void installButton_Click(Object sender, EventArgs e)
        {
            // The presenter decides whether this installs or only saves, matching the caption
            // chosen in SetInstallButtonBehavior.
            Presenter.InstallPressed();
        }

        /// <summary>
        /// Resume button clicked.  Delegate to the presenter.
        /// </summary>
        /// <param name="sender">Resume Button.</param>
        /// <param name="e">Click event argument.</param>
        private void resumeButton_Click(Object sender, EventArgs e)
        {
            // Like install, the resume button carries a shield icon set in Initialize.
            Presenter.ResumePressed();
        }

        /// <summary>
        /// The start-over button sits in the layout item named dxCancelButtonLayoutControlItem, so
        /// the CancelButton flag in EnableUIElements is what shows or hides it.
        /// </summary>
        private void startOverButton_Click(object sender, EventArgs e)
        {
            // As with a retry from the notification bar, no cancellation token is given to the
            // presenter.
            Presenter.StartOverPressed(System.Threading.CancellationToken.None);
        }

        private void pauseButton_Click(object sender, EventArgs e)
        {
            // The presenter is told first, and then the per-item progress column is removed from
            // the grid while downloads are paused.
            Presenter.PausePressed();
            ShowProgressColumn(false);
        }

        /// <summary>
        /// Resume and start over are always enabled or disabled together by this method;
        /// SetStatusLabel can later change them separately.
        /// </summary>
        public void SetResumeButtonsEnabled(bool enable)
        {
            resumeButton.Enabled = enable;
            startOverButton.Enabled = enable;
        }

        public void SetPauseButtonEnabled(bool enable)
        {
            // Only the enabled state changes here; whether the pause button is shown at all is
            // decided by EnableUIElements.
            pauseButton.Enabled = enable;
        }

        public void DisplayPrivacyPolicy()
        {
            // The page name is passed to DisplayHelp, so the privacy text opens through the same
            // help launcher as the help contents.
            DisplayHelp("US_Privacy.html");
        }

        /// <summary>
        /// Applies a UIElements flag set to the menu items and to the bottom button row. The
        /// UpdatesAvailable flag acts as a gate: export, the two select items, the status label,
        /// install, resume and start over appear only when it is set, while pause and open ignore
        /// it.
        /// </summary>
        public void EnableUIElements(UIElements elements)
        {
            // Example: UpdatesAvailable|InstallButton|PauseButton shows install and pause, hides
            // resume, start over and open, and turns on the spacers; PauseButton alone shows only
            // pause.
            bool ActiveView = (elements & UIElements.UpdatesAvailable) != 0;

            exportListBarButtonItem.Enabled = ActiveView && (elements & UIElements.SaveLink) != 0;
            selectAllCriticalBarButtonItem.Enabled = ActiveView && (elements & UIElements.SelectAllCriticalLink) != 0;
            selectNoneBarButtonItem.Enabled = ActiveView && (elements & UIElements.SelectNoneLink) != 0;
            // These three menu items depend on their own flag only and are not gated by
            // UpdatesAvailable.
            checkForUpdatesBarButtonItem.Enabled = (elements & UIElements.CheckForUpdatesButton) != 0;
            showHiddenUpdatesBarCheckItem.Enabled = (elements & UIElements.ShowHiddenUpdates) != 0;
            preferencesBarButtonItem.Enabled = (elements & UIElements.Preferences) != 0;

            // Visibility is used for the bottom row rather than Enabled, so a hidden button takes
            // no space in the horizontal layout.
            ToggleControlVisibility(dxStatusLabelLayoutControlItem, ActiveView && (elements & UIElements.SelectedItemStatusLabel) != 0);
            ToggleControlVisibility(dxInstallButtonLayoutControlItem, ActiveView && (elements & UIElements.InstallButton) != 0);
            ToggleControlVisibility(dxResumeButtonLayoutControlItem, ActiveView && (elements & UIElements.ResumeButton) != 0);
            ToggleControlVisibility(dxCancelButtonLayoutControlItem, ActiveView && (elements & UIElements.CancelButton) != 0);
            // Pause and open stay available even when no update list is active, for example while
            // work is in progress.
            ToggleControlVisibility(dxPauseButtonLayoutControlItem, (elements & UIElements.PauseButton) != 0);
            ToggleControlVisibility(dxOpenDirectoryLayoutControlItem, (elements & UIElements.OpenButton) != 0);

            // Reads back the visibilities just set, so the spacer rows follow whatever combination
            // of buttons ended up visible.
            bool buttonVisible = (dxInstallButtonLayoutControlItem.Visibility == DevExpress.XtraLayout.Utils.LayoutVisibility.Always)
                || (dxResumeButtonLayoutControlItem.Visibility == DevExpress.XtraLayout.Utils.LayoutVisibility.Always)
                || (dxCancelButtonLayoutControlItem.Visibility == DevExpress.XtraLayout.Utils.LayoutVisibility.Always)
                || (dxPauseButtonLayoutControlItem.Visibility == DevExpress.XtraLayout.Utils.LayoutVisibility.Always)
                || (dxOpenDirectoryLayoutControlItem.Visibility == DevExpress.XtraLayout.Utils.LayoutVisibility.Always);

            // The two spacers sit above and below the button row in the designer layout (rows at y
            // 0 and y 40 around buttons at y 11); they are shown only while at least one button is
            // visible.
            ToggleControlVisibility(emptySpaceItem3, buttonVisible);
            ToggleControlVisibility(emptySpaceItem4, buttonVisible);
        }

        /// <summary>
        /// Maps a bool to Always or Never; it takes BaseLayoutItem so the same helper works for
        /// single items and for whole groups such as the notification group.
        /// </summary>
        private static void ToggleControlVisibility(DevExpress.XtraLayout.BaseLayoutItem layoutItem, bool visible)
        {
            layoutItem.Visibility = visible ?
                DevExpress.XtraLayout.Utils.LayoutVisibility.Always
                : DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
        }

        public void SetUIEnabled(Boolean enable)
        {
            // Only the direct children are switched (the two panels and the bar dock controls); in
            // Windows Forms, a disabled parent also makes every control inside it unusable.
            foreach (Control c in Controls)
            {
                c.Enabled = enable;
            }
        }

        /// <summary>
        /// Set the label that indicates how many packages are selected for download/install.
        /// </summary>
        /// <param name="count">Total number of packages selected</param>
        /// <param name="size">Total number of bytes needed for all the selected packages</param>
        public void SetStatusLabel(Int32 count, UInt64 size)
        {
            // When there are incomplete updates, resume needs at least one selected item but start
            // over is always enabled, and the install button is left unchanged.
            if (Presenter.Engine.HasIncompleteUpdates())
            {
                resumeButton.Enabled = count > 0;
                startOverButton.Enabled = true;
            }
            else if (Presenter.Engine.AccessMode.IsEnabled())
            {
                // Without incomplete updates, install is enabled only when something is selected
                // and the access mode allows changes; if access is not enabled, install keeps its
                // current state.
                installButton.Enabled = count > 0;
            }

            String status = string.Empty;

            // The text is chosen by count and size: count 1 with size 0 gives the no-size single
            // text, count 3 with size 0 gives the multiple no-size text with 3, and count 0 gives
            // the no-items text whatever the size.
            if (count == 1 && size == 0)
            {
                status = StringUtils.FormatLocal(Properties.Resources.SingleItemSelectedNoSizeStatus);
            }
            else if (count == 1 && size > 0)
            {
                // The size is turned into readable text by BytesToFormattedString before it is put
                // into the single-item text.
                status = StringUtils.FormatLocal(Properties.Resources.SingleItemSelectedStatus, ResourceUtils.BytesToFormattedString(size, false));
            }
            else if (count > 1 && size == 0)
            {
                status = StringUtils.FormatLocal(Properties.Resources.MultipleItemsSelectedNoSizeStatus, count);
            }
            else if (count > 1 && size > 0)
            {
                status = StringUtils.FormatLocal(Properties.Resources.MultipleItemsSelectedStatus, count, ResourceUtils.BytesToFormattedString(size, false));
            }
            else
            {
                // Reached when count is zero or negative, or when count is positive but none of
                // the size branches above matched.
                status = Properties.Resources.NoItemsSelectedStatus;
            }

            // The reboot notice is added on a new line only when something is selected and the
            // mode is DownloadAndInstall; DownloadOnly never adds it.
            if (count > 0 && Presenter.Engine.Options.DownloadMode == OptionsDownloadMode.DownloadAndInstall)
            {
                status += Environment.NewLine + Properties.Resources.RebootRequiredStatusMessage;
            }

            // show the user what we are up to
            selectedItemStatusLabel.Text = status;
        }

        public void DisplayHelp(string page)
        {
            // The launcher needs the engine context, so it is built on first use and then kept for
            // later calls.
            if (helpLauncher == null)
            {
                helpLauncher = new HelpLauncher(Presenter.Engine.Context);
            }

            // A null page opens the default help entry; any other value, such as a page name taken
            // from a notification hyperlink, opens that page.
            if (page != null)
            {
                helpLauncher.LaunchHelp(this, page);
            }
            else
            {
                helpLauncher.LaunchHelp(this);
            }
        }

        /// <summary>
        /// Launch the options dialog
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported.")]
        public void DisplayOptionsDialog()
        {
            // Any exception while building or showing the dialog is reported through the engine
            // report and followed by an error box; the using block disposes the dialog on either
            // path.
            try
            {
                using (UpdateOptionsDialog opts = new UpdateOptionsDialog(Presenter.Engine, Presenter.BackgroundChecker))
                {
                    opts.ShowDialog();
                }
            }
            catch (Exception e)
            {
                Record.ReportError(Presenter.Engine.Report, ErrorCode.GenericFailure, "UpdateServiceWindow.DisplayOptionsDialog",
                    true, e, "Exception occurred displaying Options Dialog");
                AstMessageBox.Show(Properties.Resources.Warning_launchOptionsDialog, null, AstMessageBoxIcon.Error, AstMessageBoxButtons.OK);
            }
        }

        ///<summary>
        /// Set the text of the install button.
        ///</summary>
        ///<param name="downloadMode">Download mode.</param>
        public void SetInstallButtonBehavior(OptionsDownloadMode downloadMode)
        {
            // Only DownloadOnly gets the save caption; every other mode, including any value added
            // later, falls to the install caption.
            switch (downloadMode)
            {
                case OptionsDownloadMode.DownloadOnly:
                    installButton.Text = Properties.Resources.Control_installButton_Save;
                    break;
                default:
                    installButton.Text = Properties.Resources.Control_installButton;
                    break;
            }
        }

        /// <summary>
        /// Launch the about box
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported.")]
        public void DisplayAboutBox(DateTime lastCheckDate, DateTime lastUpdateDate)
        {
            // Unlike DisplayOptionsDialog, a failure here is only reported, and the user sees no
            // message box.
            try
            {
                using (UpdateServiceAboutBox dialog = new UpdateServiceAboutBox(Presenter.Engine.Context))
                {
                    dialog.LastCheckDate = lastCheckDate;
                    dialog.LastInstallDate = lastUpdateDate;
                    dialog.ShowDialog();
                }
            }
            catch (Exception e)
            {
                Record.ReportError(Presenter.Engine.Report, ErrorCode.GenericFailure, "UpdateServiceWindow.DisplayAboutBox",
                    true, e, "Exception occurred displaying About Box");
            }
        }

        public void LaunchDriversAndUpdatesWebpage()
        {
            // A new launcher is built for each call and given the engine report; the address comes
            // from the application resources.
            UrlLauncher launcher = new UrlLauncher(Presenter.Engine.Report);
            launcher.LaunchUrl(Properties.Resources.DriversAndUpdatesUrl);
        }

        /// <summary>
        /// Attempt to hide the update service, all it's child views, and the open dev express windows.
        /// </summary>
        public void HideUpdateService()
        {
            // If the pop up exit dialog is open, close it first.
            if (confirmExitDialog != null)
            {
                // Setting DialogResult on a form shown with ShowDialog ends its modal loop, so
                // whoever is waiting on the dialog receives No before the window is hidden.
                confirmExitDialog.DialogResult = DialogResult.No;
                confirmExitDialog.Hide();
            }

            // ParentView must already be assigned; unlike Close, this method does not check it for
            // null.
            ParentView.Hide();
        }

        /// <summary>
        /// Show the update service window.
        /// </summary>
        public void ShowUpdateService()
        {
            ParentView.Show();
        }

        #region Top section user notification views

        #region Progress view stuff

        /// <summary>
        /// Hide the progress view.
        /// </summary>
        public void HideProgressView()
        {
            // Hides the inline progress region first, then handles the modal dialog, the timer and
            // the timeout dialog in turn.
            ToggleControlVisibility(usXtraProgressLayoutControlItem, false);

            // In modal mode the workers are stopped and the dialog is closed with OK; its
            // FormClosing handler treats OK as a normal end and only re-enables the parent form,
            // without signalling a cancel to the engine.
            if (checkingInModalDialog)
            {
                Presenter.StopWorkers(true);
                checkingProgressDialog.DialogResult = DialogResult.OK;
                checkingProgressDialog.Close();
            }

            // Stopping the timer here means no timeout dialog appears after the progress view has
            // gone away.
            if (pipelineTimer.Enabled)
            {
                pipelineTimer.Stop();
            }

            // The timeout dialog's FormClosing handler reacts only to Cancel or Abort, so closing
            // it with OK here does not close the whole window.
            if (pipelineTimeoutDialog != null && pipelineTimeoutDialog.Visible)
            {
                pipelineTimeoutDialog.DialogResult = DialogResult.OK;
                pipelineTimeoutDialog.Close();
            }
        }

        /// <summary>
        /// Show the progress for being displayed.
        /// </summary>
        /// <param name="marquee">True if marquee is to be used by the progress view</param>
        /// <param name="modal">True if the progress view should be displayed as a modal dialg</param>
        public void ShowProgressView(Boolean marquee, Boolean modal)
        {
            // The modal path makes a new dialog for each call, shows it modelessly with Show and
            // disables the parent form, so it behaves as modal while this method returns at once.
            if (modal == true)
            {
                checkingProgressDialog = new CheckingProgressDialog();
                checkingProgressDialog.FormClosing += (s, e) =>
                {
                    // Only a Cancel result stops the timer, stops the workers and tells the engine
                    // the check was canceled; closes with OK from HideProgressView or
                    // RefreshListOfUpdates skip this.
                    if (checkingProgressDialog.DialogResult == DialogResult.Cancel)
                    {
                        pipelineTimer.Stop();
                        Presenter.StopWorkers(true);
                        Presenter.Engine.CheckForUpdatesCanceled();
                    }
                    // The parent form is re-enabled on every close, whatever the result, so the
                    // window never stays locked after the dialog is gone.
                    SetNativeEnabled(true);
                };

                checkingInModalDialog = true;
                // Owning the dialog keeps it above the parent form, which is disabled while the
                // dialog is up.
                checkingProgressDialog.Owner = ParentForm;
                checkingProgressDialog.StartPosition = FormStartPosition.Manual;
                // Centers the dialog over the parent: a parent at (100,100) sized 800x600 and a
                // dialog sized 300x120 give x = 100 + 400 - 150 = 350 and y = 100 + 300 - 60 =
                // 340.
                checkingProgressDialog.Location = new Point(ParentForm.Location.X + ((ParentForm.Size.Width / 2) - (checkingProgressDialog.Size.Width / 2)), ParentForm.Location.Y + ((ParentForm.Size.Height / 2) - (checkingProgressDialog.Size.Height / 2)));
                checkingProgressDialog.Show();
                // Only the parent's handle is disabled, after Show, so the owned dialog remains
                // usable while the main window ignores input.
                SetNativeEnabled(false);
                return;
            }

            // The non-modal path clears the flag, so later progress text and close requests go to
            // the inline control rather than a stale dialog.
            checkingInModalDialog = false;

            // hide the notification and the list of updates
            HideUserNotification();
            HideListOfUpdates();

            // show the progress layout
            ToggleControlVisibility(usXtraProgressLayoutControlItem, true);
            // Marquee is used when no amount of progress is known; Continuous shows a filled bar.
            usXtraProgressControl.ProgressStyle = marquee ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;

        }

        /// <summary>
        /// Restarts the one-shot watchdog for each check; any tick still pending from an earlier
        /// check is dropped by the stop.
        /// </summary>
        public void CheckForUpdatesStarted(OptionsUpdateSearchType searchType)
        {
            if (pipelineTimer.Enabled)
            {
                pipelineTimer.Stop();
            }

            // The interval is 1 minute for AskBeforeCheckingForUpdates and 2 minutes for any other
            // search type, which is 120000 ms.
            pipelineTimer.Interval = (int)TimeSpan.FromMinutes((searchType == OptionsUpdateSearchType.AskBeforeCheckingForUpdates) ? 1 : 2).TotalMilliseconds;
            pipelineTimer.Start();
        }

        public void ShowProgressColumn(Boolean show)
        {
            // The grid owns the column; pauseButton_Click uses this to hide it when downloads
            // pause.
            usXtraGridPage.ShowProgressColumn(show);
        }

        /// <summary>
        /// Update the progress text for the different modes
        /// </summary>
        public void UpdateProgressText(ProgressStatus text)
        {
            // A status with no case below leaves this empty, and the empty text is still sent on,
            // which clears the shown progress text.
            String progressText = string.Empty;
            switch (text)
            {
                case ProgressStatus.CheckingForUpdates_CollectingInformation:
                    progressText = Properties.Resources.CheckingForUpdates_CollectingInformation;
                    break;
                // Several statuses come in pairs of enum values, and each pair maps to the same
                // resource string.
                case ProgressStatus.CheckingForUpdates_CheckingWeb:
                case ProgressStatus.CheckForUpdates1:
                    progressText = Properties.Resources.CheckingForUpdates_CheckingWeb;
                    break;
                case ProgressStatus.CheckingForUpdates_ProcessingResults:
                    progressText = Properties.Resources.CheckingForUpdates_ProcessingResults;
                    break;
                case ProgressStatus.CheckingForNotifications:
                case ProgressStatus.CheckForNotifications:
                    progressText = Properties.Resources.CheckingForNotifications;
                    break;
                case ProgressStatus.Downloading_Initializing:
                case ProgressStatus.DownloadingUpdatePackages:
                    progressText = Properties.Resources.Downloading_Initializing;
                    break;
                case ProgressStatus.Downloading_Validating:
                case ProgressStatus.ValidatingUpdatePackages:
                    progressText = Properties.Resources.Downloading_Validating;
                    break;
                case ProgressStatus.Downloading_Uncompressing:
                case ProgressStatus.ExtractingUpdatePackages:
                    progressText = Properties.Resources.Downloading_Uncompressing;
                    break;
                case ProgressStatus.InstallProgress_StagingInstall:
                case ProgressStatus.StagingInstall:
                    progressText = Properties.Resources.InstallProgress_StagingInstall;
                    break;
                case ProgressStatus.InstallProgress_InstallingUpdates:
                case ProgressStatus.InstallingUpdates:
                    progressText = Properties.Resources.InstallProgress_InstallingUpdates;
                    break;
                case ProgressStatus.ProgressStatus_Canceling:
                case ProgressStatus.Shutdown:
                    progressText = Properties.Resources.ProgressStatus_Canceling;
                    break;
            }

            // The modal dialog is also given the raw status value along with the text; the inline
            // control gets only the text.
            if (checkingInModalDialog)
            {
                checkingProgressDialog.SetProgressText(text, progressText);
            }
            else
            {
                usXtraProgressControl.ProgressText = progressText;
            }
        }
        #endregion

        /// <summary>
        /// Select all the critical updates in the updates view (usually the critical updates page)
        /// </summary>
        public void SelectAllCriticalUpdates()
        {
            // Delegates straight to the grid page; the presenter-side handler for the menu item is
            // selectAllCriticalBarButtonItem_ItemClick.
            usXtraGridPage.SelectAllCritical();
        }

        /// <summary>
        /// De-select all the updates in the updates view (usually the critical updates page)
        /// </summary>
        public void SelectNoUpdates()
        {
            // Delegates straight to the grid page to clear every selection in the list.
            usXtraGridPage.SelectNone();
        }

        /// <summary>
        /// Fill the user notification area for the currently displayed notification.
        /// The update service self update cases provide a slightly different warning.
        /// </summary>
        private void UpdateDisplayedNotification(string overrideText = null, string hyperlinkUrl = null)
        {
            // Each case sets the label text, button, hyperlink, icon and background, because the
            // same controls are reused for every notification and would otherwise keep the
            // previous case's values.
            switch (CurrentlyDisplayedUserNotification)
            {
                case UserNotificationType.UpdateServiceSelfUpdateRequired:
                case UserNotificationType.UpdateServiceSelfUpdateAvailable:
                    // Any of these four access modes means the user cannot run the self-update, so
                    // the button is hidden and the info-only text is used.
                    switch (Presenter.Engine.AccessMode.AccessMode)
                    {
                        case AccessMode.Denied:
                        case AccessMode.AccessDenied:
                        case AccessMode.InsufficientAccess:
                        case AccessMode.RequiresElevation:
                            ToggleControlVisibility(dxNotificationButton1LayoutControlItem, false);
                            // With override text the label becomes the override, two newlines,
                            // then the info-only text; for example "X" gives "X", a blank line,
                            // then that text.
                            dxNotificationLabelControl.Text = string.IsNullOrEmpty(overrideText) ? Properties.Resources.UserNotification_SelfUpdateAvailable_InfoOnly : StringUtils.FormatLocal("{0}{1}{1}{2}", overrideText, Environment.NewLine, Properties.Resources.UserNotification_SelfUpdateAvailable_InfoOnly);
                            break;
                        default:
                            ToggleControlVisibility(dxNotificationButton1LayoutControlItem, true);
                            // The button caption follows the download mode, and only
                            // DownloadAndInstall adds the shield icon.
                            if (Presenter.Engine.Options.DownloadMode == OptionsDownloadMode.DownloadAndInstall)
                            {
                                dxNotificationButton1.Text = Properties.Resources.UserNotification_Button_Update;
                                ResourceUtils.SetShieldIcon(dxNotificationButton1);
                            }
                            else
                            {
                                dxNotificationButton1.Text = Properties.Resources.Control_installButton_Save;
                            }
                            // Without override text the full self-update message is shown; with
                            // it, the override is followed by the info-only text, as in the case
                            // above.
                            dxNotificationLabelControl.Text = string.IsNullOrEmpty(overrideText) ? Properties.Resources.UserNotification_SelfUpdateAvailable : StringUtils.FormatLocal("{0}{1}{1}{2}", overrideText, Environment.NewLine, Properties.Resources.UserNotification_SelfUpdateAvailable_InfoOnly);
                            break;                                
                    }
                    // The hyperlink row appears only when a URL is given; the URL is kept in Tag
                    // for dxNotificationHyperlinkControl_ClickHyperlink.
                    ToggleControlVisibility(dxNotificationHyperlinkLayoutControlItem, !string.IsNullOrEmpty(hyperlinkUrl));
                    dxNotificationHyperlinkControl.Tag = hyperlinkUrl;
                    dxNotificationHyperlinkControl.Text = Properties.Resources.Control_dxNotificationHyperlinkControl;                                        
                    // The critical icon and MistyRose background set the self-update cases apart
                    // from the warning cases below, which put back the warning icon and
                    // background.
                    dxNotificationLabelControl.Appearance.Image = Properties.Resources.CriticalIcon;
                    dxNotificationLayoutControlGroup.AppearanceGroup.BackColor = Color.MistyRose;
                    
                    break;
                case UserNotificationType.NetworkError:
                    dxNotificationLabelControl.Text = Properties.Resources.UserNotification_NetworkError;                    
                    ToggleControlVisibility(dxNotificationButton1LayoutControlItem, true);
                    ToggleControlVisibility(dxNotificationHyperlinkLayoutControlItem, true);
                    // The Tag here is a help page name starting with US_, so a click opens help
                    // rather than a browser.
                    dxNotificationHyperlinkControl.Tag = "US_NoUpdatesAvailablePage.html";
                    dxNotificationHyperlinkControl.Text = Properties.Resources.ConnectionErrorLinkMessage;
                    dxNotificationButton1.Text = Properties.Resources.UserNotification_Button_TryAgain;
                    // Every error case clears the button image, because the self-update case may
                    // have put a shield icon on the same button.
                    dxNotificationButton1.Image = null;
                    dxNotificationLayoutControlGroup.AppearanceGroup.BackColor = NIColors.BeerThirty10;
                    dxNotificationLabelControl.Appearance.Image = Properties.Resources.WarningIcon;
                    break;
                case UserNotificationType.DownloadDirectoryError:
                    // The message is formatted with the engine's temporary update directory, so
                    // the user sees which path failed.
                    dxNotificationLabelControl.Text = StringUtils.FormatLocal(Properties.Resources.UserNotification_DownloadDirectoryError, Presenter.Engine.Context.UpdateTempFileDir);                    
                    ToggleControlVisibility(dxNotificationButton1LayoutControlItem, true);
                    ToggleControlVisibility(dxNotificationHyperlinkLayoutControlItem, false);
                    dxNotificationButton1.Text = Properties.Resources.UserNotification_Button_TryAgain;
                    dxNotificationButton1.Image = null;
                    dxNotificationLayoutControlGroup.AppearanceGroup.BackColor = NIColors.BeerThirty10;
                    dxNotificationLabelControl.Appearance.Image = Properties.Resources.WarningIcon;
                    break;                
                case UserNotificationType.PathTooLongError:
                    // The message is formatted with the installer cache directory, the path this
                    // error refers to.
                    dxNotificationLabelControl.Text = StringUtils.FormatLocal(Properties.Resources.UserNotification_PathTooLongError, Presenter.Engine.Context.InstallerCacheDir);
                    ToggleControlVisibility(dxNotificationButton1LayoutControlItem, true);
                    ToggleControlVisibility(dxNotificationHyperlinkLayoutControlItem, false);
                    dxNotificationButton1.Text = Properties.Resources.UserNotification_Button_TryAgain;
                    dxNotificationButton1.Image = null;
                    dxNotificationLayoutControlGroup.AppearanceGroup.BackColor = NIColors.BeerThirty10;
                    dxNotificationLabelControl.Appearance.Image = Properties.Resources.WarningIcon;
                    break;
                case UserNotificationType.UncompressError:
                    dxNotificationLabelControl.Text = Properties.Resources.UserNotification_UncompressError;
                    ToggleControlVisibility(dxNotificationButton1LayoutControlItem, true);
                    ToggleControlVisibility(dxNotificationHyperlinkLayoutControlItem, false);
                    dxNotificationButton1.Text = Properties.Resources.UserNotification_Button_TryAgain;
                    dxNotificationButton1.Image = null;
                    dxNotificationLayoutControlGroup.AppearanceGroup.BackColor = NIColors.BeerThirty10;
                    dxNotificationLabelControl.Appearance.Image = Properties.Resources.WarningIcon;
                    break;
                case UserNotificationType.OutOfDiskSpace:
                    dxNotificationLabelControl.Text = Properties.Resources.OutOfDiskSpaceErrorMessage;
                    ToggleControlVisibility(dxNotificationButton1LayoutControlItem, true);
                    ToggleControlVisibility(dxNotificationHyperlinkLayoutControlItem, false);
                    dxNotificationButton1.Text = Properties.Resources.UserNotification_Button_TryAgain;
                    dxNotificationButton1.Image = null;
                    dxNotificationLayoutControlGroup.AppearanceGroup.BackColor = NIColors.BeerThirty10;
                    dxNotificationLabelControl.Appearance.Image = Properties.Resources.WarningIcon;
                    break;
                case UserNotificationType.ChecksumError:
                    dxNotificationLabelControl.Text = Properties.Resources.UserNotification_ChecksumError;
                    ToggleControlVisibility(dxNotificationButton1LayoutControlItem, true);
                    ToggleControlVisibility(dxNotificationHyperlinkLayoutControlItem, false);
                    dxNotificationButton1.Text = Properties.Resources.UserNotification_Button_TryAgain;
                    dxNotificationButton1.Image = null;
                    dxNotificationLayoutControlGroup.AppearanceGroup.BackColor = NIColors.BeerThirty10;
                    dxNotificationLabelControl.Appearance.Image = Properties.Resources.WarningIcon;
                    break;
                case UserNotificationType.DownloadError:
                    dxNotificationLabelControl.Text = Properties.Resources.UserNotification_DownloadError;
                    ToggleControlVisibility(dxNotificationButton1LayoutControlItem, true);
                    ToggleControlVisibility(dxNotificationHyperlinkLayoutControlItem, false);
                    dxNotificationButton1.Text = Properties.Resources.UserNotification_Button_TryAgain;
                    dxNotificationButton1.Image = null;
                    dxNotificationLayoutControlGroup.AppearanceGroup.BackColor = NIColors.BeerThirty10;
                    dxNotificationLabelControl.Appearance.Image = Properties.Resources.WarningIcon;
                    break;
                case UserNotificationType.DownloadedFileNotFound:
                    dxNotificationLabelControl.Text = Properties.Resources.UserNotification_DownloadNotFoundError;
                    ToggleControlVisibility(dxNotificationButton1LayoutControlItem, true);
                    ToggleControlVisibility(dxNotificationHyperlinkLayoutControlItem, false);
                    dxNotificationButton1.Text = Properties.Resources.UserNotification_Button_TryAgain;
                    dxNotificationButton1.Image = null;
                    dxNotificationLayoutControlGroup.AppearanceGroup.BackColor = NIColors.BeerThirty10;
                    dxNotificationLabelControl.Appearance.Image = Properties.Resources.WarningIcon;
                    break;
                case UserNotificationType.MetaSuiteBuilderNotFound:
                    dxNotificationLabelControl.Text = Properties.Resources.UserNotification_MetaSuiteBuilderNotFoundError;
                    ToggleControlVisibility(dxNotificationButton1LayoutControlItem, true);
                    ToggleControlVisibility(dxNotificationHyperlinkLayoutControlItem, false);
                    dxNotificationButton1.Text = Properties.Resources.UserNotification_Button_TryAgain;
                    dxNotificationButton1.Image = null;
                    dxNotificationLayoutControlGroup.AppearanceGroup.BackColor = NIColors.BeerThirty10;
                    dxNotificationLabelControl.Appearance.Image = Properties.Resources.WarningIcon;
                    break;
                case UserNotificationType.MetaSuiteBuilderError:
                    dxNotificationLabelControl.Text = Properties.Resources.UserNotification_MetaSuiteBuilderError;
                    ToggleControlVisibility(dxNotificationButton1LayoutControlItem, true);
                    ToggleControlVisibility(dxNotificationHyperlinkLayoutControlItem, false);
                    dxNotificationButton1.Text = Properties.Resources.UserNotification_Button_TryAgain;
                    dxNotificationButton1.Image = null;
                    dxNotificationLayoutControlGroup.AppearanceGroup.BackColor = NIColors.BeerThirty10;
                    dxNotificationLabelControl.Appearance.Image = Properties.Resources.WarningIcon;
                    break;
                case UserNotificationType.MetaSuiteNotFound:
                    dxNotificationLabelControl.Text = Properties.Resources.UserNotification_MetaSuiteNotFoundError;
                    ToggleControlVisibility(dxNotificationButton1LayoutControlItem, true);
                    ToggleControlVisibility(dxNotificationHyperlinkLayoutControlItem, false);
                    dxNotificationButton1.Text = Properties.Resources.UserNotification_Button_TryAgain;
                    dxNotificationButton1.Image = null;
                    dxNotificationLayoutControlGroup.AppearanceGroup.BackColor = NIColors.BeerThirty10;
                    dxNotificationLabelControl.Appearance.Image = Properties.Resources.WarningIcon;
                    break;
                case UserNotificationType.InstallError:
                    dxNotificationLabelControl.Text = Properties.Resources.UserNotification_InstallError;
                    ToggleControlVisibility(dxNotificationButton1LayoutControlItem, true);
                    ToggleControlVisibility(dxNotificationHyperlinkLayoutControlItem, false);
                    dxNotificationButton1.Text = Properties.Resources.UserNotification_Button_TryAgain;
                    dxNotificationButton1.Image = null;
                    dxNotificationLayoutControlGroup.AppearanceGroup.BackColor = NIColors.BeerThirty10;
                    dxNotificationLabelControl.Appearance.Image = Properties.Resources.WarningIcon;
                    break;
                case UserNotificationType.PartialSuccess:
                    dxNotificationLabelControl.Text = Properties.Resources.UserNotification_CheckForUpdatesPartialSuccess;
                    ToggleControlVisibility(dxNotificationButton1LayoutControlItem, true);
                    ToggleControlVisibility(dxNotificationHyperlinkLayoutControlItem, false);
                    dxNotificationButton1.Text = Properties.Resources.UserNotification_Button_TryAgain;
                    dxNotificationButton1.Image = null;
                    dxNotificationLayoutControlGroup.AppearanceGroup.BackColor = NIColors.BeerThirty10;
                    dxNotificationLabelControl.Appearance.Image = Properties.Resources.WarningIcon;
                    break;
                // Neither a button nor a link is offered, which matches OnNotificationClick doing
                // nothing for this type.
                case UserNotificationType.NIPackageUpdateRequired:
                    dxNotificationLabelControl.Text = Properties.Resources.UserNotification_NewNiPkgRequired;
                    ToggleControlVisibility(dxNotificationButton1LayoutControlItem, false);
                    ToggleControlVisibility(dxNotificationHyperlinkLayoutControlItem, false);
                    dxNotificationLayoutControlGroup.AppearanceGroup.BackColor = NIColors.BeerThirty10;
                    dxNotificationLabelControl.Appearance.Image = Properties.Resources.WarningIcon;
                    break;
                // An unmatched type leaves every control as the previous notification set it.
                default:
                    break;
            }
        }

        /// <summary>
        /// The type is stored before UpdateDisplayedNotification reads it, and the notification
        /// group is shown last, after the progress view is hidden; the list of updates is left as
        /// it was.
        /// </summary>
        public void ShowSelfUpdateAvailable(Boolean required, string overrideText = null, string hyperlinkUrl = null)
        {
            CurrentlyDisplayedUserNotification = required ? UserNotificationType.UpdateServiceSelfUpdateRequired : UserNotificationType.UpdateServiceSelfUpdateAvailable;
            UpdateDisplayedNotification(overrideText, hyperlinkUrl);
            HideProgressView();
            ShowUserNotification();
        }

        #endregion

        #region List of updates view

        /// <summary>
        /// Refresh/grab the latest updates from the presenter to display in the updates view.
        /// </summary>
        /// <param name="displayingAllUpdates">Is this view currently displaying all updates (installed, not-installed and hidden)</param>
        /// <param name="preserveCheckedState">A boolean indicating if the checked state of current items should be maintained.</param>
        public void RefreshListOfUpdates(Boolean displayingAllUpdates, Boolean preserveCheckedState)
        {
            // Closing the modal dialog with OK re-enables the parent form through its FormClosing
            // handler without canceling the check.
            if (checkingInModalDialog)
            {
                checkingProgressDialog.DialogResult = DialogResult.OK;
                checkingProgressDialog.Close();
            }

            // The grid's own presenter reloads the data, and ShowListOfUpdates then hides the
            // progress view and shows the grid.
            usXtraGridPage.Presenter.RefreshListOfUpdates(displayingAllUpdates, preserveCheckedState);
            ShowListOfUpdates();
        }

        /// <summary>
        /// Show the list of updates view
        /// </summary>
        public void ShowListOfUpdates()
        {
            // Calling HideProgressView here also stops the pipeline timer and closes any timeout
            // or modal progress dialog.
            HideProgressView();
            ToggleControlVisibility(usXtraGridPageLayoutControlItem, true);
            // The grid presenter's visibility flag is kept in step with the layout item in both
            // show and hide.
            usXtraGridPage.Presenter.ListOfUpdatesVisible = true;
        }

        /// <summary>
        /// Hide the list of updates view
        /// </summary>
        public void HideListOfUpdates()
        {
            ToggleControlVisibility(usXtraGridPageLayoutControlItem, false);
            usXtraGridPage.Presenter.ListOfUpdatesVisible = false;
        }

        /// <summary>
        /// Stop editing the UsxtraGridPage object
        /// </summary>
        public void ShowInstallingUpdates()
        {
            // Forwards to the grid page's EndUpdate with true.
            usXtraGridPage.EndUpdate(true);
        }
        #endregion

        #region User Notification Views
        /// <summary>
        /// Display the user notification widget.
        /// It is up to the caller to determine the visibility of any other widget.
        /// We need to respect the general no overlapping controls design requirement
        /// of the update service window, so it is ok for display of a given control
        /// to require another control to become hidden.
        /// </summary>
        public void ShowUserNotification()
        {
            // Only the group's visibility changes; callers hide the other regions themselves, as
            // ShowProgressView and DisplayConnectionError do.
            ToggleControlVisibility(dxNotificationLayoutControlGroup, true);
        }

        /// <summary>
        /// Hide the user notification widget.
        /// It is up to the caller to determine the visibility of any other widget.
        /// We need to respect the general no overlapping controls design requirement
        /// of the update service window, so it is ok for display of a given control
        /// to require another control to become hidden.
        /// </summary>
        public void HideUserNotification()
        {
            // Called from Initialize and ShowProgressView so the notification bar does not share
            // space with the progress view.
            ToggleControlVisibility(dxNotificationLayoutControlGroup, false);
        }
        #endregion

        #region Install Progress View
        public void SetCurrentProgressForItem(string id, int max, int value)
        {
            // The grid finds the row by id and shows value against max in its progress column.
            usXtraGridPage.SetCurrentProgressForItem(id, max, value);
        }

        public void SetStatusLabelDownloading(Int32 current, Int32 total, UInt64 sizeTotal)
        {
            // Shows the current item of total and the total size, formatted the same way as in
            // SetStatusLabel.
            selectedItemStatusLabel.Text = StringUtils.FormatLocal(Properties.Resources.DownloadStatus, current, total,
                ResourceUtils.BytesToFormattedString(sizeTotal, false));
        }

        public void SetStatusLabelValidating(Int32 current, Int32 total, UInt64 sizeTotal)
        {
            // Same shape as the download text, using the validation resource string.
            selectedItemStatusLabel.Text = StringUtils.FormatLocal(Properties.Resources.ValidatingStatus, current, total,
                ResourceUtils.BytesToFormattedString(sizeTotal, false));
        }

        public void SetStatusLabelUncompressing(Int32 current, Int32 total, UInt64 sizeTotal)
        {
            // Same shape again, using the extraction resource string.
            selectedItemStatusLabel.Text = StringUtils.FormatLocal(Properties.Resources.ExtractionStatus, current, total,
                ResourceUtils.BytesToFormattedString(sizeTotal, false));
        }

        public void SetStatusLabelInstalling(Int32 current, Int32 total)
        {
            // The install text carries only the counts, with no size.
            selectedItemStatusLabel.Text = StringUtils.FormatLocal(Properties.Resources.InstallationStatus, current, total);
        }
        #endregion Install Progress View
        #endregion User Notification Views
        #region RESUMABLE DOWNLOAD.
        /// <summary>
        /// Hides the list and the progress view, maps the error to a notification type, then fills
        /// and shows the notification bar.
        /// </summary>
        public void DisplayConnectionError(TELRAVIK.UpdateService.Common.ErrorType errorType)
        {
            HideListOfUpdates();
            HideProgressView();
            switch (errorType)
            {
                case ErrorType.InvalidDownloadCachePath:
                    CurrentlyDisplayedUserNotification = UserNotificationType.DownloadDirectoryError;
                    break;
                case ErrorType.PathTooLongError:
                    CurrentlyDisplayedUserNotification = UserNotificationType.PathTooLongError;
                    break;
                case ErrorType.ZipExtractError:
                    CurrentlyDisplayedUserNotification = UserNotificationType.UncompressError;
                    break;
                case ErrorType.OutOfDiskSpace:
                    CurrentlyDisplayedUserNotification = UserNotificationType.OutOfDiskSpace;
                    break;
                case ErrorType.HashChecksumInvalid:
                    CurrentlyDisplayedUserNotification = UserNotificationType.ChecksumError;
                    break;
                case ErrorType.ErrorDownloadingPackage:
                    CurrentlyDisplayedUserNotification = UserNotificationType.DownloadError;
                    break;
                case ErrorType.InstallerNotFoundError:
                    CurrentlyDisplayedUserNotification = UserNotificationType.DownloadedFileNotFound;
                    break;
                case ErrorType.MetaSuiteBuilderUnavailableError:
                    CurrentlyDisplayedUserNotification = UserNotificationType.MetaSuiteBuilderNotFound;
                    break;
                case ErrorType.MetaSuiteBuilderUpdateError:
                    CurrentlyDisplayedUserNotification = UserNotificationType.MetaSuiteBuilderError;
                    break;
                case ErrorType.MetaSuiteUpdateError:
                    CurrentlyDisplayedUserNotification = UserNotificationType.MetaSuiteNotFound;
                    break;
                case ErrorType.InstallExecutionError:
                    CurrentlyDisplayedUserNotification = UserNotificationType.InstallError;
                    break;
                case ErrorType.CheckForUpdate_RePollCheckSum:
                    CurrentlyDisplayedUserNotification = UserNotificationType.PartialSuccess;
                    break;
                case ErrorType.NIPackageUpdateRequired:
                    CurrentlyDisplayedUserNotification = UserNotificationType.NIPackageUpdateRequired;
                    break;
                // None and any error type without its own case both show the network error, which
                // offers a retry button and a help link.
                case ErrorType.None:
                default:
                    CurrentlyDisplayedUserNotification = UserNotificationType.NetworkError;
                    break;
            }

            // The type must be stored before this call, because UpdateDisplayedNotification reads
            // CurrentlyDisplayedUserNotification.
            UpdateDisplayedNotification();
            ShowUserNotification();
        }
        #endregion
        #region Window Menu Handlers

        /// <summary>
        /// Exit the application.
        /// </summary>
        /// <param name="sender">Event object.</param>
        /// <param name="e">Event argument.</param>
        private void exitBarButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Goes through this class's Close, which asks ParentView to close and does nothing if
            // none is set.
            Close();
        }

        /// <summary>
        /// Display the preferences window.
        /// </summary>
        /// <param name="sender">Event object.</param>
        /// <param name="e">Event argument.</param>
        private void preferencesBarButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The presenter calls back into DisplayOptionsDialog here, which adds error handling
            // around the dialog.
            Presenter.DisplayOptionsDialog();
        }

        /// <summary>
        /// Check for updates.
        /// </summary>
        /// <param name="sender">Event object.</param>
        /// <param name="e">Event argument.</param>
        private void checkForUpdatesBarButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The current state is discarded before the new check starts, so the check begins from
            // a cleared state.
            Presenter.DiscardCurrentState();
            Presenter.CheckForUpdates(System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Toggle whether to show hidden updates.
        /// </summary>
        /// <param name="sender">Event object.</param>
        /// <param name="e">Event argument.</param>
        private void showHiddenUpdatesBarCheckItem_CheckedChanged(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Reads the check item's new state after the toggle and asks the presenter to refresh
            // the list with or without hidden updates.
            Presenter.RefreshVisibleListOfUpdates(showHiddenUpdatesBarCheckItem.Checked);
        }

        /// <summary>
        /// Select none.
        /// </summary>
        /// <param name="sender">Event object.</param>
        /// <param name="e">Event argument.</param>
        private void selectNoneBarButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The presenter handles this and can call SelectNoUpdates back on this view.
            Presenter.SelectNonePressed();
        }

        /// <summary>
        /// Select all critical.
        /// </summary>
        /// <param name="sender">Event object.</param>
        /// <param name="e">Event argument.</param>
        private void selectAllCriticalBarButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The presenter handles this and can call SelectAllCriticalUpdates back on this view.
            Presenter.SelectAllCriticalPressed();
        }

        /// <summary>
        /// Export the updates to a text file.
        /// </summary>
        /// <param name="sender">Event object.</param>
        /// <param name="e">Event argument.</param>
        private void exportListBarButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The presenter handles saving the list of updates; this view only forwards the
            // request.
            Presenter.SaveUpdatesPressed();
        }

        /// <summary>
        /// Launch the drivers and updates webpage.
        /// </summary>
        /// <param name="sender">Event object.</param>
        /// <param name="e">Event argument.</param>
        private void driversAndUpdatesBarButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The presenter can call LaunchDriversAndUpdatesWebpage back on this view to open the
            // address.
            Presenter.LaunchDriversAndUpdatesWebpage();
        }

        /// <summary>
        /// About box.
        /// </summary>
        /// <param name="sender">Event object.</param>
        /// <param name="e">Event argument.</param>
        private void aboutBarButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The presenter supplies the dates and calls DisplayAboutBox(lastCheckDate,
            // lastUpdateDate) on this view.
            Presenter.DisplayAboutBox();
        }

        /// <summary>
        /// Display the privacy policy.
        /// </summary>
        /// <param name="sender">Event object.</param>
        /// <param name="e">Event argument.</param>
        private void privacyPolicyBarButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The presenter can call DisplayPrivacyPolicy back, which opens the privacy page
            // through DisplayHelp.
            Presenter.DisplayPrivacyPolicy();
        }

        /// <summary>
        /// Display help.
        /// </summary>
        /// <param name="sender">Event object.</param>
        /// <param name="e">Event argument.</param>
        private void helpContentsBarButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // F1 is bound to this item in the designer, so the key press takes the same path.
            Presenter.HelpPressed();
        }
        #endregion
        #region Window Resizing/Layout

        /// <summary>
        /// Request the restoration of saved window layout.
        /// </summary>
        public void RestoreWindowLayout()
        {
            // Layout restoring belongs to the top-level window, so this view only forwards the
            // request.
            ParentView.RestoreWindowLayout();
        }

        /// <summary>
        /// Request the saving of window layout.
        /// </summary>
        public void SaveWindowLayout()
        {
            // In the Normal state the live bounds are saved; when maximized or minimized,
            // RestoreBounds is used, so the saved size is always the normal-state rectangle.
            Rectangle bounds = (ParentView.WindowState == FormWindowState.Normal) ? ParentView.Bounds : ParentView.RestoreBounds;
            bool maximized = (ParentView.WindowState == FormWindowState.Maximized);
            // The maximized flag is saved separately, so a restored layout can reopen maximized
            // over the normal-state rectangle saved above.
            Presenter.SetWindowLayout(bounds, maximized);
        }
        #endregion

        #region Confirmation Dialogs

        public DialogResult ShowCancelConfirmDialog(bool downloading = true)
        {
            // The same message is shown with Yes/No when downloading and with OK/Cancel otherwise,
            // so callers must test for the result that matches the argument they passed.
            return (DialogResult)AstMessageBox.Show(Properties.Resources.ConfirmExitWhileDownloading, null, AstMessageBoxIcon.Warning, downloading ? AstMessageBoxButtons.YesNo : AstMessageBoxButtons.OKCancel);
        }

        public DialogResult ShowAvailableUrgentsDialog(out Boolean remindMe)
        {
            // The dialog carries a remind-me checkbox; its state is returned through remindMe next
            // to the button result.
            AstDialogResult result = AstMessageBox.Show(Properties.Resources.ConfirmExitWithUrgents, null, AstMessageBoxIcon.Warning, AstMessageBoxButtons.YesNo, checkboxText:Properties.Resources.RemindMeLater);
            remindMe = result.CheckboxChecked;
            return (DialogResult)result;
        }

        public void ShowDiskSpaceWarningDialog()
        {
            AstMessageBox.Show(Properties.Resources.DiskSpaceWarningMessage, null, AstMessageBoxIcon.Warning, AstMessageBoxButtons.OK);
        }

        public void ShowDuplicateUpdatesDialog(string[] updateNames)
        {
            // The names are joined with ", " into one string for the message; an empty array gives
            // an empty list in the text.
            String updates = string.Join(", ", updateNames);
            AstMessageBox.Show(StringUtils.FormatLocal(Properties.Resources.DuplicateUpdatesError, updates), null, AstMessageBoxIcon.Warning, AstMessageBoxButtons.OK);
        }


        public void ShowFat32WarningDialog(string[] updateNames)
        {
            // Built the same way as the duplicate-updates message, with a different resource
            // string.
            String updates = string.Join(", ", updateNames);
            AstMessageBox.Show(StringUtils.FormatLocal(Properties.Resources.FatPreinstallWarning, updates), null, AstMessageBoxIcon.Warning, AstMessageBoxButtons.OK);
        }

        public System.Windows.Forms.DialogResult DisplayNIInstallerRunningMessage()
        {
            // The message text is looked up by resource key, and the result is cast straight to a
            // WinForms DialogResult.
            return (DialogResult)AstMessageBox.Show(ResourceUtils.GetResourceString("NIInstallerRunning"), null, AstMessageBoxIcon.Warning, AstMessageBoxButtons.OK, null, null, null, true, false, true, false);
        }

        public System.Windows.Forms.DialogResult DisplayRebootMessage()
        {
            // Same pattern as above, with Yes/No buttons and a different set of trailing options.
            return (DialogResult)AstMessageBox.Show(ResourceUtils.GetResourceString("RebootMessage"), null, AstMessageBoxIcon.Warning, AstMessageBoxButtons.YesNo, null, null, null, true, true, true, true);
        }

        public DialogResult ShowStartOverDialog()
        {
            // Returns the Yes/No answer for the start-over confirmation to the presenter.
            return (DialogResult)AstMessageBox.Show(Properties.Resources.StartOverConfirmMessage, null, AstMessageBoxIcon.Warning, AstMessageBoxButtons.YesNo);
        }
        #endregion

        /// <summary>
        /// Request the close of the window.
        /// </summary>
        public void Close()
        {
            // When no parent view is set, the call does nothing.
            if (ParentView != null)
            {
                ParentView.Close();
            }
        }

        /// <summary>
        /// Request the opening of the installation folder.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void openButton_Click(object sender, EventArgs e)
        {
            // The presenter opens the folder; this button's layout item is the one named
            // dxOpenDirectoryLayoutControlItem.
            Presenter.OpenInstallationFolder();
        }

        private void dxNotificationHyperlinkControl_ClickHyperlink(object sender, HyperlinkClickEventArgs e)
        {
            // The target comes from Tag as set by UpdateDisplayedNotification: values starting
            // with http open in a browser, values starting with US_ open as help pages, and empty
            // or other values are ignored.
            string url = dxNotificationHyperlinkControl.Tag as string;
            if (!String.IsNullOrEmpty(url))
            {
                if (url.StartsWith("http", StringComparison.CurrentCulture))
                    new UrlLauncher(Presenter.Engine.Report).LaunchUrl(url);
                else if (url.StartsWith("US_", StringComparison.CurrentCulture))
                    DisplayHelp(url);
            }            
        }

        /// <summary>
        /// The timer is used as a one-shot: it stops on the first tick, and CheckForUpdatesStarted
        /// restarts it.
        /// </summary>
        private void pipelineTimer_Tick(object sender, EventArgs e)
        {
            if (pipelineTimer.Enabled)
            {
                pipelineTimer.Stop();
            }

            // In modal mode no new dialog is made; a note is added to the progress dialog only if
            // it still exists and is not disposed.
            if (checkingInModalDialog)
            {
                if (checkingProgressDialog != null && !checkingProgressDialog.IsDisposed)
                {
                    checkingProgressDialog.SetAdditionalStatus(Properties.Resources.QueryTimeoutCancelable);
                }

                return;
            }

            // A new timeout dialog is made for each such tick; HideProgressView closes it if the
            // check then ends.
            pipelineTimeoutDialog = new PipelineTimeoutDialog();
            pipelineTimeoutDialog.FormClosing += (s, args) =>
            {
                // Only Cancel or Abort log a user cancel and close the whole window; a close with
                // OK, as from HideProgressView, skips this branch.
                if (pipelineTimeoutDialog.DialogResult == DialogResult.Cancel
                    || pipelineTimeoutDialog.DialogResult == DialogResult.Abort)
                {
                    Presenter.Engine.Report.LogError(ErrorCode.UserCanceled, "UpdateServiceWindow.pipelineTimer_Tick", true, null, "User closed Update Service from timeout dialog.");
                    pipelineTimeoutDialog.DialogResult = DialogResult.Ignore;
                    Close();
                }
            };

            // Owned by and centered on the parent form, using the same calculation as the modal
            // progress dialog.
            pipelineTimeoutDialog.Owner = ParentForm;
            pipelineTimeoutDialog.StartPosition = FormStartPosition.Manual;
            pipelineTimeoutDialog.Location = new Point(ParentForm.Location.X + ((ParentForm.Size.Width / 2) - (pipelineTimeoutDialog.Size.Width / 2)), ParentForm.Location.Y + ((ParentForm.Size.Height / 2) - (pipelineTimeoutDialog.Size.Height / 2)));
            // Shown modelessly, so the main window keeps handling progress callbacks while the
            // dialog is up.
            pipelineTimeoutDialog.Show();
        }

        /// <summary>
        /// Reads the parent's style, clears the disable bit, then sets it again only when
        /// disabling; since &amp; binds tighter than |, style S becomes S &amp; ~bit for true and
        /// (S &amp; ~bit) | bit for false, and the other style bits are kept.
        /// </summary>
        private bool SetNativeEnabled(bool enabled)
        {
            return (NativeMethods.SetWindowLong(ParentForm.Handle, GWL_STYLE, NativeMethods.GetWindowLong(ParentForm.Handle, GWL_STYLE)
                & (~WS_DISABLED)
                | (enabled ? 0 : WS_DISABLED)) != 0);
        }

        /// <summary>
        /// The interface's Invoke is routed to Control.Invoke, which runs the delegate on the
        /// thread that owns this control's handle and returns its result.
        /// </summary>
        object IUpdateServiceView.Invoke(Delegate method)
        {
            return base.Invoke(method);
        }
    }
}
