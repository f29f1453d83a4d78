/*
 * Shows the details of one notification or update in a resizable tool window, with a bold title at
 * the top, a read-only scrolling description in the middle and a link at the bottom.
 * DisplayNotification and DisplayUpdate both pass a title, description and URL to the private
 * Show, which refills the same three controls, so one instance can serve item after item.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.UpdateView.Dialogs
{
    /// <summary>
    /// The details of a notification or of a chained update: title, description and a link to more information.
    /// </summary>
    public class NotificationDescriptionDialog : XtraForm
    {
        private readonly Label title = new Label { Dock = DockStyle.Top, Height = 36, Font = ResourceUtils.CreateFont(10, FontStyle.Bold) };
        private readonly TextBox description = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        private readonly LinkLabel link = new LinkLabel { Dock = DockStyle.Bottom, Height = 24 };

        public NotificationDescriptionDialog(IReport report)
        {
            Text = Properties.Resources.UpdateServiceDialogTitle;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 280);
            Padding = new Padding(10);
            // The Fill description is added before the Top and Bottom controls because WinForms
            // docks in reverse collection order, so it gets only the space the title and link
            // leave.
            Controls.Add(description);
            Controls.Add(title);
            Controls.Add(link);
            // Reads link.Text at click time, so the URL opened is the one the latest Show set.
            link.LinkClicked += (s, e) => new UrlLauncher(report).LaunchUrl(link.Text);
        }

        public void DisplayNotification(Notification notification)
        {
            Show(notification.Title, ResourceUtils.GetNotificationDescription(notification), notification.Url);
        }

        public void DisplayUpdate(Update update)
        {
            Show(update.DisplayName, update.Description, update.Url);
        }

        private void Show(string titleText, string descriptionText, string url)
        {
            title.Text = titleText;
            description.Text = descriptionText;
            link.Text = url;
            link.Visible = !string.IsNullOrEmpty(url);
        }
    }
}
