using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.UpdatePresentation;
using TELRAVIK.UpdateService.UpdateView;
using TELRAVIK.UpdateService.UpdateView.Dialogs;
using TELRAVIK.UpdateService.Win8Util;

namespace TELRAVIK.UpdateService.Start
{
    /// <summary>
    /// The dialogs and toasts shown at startup, before the main window, and the main window itself.
    /// </summary>
    public class UpdateServiceStarterView : IUpdateServiceStarterView
    {
        private readonly IUpdateServicePresenter presenter;

        public UpdateServiceStarterView(IUpdateServicePresenter presenter)
        {
            this.presenter = presenter;
        }

        /// <summary>
        /// Gets or sets the starter that this view shows the dialogs of.
        /// </summary>
        public IUpdateServiceStarterPresenter Starter { get; set; }

        public void StartUpdateService(ICommandLine line, SingleInstance singleInstance)
        {
            Starter.StartUpdateService(line, singleInstance);
        }

        public void DisplayAnotherInstanceRunningMessage()
        {
            Show("Another instance of the update service is running.");
        }

        public void DisplayNIInstallerRunningMessage()
        {
            Show(ResourceUtils.GetResourceString("NIInstallerRunning"));
        }

        public UpdatesAvailableAction DisplayToast(int newUpdates, int totalUpdates, string customMessage)
        {
            return Toast(!string.IsNullOrEmpty(customMessage) ? customMessage : $"{newUpdates} new updates are available ({totalUpdates} in all). Click here to review them.");
        }

        public UpdatesAvailableAction DisplayToastError(int daysSinceLastSuccess, out bool continueAlerting)
        {
            continueAlerting = true;
            return Toast($"The update service has not been able to check for updates for {daysSinceLastSuccess} days. Click here to open it.");
        }

        public void DisplayUnknownErrorMessage()
        {
            Show("An unknown error occurred. The update service will close.", AstMessageBoxIcon.Error);
        }

        public void DisplayUpdateServiceDisabledMessage()
        {
            Show("Your administrator has disabled the update service.");
        }

        public void DisplayInformationalOnlyMessage()
        {
            Show("Your administrator allows only informational updates: updates are listed but not installed.");
        }

        public void DisplayCriticalOnlyMessage()
        {
            Show("Your administrator allows only critical updates.");
        }

        public void DisplayUacDisabledMessage()
        {
            Show("The update service needs administrator rights to install updates, and they cannot be requested on this computer.");
        }

        public void DisplayMD5NotAllowedMessage()
        {
            Show("This computer does not allow the MD5 checksums that validate downloaded updates, so updates cannot be installed.");
        }

        public DialogResult DisplayResumeSessionMessage(IEnumerable<string> selectedUpdates, DateTime lastUpdated)
        {
            return Show($"Your installation of these updates, last worked on {lastUpdated}, is not finished:\n{string.Join("\n", selectedUpdates)}\n\nResume it?", buttons: AstMessageBoxButtons.YesNo);
        }

        public bool DisplayNewInstallMessage()
        {
            return Show("Check for updates every week?", AstMessageBoxIcon.None, AstMessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        public DialogResult DisplayAskForCredentialsMessage()
        {
            return Show("Your network needs credentials to reach the update server. Enter them?", buttons: AstMessageBoxButtons.OKCancel);
        }

        public void RunMainWindow(RelaunchLocation? location, bool showSplashScreen, OptionsUpdateSearchType initialSearchType, StartupCheckType startupCheckType)
        {
            using (var window = new MainWindow(presenter, location, initialSearchType, startupCheckType))
            {
                // The splash runs on a thread of its own. Under Mono, libgdiplus draws text wrongly (or fails)
                // when two threads draw at once, and the thread that makes the first control receives what the
                // first check posts back: the window is built first, and the splash closed before it shows.
                if (showSplashScreen)
                {
                    FrmSplashScreen.ShowSplashScreen(presenter);
                    Thread.Sleep(1500);
                    FrmSplashScreen.HideSplashScreen();
                    while (Application.OpenForms.OfType<FrmSplashScreen>().Any())
                    {
                        Thread.Sleep(50);
                    }
                }

                Application.Run(window);
            }
        }

        private static DialogResult Show(string text, AstMessageBoxIcon icon = AstMessageBoxIcon.Warning, AstMessageBoxButtons buttons = AstMessageBoxButtons.OK)
        {
            return (DialogResult)AstMessageBox.Show(text, null, icon, buttons, topMost: true, showInTaskbar: true, centerScreen: true);
        }

        /// <summary>
        /// Shows the toast; clicking it opens the window.
        /// </summary>
        private static UpdatesAvailableAction Toast(string message)
        {
            UpdatesAvailableAction action = new UpdatesAvailable().Show(new ResourceUtils().UpdateServiceName, message).Action;
            return action == UpdatesAvailableAction.Open ? UpdatesAvailableAction.OpenUI : action;
        }
    }
}
