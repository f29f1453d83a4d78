/*
 * Shows the details of the update passed to ShowUpdate, or a help message when that entry is a
 * placeholder for a group or an empty list. RefreshData first calls ToggleControlStates to reset
 * which controls are visible, then fills the title, description, inclusion and duplication labels,
 * checkboxes, chained-update controls and notification controls. The update field is shared with
 * the event handlers: the checkbox handlers write the user's choices back to update.UpdateBase,
 * and the link handlers read its Url. The notifications dictionary links each notification control
 * that RefreshData creates to its Notification, so the click handler can find it. Context must be
 * set before any dialog or launcher handler runs, because those handlers read Context or
 * Context.Report. The static TagUrls turns URL spans in a description into href markup for the
 * hyperlink label.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.SystemInterface;
using TELRAVIK.UpdateService.UpdatePresentation;
using TELRAVIK.UpdateService.UpdateView.Controls;
using TELRAVIK.UpdateService.UpdateView.Dialogs;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace TELRAVIK.UpdateService.UpdateView.ListOfUpdatesViews.GridControl
{
    /// <summary>
    /// Displays a description of the selected update.
    /// </summary>
    public partial class UsXtraUpdateDescription : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>
        /// Maps each notification control created by RefreshData to the Notification it displays;
        /// it is rebuilt on each refresh of a real update and read by NotificationClicked.
        /// </summary>
        private Dictionary<UsXtraNotificationControl, Notification> notifications;
        /// <summary>
        /// The entry currently shown; null hides the scroll area, and the checkbox and hyperlink
        /// handlers read and modify it.
        /// </summary>
        private DisplayUpdate update;
        /// <summary>
        /// Created on the first link click and then reused by both URL hyperlink handlers.
        /// </summary>
        private IUrlLauncher urlLauncher;
        /// <summary>
        /// Created on the first click of the no-updates download link and reused after that.
        /// </summary>
        private IHelpLauncher helpLauncher;

        /// <summary>
        /// <para>Create a context for the application</para>
        /// </summary>
        public IContext Context { get; set; }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public UsXtraUpdateDescription()
        {
            // Must run first, because every line below uses controls that the designer code
            // creates.
            InitializeComponent();

            titleLabelControl.Appearance.Font = ResourceUtils.CreateFont(10F, FontStyle.Bold);

            notifications = new Dictionary<UsXtraNotificationControl, Notification>();

            // Runs before the two Text assignments below, so those checkbox captions are set after
            // localization.
            Localizer.Localize(this);

            ////Set text for checkbox control to value from resource file
            doNotShowCheckEdit.Text = Properties.Resources.HideUpdateText;

            // "Customize the installer"
            customizeCheckEdit.Text = Properties.Resources.CustomizeInstaller;

            // disable download hyperlink by default
            noUpdatesDownloadSoftwareHyperlinkControl.Visible = false;
        }

        /// <summary>
        /// Method the sets the update object and refreshes the data
        /// </summary>
        public void ShowUpdate(DisplayUpdate updateToShow, bool displayingUpdates)
        {
            // The update is stored before refreshing; RefreshData alone redraws the same update,
            // for example when only displayingUpdates changes.
            update = updateToShow;
            RefreshData(displayingUpdates);
        }

        /// <summary>
        /// Method to update the description UI when the selected update changes.
        /// </summary>
        public void RefreshData(bool displayingUpdates)
        {
            // With no update, the whole scrollable area is hidden, which leaves only controls
            // outside it, such as noUpdateSelectedLabelControl.
            if (update == null)
            {
                usXtraScrollableControl.Visible = false;
                return;
            }

            if (update.IsPlaceholder)
            {
                // a scroll control that displays a help message when there is no update selected
                usXtraScrollableControl.Visible = true;
                // A placeholder status hides every update-specific control; only
                // NoUpdatesAvailable makes the download-software link visible.
                ToggleControlStates(update.PlaceholderStatus);
                doNotShowCheckEdit.Visible = false;
                switch (update.PlaceholderStatus)
                {
                    case PlaceholderGroupStatus.NotChecked:
                        DisplayExpandToCheckMessage();
                        break;

                    // When displayingUpdates is true, the no-updates placeholder shows nothing;
                    // when it is false, the title, message and download link text are filled in.
                    case PlaceholderGroupStatus.NoUpdatesAvailable:
                        // when only updates are displayed, the no updates message is hidden
                        if (displayingUpdates)
                        {
                            usXtraScrollableControl.Visible = false;
                        }
                        else
                        {
                            DisplayNoUpdatesAvailable();
                        }
                        break;

                    case PlaceholderGroupStatus.GroupHeaderPlaceHolder:
                        // The update's severity is first mapped to its grouping bucket; Critical,
                        // Patch and Upgrade each get a title and description, and Upgrade uses the
                        // "Other" section title.
                        var severityForGrouping = UpdateSeverityBehavior.GetSeverityForGrouping(update.UpdateBase.Severity);
                        if (severityForGrouping == UpdateSeverity.Critical)
                        {
                            titleLabelControl.Text = Properties.Resources.UpdateListSectionTitle_Critical;
                            descriptionLabelControl.Text = Properties.Resources.CategoryDescription_Critical;
                        }
                        else if (severityForGrouping == UpdateSeverity.Patch)
                        {
                            titleLabelControl.Text = Properties.Resources.UpdateListSectionTitle_Patch;
                            descriptionLabelControl.Text = Properties.Resources.CategoryDescription_Patch;
                        }
                        else if (severityForGrouping == UpdateSeverity.Upgrade)
                        {
                            titleLabelControl.Text = Properties.Resources.UpdateListSectionTitle_Other;
                            descriptionLabelControl.Text = Properties.Resources.CategoryDescription_Upgrade;
                        }
                        else
                        {
                            // A grouping severity other than the three above hides the panel
                            // instead of showing a header.
                            usXtraScrollableControl.Visible = false;
                        }
                        break;
                }
            }
            else
            {
                // a scroll control that displays selected update information
                usXtraScrollableControl.Visible = true;
                // Paired with ResumeLayout near the end of this branch, so the many visibility and
                // text changes below cause one layout pass.
                usXtraScrollableControl.SuspendLayout();
                notificationsGroupControl.Controls.Clear();

                // The None status turns on every update-specific control, and the lines below then
                // hide those that this update's flags do not call for.
                ToggleControlStates(PlaceholderGroupStatus.None);

                titleLabelControl.Text = update.UpdateBase.DisplayName;

                // Set the hyperlink label for the url
                hyperlinkControl.Text = update.UpdateBase.Url;

                // FindUrls returns the (start, length) spans of the URLs in the description; an
                // empty list means the plain label is enough.
                var description = ResourceUtils.GetUpdateDisplayDescription(update.UpdateBase, Context);
                var urlDelimiters = description.FindUrls();
                if (urlDelimiters.Count == 0)
                {
                    // if no urls are discovered, display the regular label control
                    descriptionLabelControl.Text = description;
                }
                else
                {
                    // the presence of urls requires the hyperlink label control
                    descriptionLabelControl.Visible = false;
                    // ToggleControlStates reset the plain label to visible and this one to hidden,
                    // so both are swapped here when URLs are present.
                    hyperlinkDescriptionLabelControl.Visible = true;

                    // replace the URLs with tagged URLs to enable URL support in the hyperlink label control
                    hyperlinkDescriptionLabelControl.Text = UsXtraUpdateDescription.TagUrls(description, urlDelimiters);
                }

                // Visibility follows AlreadyIncluded, while the text is replaced only when
                // DisabledDueToInclusion is set; otherwise the label keeps its current text.
                alreadyIncludedLabelControl.Visible = update.UpdateBase.AlreadyIncluded;
                if (update.DisabledDueToInclusion)
                {
                    // For example, includer names A and B become "A, B" inside
                    // IncludedUpdatesList; an empty list falls back to the generic
                    // already-included text.
                    alreadyIncludedLabelControl.Text = (update.IncluderUpdateNames.Count > 0) ? StringUtils.FormatLocal(Properties.Resources.IncludedUpdatesList, string.Join(", ", update.IncluderUpdateNames)) : Properties.Resources.Control_alreadyIncludedLabelControl;
                }

                duplicatedLabelControl.Visible = update.DisabledDueToDuplication;
                if (update.DisabledDueToDuplication)
                {
                    duplicatedLabelControl.Text = StringUtils.FormatLocal(Properties.Resources.DisabledDueToDuplicationLabelText, string.Join(", ", update.DuplicateUpdateNames));
                }

                // Setting Checked raises CheckedChanged, which writes Checked back to Hidden;
                // because the value came from Hidden, that write leaves it unchanged.
                doNotShowCheckEdit.Visible = update.CanHide;
                if (update.CanHide)
                {
                    doNotShowCheckEdit.Checked = update.UpdateBase.Hidden;
                }

                customizeCheckEdit.Visible = update.EnableCustomizeInstaller;
                if (update.EnableCustomizeInstaller)
                {
                    // As with the hide checkbox, assigning Checked triggers
                    // customizeCheckEdit_CheckedChanged, which stores the same value back.
                    customizeCheckEdit.Checked = update.UpdateBase.InstallCustomizationEnabled;
                }

                if (update.UpdateBase.ChainedUpdates.Any())
                {
                    // Child controls from the previously shown update are removed before one
                    // control is added per chained update.
                    chainedUpdatesGroupControl.Controls.Clear();
                    // update/display the chained updates under the description box
                    foreach (var chainedUpdate in update.UpdateBase.ChainedUpdates)
                    {
                        AstDisposable.Create<UsXtraChainingControl>(updateControl =>
                        {
                            updateControl.SetUpdate(chainedUpdate);
                            updateControl.Dock = DockStyle.Top;
                            // Each chained control opens its own description dialog through
                            // ChainedUpdateClicked.
                            updateControl.OnButtonClick += ChainedUpdateClicked;
                            chainedUpdatesGroupControl.Controls.Add(updateControl);
                        });
                    }

                    chainedUpdatesGroupControl.Visible = true;
                }
                else
                {
                    chainedUpdatesGroupControl.Visible = false;
                }

                // The map is emptied before rebuilding, so controls from the previous update no
                // longer resolve to a notification.
                notifications.Clear();
                if (update.UpdateBase.Notifications.Any())
                {
                    notificationsGroupControl.Controls.Clear();
                    // Layout is suspended while the notification controls are added and resumed
                    // once after the loop.
                    notificationsGroupControl.SuspendLayout();
                    // update/display the notifications under the description box
                    foreach (var notification in update.UpdateBase.Notifications)
                    {
                        AstDisposable.Create<UsXtraNotificationControl>(notificationControl =>
                        {
                            notificationControl.SetNotificationToDisplay(notification, Context);
                            notificationControl.Dock = DockStyle.Bottom;
                            notificationControl.OnButtonClick += NotificationClicked;
                            notificationsGroupControl.Controls.Add(notificationControl);
                            // This registration is what lets NotificationClicked find the
                            // notification for a clicked control.
                            notifications[notificationControl] = notification;
                        });
                    }
                    notificationsGroupControl.ResumeLayout();
                    notificationsGroupControl.Visible = true;
                }
                else
                {
                    notificationsGroupControl.Visible = false;
                }

                usXtraScrollableControl.ResumeLayout();
                // The notification group is laid out again after the outer resume, so the controls
                // docked to the bottom are arranged.
                notificationsGroupControl.PerformLayout();
                usXtraScrollableControl.Visible = true;
            }
        }

        /// <summary>
        /// Resets visibility for a new display: title and plain description always show, the
        /// hyperlink description stays hidden until RefreshData finds URLs, and only status None
        /// shows the update-specific controls.
        /// </summary>
        private void ToggleControlStates(PlaceholderGroupStatus status)
        {
            titleLabelControl.Visible = true;
            descriptionLabelControl.Visible = true;
            hyperlinkDescriptionLabelControl.Visible = false;
            alreadyIncludedLabelControl.Visible = status == PlaceholderGroupStatus.None;
            duplicatedLabelControl.Visible = status == PlaceholderGroupStatus.None;
            notificationsGroupControl.Visible = status == PlaceholderGroupStatus.None;
            chainedUpdatesGroupControl.Visible = status == PlaceholderGroupStatus.None;
            doNotShowCheckEdit.Visible = status == PlaceholderGroupStatus.None;
            customizeCheckEdit.Visible = status == PlaceholderGroupStatus.None;
            hyperlinkControl.Visible = status == PlaceholderGroupStatus.None;
            noUpdatesDownloadSoftwareHyperlinkControl.Visible = status == PlaceholderGroupStatus.NoUpdatesAvailable;
        }

        /// <summary>
        /// Disables the install options
        /// </summary>
        public void DisableInstallOptions()
        {
            // Changes only whether the customize checkbox is enabled; its visibility is still set
            // by RefreshData.
            customizeCheckEdit.Enabled = false;
        }

        /// <summary>
        /// Enables the install options
        /// </summary>
        public void EnableInstallOptions()
        {
            customizeCheckEdit.Enabled = true;
        }

        /// <summary>
        /// Clears the update description UI and displays a message providing information on when no updates are available
        /// </summary>
        public void DisplayNoUpdatesAvailable()
        {
            // Sets only the texts; the download link is shown only when ToggleControlStates was
            // called with NoUpdatesAvailable, as in RefreshData.
            titleLabelControl.Text = Properties.Resources.Control_noUpdatesLabel;
            descriptionLabelControl.Text = Properties.Resources.NoUpdatesMessage;
            noUpdatesDownloadSoftwareHyperlinkControl.Text = Properties.Resources.NoUpdatesMessageLink;
        }

        /// <summary>
        /// Explains to the user that they need to check and schedule updates.
        /// </summary>
        void DisplayExpandToCheckMessage()
        {
            // Uses the update's Severity string as the title, so update must be non-null here.
            titleLabelControl.Text = update.Severity;
            descriptionLabelControl.Text = Properties.Resources.ExpandToCheck_Description;
        }

        private void NotificationClicked(object sender)
        {
            // The lookup guards against controls that are not in the current map; the cast
            // requires the sender to be a UsXtraNotificationControl.
            if (notifications.ContainsKey((UsXtraNotificationControl)sender))
            {
                var notification = notifications[(UsXtraNotificationControl)sender];
                // The dialog is modal, and the using block disposes it after ShowDialog returns.
                using (var notificationSummaryDialog = new NotificationDescriptionDialog(Context.Report))
                {
                    notificationSummaryDialog.DisplayNotification(notification);
                    notificationSummaryDialog.ShowDialog();
                }
            }
        }

        private void ChainedUpdateClicked(object sender, System.EventArgs e)
        {
            // Senders of other types are ignored, and no dialog opens.
            if (sender is UsXtraChainingControl control)
            {
                // update/display the dialog that the button was pressed on ( a chained update)
                using (var chainedUpdateDescription = new NotificationDescriptionDialog(Context.Report))
                {
                    chainedUpdateDescription.DisplayUpdate(control.DisplayedUpdate);
                    chainedUpdateDescription.ShowDialog();
                }
            }
        }

        /// <summary>
        /// This also fires when RefreshData assigns Checked, and writes the choice straight into
        /// the shown update.
        /// </summary>
        private void doNotShowCheckEdit_CheckedChanged(object sender, System.EventArgs e)
        {
            // update the hide status on the Update.
            update.UpdateBase.Hidden = doNotShowCheckEdit.Checked;
        }

        void hyperlinkControl_ClickHyperlink(object sender, HyperlinkClickEventArgs e)
        {
            // The launcher is created on first use with the context's Report.
            if (urlLauncher == null)
            {
                urlLauncher = new UrlLauncher(Context.Report);
            }
            urlLauncher.LaunchUrl(update.UpdateBase.Url);
        }

        void noUpdatesDownloadSoftwareHyperlinkControl_ClickHyperlink(object sender, HyperlinkClickEventArgs e)
        {
            if (helpLauncher == null)
            {
                helpLauncher = new HelpLauncher(Context);
            }

            // Opens the fixed help page for the no-updates case, with this control as the owner.
            helpLauncher.LaunchHelp(this, "US_NoUpdatesAvailablePage.html");
        }

        /// <summary>
        /// The notification controls are docked to the bottom of their group, so they need a new
        /// layout when the scroll area changes size.
        /// </summary>
        private void usXtraScrollableControl_Resize(object sender, System.EventArgs e)
            => notificationsGroupControl.PerformLayout();

        /// <summary>
        /// Stores the customize choice on the shown update whenever the box changes, including when
        /// RefreshData sets it.
        /// </summary>
        private void customizeCheckEdit_CheckedChanged(object sender, System.EventArgs e)
            => update.UpdateBase.InstallCustomizationEnabled = customizeCheckEdit.Checked;

        private void hyperlinkDescriptionLabelControl_HyperlinkClick(object sender, HyperlinkClickEventArgs e)
        {
            // Only left clicks on a non-empty link open it; other mouse buttons do nothing.
            if (!string.IsNullOrEmpty(e.Link) && e.MouseArgs.Button.IsLeft())
            {
                if (urlLauncher == null)
                {
                    urlLauncher = new UrlLauncher(Context.Report);
                }
                urlLauncher.LaunchUrl(e.Link);
            }
        }

        /// <summary>
        /// Tag the urls using the HyperlinkLabelControl format (<href=url>text</href>) so that the label can display the correct
        /// display text as a hyperlink that the user can click. The HyperlinkClick event is used for handling click events.
        /// </summary>
        /// <param name="text">to be tagged</param>
        /// <param name="delimiters">ordered url tuple(Item1 = start, Item2 = length)</param>
        /// <returns>string tagged with a href sections</returns>
        public static string TagUrls(string text, IEnumerable<(int, int)> delimiters)
        {
            // The delimiters are validated before the text is checked, so a call with empty text
            // still validates them.
            RefUtils.Validate(delimiters, nameof(delimiters));

            // Null or empty text gives an empty string, whatever the delimiters are.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            int start = 0;
            foreach ((int, int) url in delimiters)
            {
                // text not part of the url
                sb.Append(text.Substring(start, url.Item1 - start));

                // url
                var urlText = text.Substring(url.Item1, url.Item2);

                // only http and https urls are tagged as hyperlinks
                if (urlText.StartsWithInvariantCultureIgnoreCase("http://") || urlText.StartsWithInvariantCultureIgnoreCase("https://"))
                {
                    // The matched text is used both as the link target and as the visible text.
                    sb.Append($"<href={urlText}>{urlText}</href>");
                }
                else
                {
                    // Spans without an http or https prefix are copied unchanged, so no text is
                    // lost.
                    sb.Append(urlText);
                }

                // continue after this url
                start = url.Item1 + url.Item2;
            }

            // text after the last url
            if (start < text.Length)
            {
                // This runs only when text remains after the last span; when a span ends at the
                // end of the text, start equals the length and nothing is appended.
                sb.Append(text.Substring(start));
            }

            return sb.ToString();
        }
    }
}
