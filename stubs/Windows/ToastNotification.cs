// Stand-in for the WinRT toast notifications (Windows.UI.Notifications) that 009 UpdatesAvailable
// shows: the toast is a small WinForms window at the bottom right of the screen with the template's
// texts. Clicking it raises Activated; closing it raises Dismissed (UserCanceled); when it stays
// unanswered, it closes itself and raises Dismissed (TimedOut) after 25 seconds for
// duration="long", 7 seconds otherwise, or after the milliseconds that the environment variable
// TOAST_TIMEOUT_MS gives. When the window cannot be shown (no display), Failed is raised with the
// error. The window (ToastWindow, named "ToastWindow" in Application.OpenForms) runs on the thread
// that shows it, whose message loop must run (009 pumps it with Application.DoEvents).
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Windows.Data.Xml.Dom;
using Windows.Foundation;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.UI.Notifications
{
    public enum ToastTemplateType
    {
        ToastText02 = 5,
    }

    public enum ToastDismissalReason
    {
        UserCanceled = 0,
        ApplicationHidden = 1,
        TimedOut = 2,
    }

    public sealed class ToastDismissedEventArgs
    {
        internal ToastDismissedEventArgs(ToastDismissalReason reason)
        {
            Reason = reason;
        }

        public ToastDismissalReason Reason { get; }
    }

    public sealed class ToastFailedEventArgs
    {
        internal ToastFailedEventArgs(Exception errorCode)
        {
            ErrorCode = errorCode;
        }

        public Exception ErrorCode { get; }
    }

    public static class ToastNotificationManager
    {
        public static XmlDocument GetTemplateContent(ToastTemplateType type)
        {
            var content = new XmlDocument();
            content.Document.LoadXml("<toast><visual><binding template=\"" + type + "\"><text id=\"1\"></text><text id=\"2\"></text></binding></visual></toast>");
            return content;
        }

        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier(applicationId);
        }
    }

    public sealed class ToastNotifier
    {
        internal ToastNotifier(string applicationId)
        {
            ApplicationId = applicationId;
        }

        internal string ApplicationId { get; }

        public void Show(ToastNotification notification)
        {
            try
            {
                new ToastWindow(notification, ApplicationId).Show();
            }
            catch (Exception e)
            {
                notification.OnFailed(e);
            }
        }
    }

    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            Content = content;
        }

        public XmlDocument Content { get; }

        public event TypedEventHandler<ToastNotification, object> Activated;

        public event TypedEventHandler<ToastNotification, ToastDismissedEventArgs> Dismissed;

        public event TypedEventHandler<ToastNotification, ToastFailedEventArgs> Failed;

        internal void OnActivated()
        {
            Activated?.Invoke(this, null);
        }

        internal void OnDismissed(ToastDismissalReason reason)
        {
            Dismissed?.Invoke(this, new ToastDismissedEventArgs(reason));
        }

        internal void OnFailed(Exception error)
        {
            Failed?.Invoke(this, new ToastFailedEventArgs(error));
        }
    }

    /// <summary>
    /// The window that shows one toast.
    /// </summary>
    public sealed class ToastWindow : Form
    {
        readonly ToastNotification notification;
        readonly Timer timer = new Timer();
        bool answered;

        internal ToastWindow(ToastNotification notification, string applicationId)
        {
            this.notification = notification;
            System.Xml.XmlDocument content = notification.Content.Document;
            string[] texts = content.GetElementsByTagName("text").Cast<System.Xml.XmlNode>().Select(n => n.InnerText).ToArray();
            bool longDuration = (content.DocumentElement.GetAttribute("duration") ?? string.Empty) == "long";
            int timeout = int.TryParse(Environment.GetEnvironmentVariable("TOAST_TIMEOUT_MS"), out int ms) ? ms : longDuration ? 25000 : 7000;

            Name = "ToastWindow";
            Text = applicationId;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(360, 100);
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(area.Right - Width - 10, area.Bottom - Height - 10);

            var title = new Label { Text = texts.FirstOrDefault(), Font = new Font(Font, FontStyle.Bold), Dock = DockStyle.Top, AutoSize = false, Height = 24 };
            var message = new Label { Text = string.Join(Environment.NewLine, texts.Skip(1)), Dock = DockStyle.Fill };
            Controls.Add(message);
            Controls.Add(title);
            Click += (s, e) => ClickToast();
            title.Click += (s, e) => ClickToast();
            message.Click += (s, e) => ClickToast();

            timer.Interval = Math.Max(1, timeout);
            timer.Tick += (s, e) => Answer(() => notification.OnDismissed(ToastDismissalReason.TimedOut));
            timer.Start();
        }

        /// <summary>
        /// What a click on the toast does: raises Activated and closes it.
        /// </summary>
        public void ClickToast()
        {
            Answer(notification.OnActivated);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timer.Dispose();
            if (!answered)
            {
                answered = true;
                notification.OnDismissed(ToastDismissalReason.UserCanceled);
            }

            base.OnFormClosed(e);
        }

        void Answer(Action raise)
        {
            if (!answered)
            {
                answered = true;
                timer.Stop();
                raise();
                Close();
            }
        }
    }
}
