using System.Windows.Forms;
using DevExpress.XtraEditors;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.UpdatePresentation;

namespace TELRAVIK.UpdateService.UpdateView.Controls
{
    /// <summary>
    /// One notification of an update in the description panel: its icon and title as a link that opens its details.
    /// </summary>
    public class UsXtraNotificationControl : XtraUserControl, IUserNotificationView
    {
        private readonly PictureBox icon = new PictureBox { Dock = DockStyle.Left, Width = 20, SizeMode = PictureBoxSizeMode.CenterImage };
        private readonly LinkLabel title = new LinkLabel { Dock = DockStyle.Fill, AutoEllipsis = true };

        public UsXtraNotificationControl()
        {
            Height = 20;
            // The Fill title is added before the Left icon because WinForms docks later-added
            // controls first; reversed, the title would lie under the icon.
            Controls.Add(title);
            Controls.Add(icon);
            // Passes this control, so one handler can serve many notifications and still know
            // which one was clicked.
            title.LinkClicked += (s, e) => OnButtonClick?.Invoke(this);
        }

        public UserNotificationClick OnButtonClick { get; set; }

        public void SetNotificationToDisplay(Notification notification, IContext context)
        {
            title.Text = ResourceUtils.GetNotificationTitle(notification, context);
            // Fatal shares the critical icon; every severity other than these three and Warning
            // gets the alert icon.
            icon.Image = notification.Severity == NotificationSeverity.Critical || notification.Severity == NotificationSeverity.Fatal ? Properties.Resources.CriticalIcon
                : notification.Severity == NotificationSeverity.Warning ? Properties.Resources.WarningIcon : Properties.Resources.AlertIcon;
        }
    }
}
