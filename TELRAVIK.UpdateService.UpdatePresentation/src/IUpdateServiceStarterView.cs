/*
 * Declares the view used at startup. It offers message boxes for conditions such as another
 * instance running or UAC being disabled, toasts that return the user's UpdatesAvailableAction, a
 * resume-session prompt, and the call that runs the main window.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.UpdatePresentation
{
    public interface IUpdateServiceStarterView
    {
        void DisplayAnotherInstanceRunningMessage();
        void DisplayNIInstallerRunningMessage();

        UpdatesAvailableAction DisplayToast(int newUpdates, int totalUpdates, string customMessage);

        /// <summary>
        /// Returns the chosen action, and also reports through continueAlerting whether alerting
        /// should go on.
        /// </summary>
        UpdatesAvailableAction DisplayToastError(int daysSinceLastSuccess, out bool continueAlerting);

        void DisplayUnknownErrorMessage();
        void DisplayUpdateServiceDisabledMessage();
        void DisplayInformationalOnlyMessage();
        void DisplayCriticalOnlyMessage();
        void DisplayUacDisabledMessage();
        void DisplayMD5NotAllowedMessage();
        DialogResult DisplayResumeSessionMessage(IEnumerable<string> selectedUpdates, DateTime lastUpdated);

        /// <summary>
        /// Takes a nullable location, matching ICommandLine.RelaunchLocation.
        /// </summary>
        void RunMainWindow(RelaunchLocation? location, bool showSplashScreen, OptionsUpdateSearchType initialSearchType, StartupCheckType startupCheckType);

        /// <summary>
        /// Same signature as IUpdateServiceStarterPresenter.StartUpdateService.
        /// </summary>
        void StartUpdateService(ICommandLine line, SingleInstance singleInstance);
        bool DisplayNewInstallMessage();

        DialogResult DisplayAskForCredentialsMessage();
    }
}
