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
            // Starter must be set before this call, or it is null here.
            Starter.StartUpdateService(line, singleInstance);
        }

        public void DisplayAnotherInstanceRunningMessage()
        {
            Show(ResourceUtils.GetResourceString("AnotherInstanceRunning"));
        }

        public void DisplayNIInstallerRunningMessage()
        {
            Show(ResourceUtils.GetResourceString("NIInstallerRunning"));
        }

        public UpdatesAvailableAction DisplayToast(int newUpdates, int totalUpdates, string customMessage)
        {
            // A non-empty custom message replaces the counted text.
            return Toast(!string.IsNullOrEmpty(customMessage) ? customMessage : StringUtils.FormatLocal(ResourceUtils.GetResourceString("ToastMessage"), newUpdates, totalUpdates));
        }

        public UpdatesAvailableAction DisplayToastError(int daysSinceLastSuccess, out bool continueAlerting)
        {
            // Always true, so error toasts keep being shown.
            continueAlerting = true;
            return Toast(StringUtils.FormatLocal(ResourceUtils.GetResourceString("ToastErrorMessage"), daysSinceLastSuccess));
        }

        public void DisplayUnknownErrorMessage()
        {
            Show(ResourceUtils.GetResourceString("UnknownErrorMessage"), AstMessageBoxIcon.Error);
        }

        public void DisplayUpdateServiceDisabledMessage()
        {
            Show(ResourceUtils.GetResourceString("UpdateServiceDisabledMessage"));
        }

        public void DisplayInformationalOnlyMessage()
        {
            Show(ResourceUtils.GetResourceString("InformationalOnlyMessage"));
        }

        public void DisplayCriticalOnlyMessage()
        {
            Show(ResourceUtils.GetResourceString("CriticalOnlyMessage"));
        }

        public void DisplayUacDisabledMessage()
        {
            Show(ResourceUtils.GetResourceString("UacDisabledMessage"));
        }

        public void DisplayMD5NotAllowedMessage()
        {
            Show(ResourceUtils.GetResourceString("MD5NotAllowedMessage"));
        }

        public DialogResult DisplayResumeSessionMessage(IEnumerable<string> selectedUpdates, DateTime lastUpdated)
        {
            // The selected updates are listed one per line.
            return Show(StringUtils.FormatLocal(ResourceUtils.GetResourceString("ResumeSessionMessage"), lastUpdated, string.Join("\n", selectedUpdates)), buttons: AstMessageBoxButtons.YesNo);
        }

        public bool DisplayNewInstallMessage()
        {
            // Only Yes gives true; any other result counts as no.
            return Show(ResourceUtils.GetResourceString("NewInstallMessage"), AstMessageBoxIcon.None, AstMessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        public DialogResult DisplayAskForCredentialsMessage()
        {
            return Show(ResourceUtils.GetResourceString("AskForCredentialsMessage"), buttons: AstMessageBoxButtons.OKCancel);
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
                    // Keeps the splash visible for at least 1.5 seconds.
                    Thread.Sleep(1500);
                    FrmSplashScreen.HideSplashScreen();
                    // HideSplashScreen can return before the splash's own thread has closed it.
                    // Polling every 50 ms waits until the splash has left OpenForms.
                    while (Application.OpenForms.OfType<FrmSplashScreen>().Any())
                    {
                        Thread.Sleep(50);
                    }
                }

                // Blocks until the window closes; the using block then disposes it.
                Application.Run(window);
            }
        }

        private static DialogResult Show(string text, AstMessageBoxIcon icon = AstMessageBoxIcon.Warning, AstMessageBoxButtons buttons = AstMessageBoxButtons.OK)
        {
            // These messages come before any main window exists, so they are made topmost,
            // centered and shown in the taskbar so the user sees them.
            return (DialogResult)AstMessageBox.Show(text, null, icon, buttons, topMost: true, showInTaskbar: true, centerScreen: true);
        }

        /// <summary>
        /// Shows the toast; clicking it opens the window.
        /// </summary>
        private static UpdatesAvailableAction Toast(string message)
        {
            UpdatesAvailableAction action = new UpdatesAvailable().Show(new ResourceUtils().UpdateServiceName, message).Action;
            // Open is mapped to OpenUI; every other action passes through unchanged.
            return action == UpdatesAvailableAction.Open ? UpdatesAvailableAction.OpenUI : action;
        }
    }
}
