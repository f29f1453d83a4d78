using TELRAVIK.UpdateService.Common;
using System;
using System.Threading;
using System.Windows.Forms;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace TELRAVIK.UpdateService.Win8Util
{
    /// <summary>
    /// Holds per-call state in fields, so one instance should not run Show concurrently.
    /// </summary>
    public class UpdatesAvailable : IUpdatesAvailable
    {
        /// <summary>
        ///  The Application User Model ID (AUMID) for TELRAVIK Update Service.
        ///  Must match the AUMID string defined in the program shortcut (NIUS.jar) for the toast notification to show.
        /// </summary>
        private const string ApplicationId = "NationalInstruments.UpdateService";

        private AutoResetEvent waitHandle;

        private UpdatesAvailableAction Action { get; set; }
        private Exception Error { get; set; }

        public UpdatesAvailable()
        {
            Action = UpdatesAvailableAction.None;
            Error = null;
            waitHandle = null;
        }

        public UpdatesAvailableResult Show(String title, String message)
        {
            // Get 'toast' (notification popup) template.
            XmlDocument toastXml = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastText02);

            // Set toast duration to 'long'.
            // NOTE: Toasts won't be shown on some versions of Windows 10 unless 'duration' is explicitly set to 'long'.
            // https://support.microsoft.com/en-ca/help/4023597/toast-notifications-not-showing-up-in-windows-10-build-1511
            XmlNodeList toastNode = toastXml.GetElementsByTagName("toast");
            XmlAttribute duration = toastXml.CreateAttribute("duration");
            duration.NodeValue = "long";
            // Assumes the template has exactly one toast element; an empty node list would throw
            // here.
            toastNode[0].Attributes.SetNamedItem(duration);

            // Set toast text.
            XmlNodeList toastTextElements = toastXml.GetElementsByTagName("text");
            // ToastText02 provides two text elements: the first holds the title and the second the
            // message.
            toastTextElements.Item(0).AppendChild(toastXml.CreateTextNode(title));
            toastTextElements.Item(1).AppendChild(toastXml.CreateTextNode(message));

            // Show toast.
            using (waitHandle = new AutoResetEvent(false))
            { 
                ToastNotification toast = new ToastNotification(toastXml);
                toast.Activated += Activated;
                toast.Dismissed += Dismissed;
                toast.Failed += Failed;
                ToastNotificationManager.CreateToastNotifier(ApplicationId).Show(toast);

                // Process messages (necessary for callbacks to be fired) until toast is dismissed.
                Boolean signaled = false;
                // Polls in 100 ms slices for up to 30000 ms, about 300 passes, pumping messages
                // between waits so the toast callbacks can run on this thread; a single 30-second
                // WaitOne would block them.
                for (Int32 i = 0; !signaled && i < 30000; i += 100)
                {
                    Application.DoEvents();
                    signaled = waitHandle.WaitOne(100);
                }
                // If the loop ran out without a signal, the toast stayed unanswered, so the result
                // is Timeout even when Action is still None.
                if (!signaled) { Action = UpdatesAvailableAction.Timeout; } // No action was taken before timeout.

                // Cleared before the using block disposes the event, so a callback arriving late
                // finds null through the ?. check instead of setting a disposed handle.
                waitHandle = null;
            }

            return new UpdatesAvailableResult(Action, Error);
        }

        private void Activated(ToastNotification sender, Object e)
        {
            Action = UpdatesAvailableAction.Open;
            waitHandle?.Set();
        }

        private void Dismissed(ToastNotification sender, ToastDismissedEventArgs e)
        {
            // A toast that expires on its own is reported the same way as the 30-second poll
            // running out.
            if (e.Reason == ToastDismissalReason.TimedOut) { Action = UpdatesAvailableAction.Timeout; }
            else { Action = UpdatesAvailableAction.Close; }
            waitHandle?.Set();
        }

        private void Failed(ToastNotification sender, ToastFailedEventArgs e)
        {
            Action = UpdatesAvailableAction.Error;
            // Error is set only by Failed and stays null for every other outcome.
            Error = e.ErrorCode;
            waitHandle?.Set();
        }
    }
}
