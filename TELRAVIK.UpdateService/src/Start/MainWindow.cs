using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.UpdatePresentation;
using TELRAVIK.UpdateService.UpdateView;

namespace TELRAVIK.UpdateService.Start
{
    /// <summary>
    /// The main window: hosts the update service window, checks when first shown and asks the presenter before
    /// closing.
    /// </summary>
    public class MainWindow : Form, IMainWindowView
    {
        private readonly IUpdateServicePresenter presenter;
        private readonly UpdateServiceWindow window;
        private readonly StartupCheckType startupCheckType;
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        /// <summary>
        /// It is not readonly because SetLaunchLocation can replace it. OnShown reads the value
        /// current at that time.
        /// </summary>
        private RelaunchLocation? location;

        public MainWindow(IUpdateServicePresenter presenter, RelaunchLocation? location, OptionsUpdateSearchType initialSearchType, StartupCheckType startupCheckType)
        {
            this.presenter = presenter;
            this.location = location;
            this.startupCheckType = startupCheckType;
            InitialSearchType = initialSearchType;
            Text = new ResourceUtils().UpdateServiceName;
            window = new UpdateServiceWindow(presenter) { Dock = DockStyle.Fill, ParentView = this };
            Controls.Add(window);
            window.RestoreWindowLayout();
        }

        public event EventHandler RefreshRequested;

        public OptionsUpdateSearchType InitialSearchType { get; set; }

        public void SetLaunchLocation(RelaunchLocation location)
        {
            this.location = location;
        }

        public void RestoreWindowLayout()
        {
            presenter.GetWindowLayout(out Rectangle bounds, out bool maximized);
            StartPosition = FormStartPosition.Manual;
            Bounds = bounds;
            WindowState = maximized ? FormWindowState.Maximized : FormWindowState.Normal;
        }

        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The splash is hidden before the check starts, so it never stays up during the check.
            FrmSplashScreen.HideSplashScreen();
            await presenter.CheckForUpdates(cancellation.Token, InitialSearchType, startupCheckType);
            // The options dialog opens only after the first check has finished.
            if (location == RelaunchLocation.OptionsDialog)
            {
                presenter.DisplayOptionsDialog();
            }

            if (presenter.AutoUpdate)
            {
                // Cleared before InstallPressed so the automatic install happens only once.
                presenter.AutoUpdate = false;
                presenter.InstallPressed();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!presenter.BeforeClose())
            {
                e.Cancel = true;
            }
            else
            {
                // The layout is saved only when the presenter lets the close go ahead.
                window.SaveWindowLayout();
            }

            base.OnFormClosing(e);
        }
    }
}
