/*
 * Declares a notification view that shows one Notification within a context and reports clicks
 * through a settable delegate.
 */
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.UpdatePresentation
{
    public delegate void UserNotificationClick(object sender);

    public interface IUserNotificationView
    {
        UserNotificationClick OnButtonClick { get; set; }
        void SetNotificationToDisplay(Notification notification, IContext context);
    }
}
