/*
 * Declares the main update-service view paired with IUpdateServicePresenter. It covers progress
 * and list panels, user notifications, status labels for each install phase, dialogs that return a
 * DialogResult, and saving and restoring the window layout. ParentView links it to an
 * IMainWindowView.
 */
using TELRAVIK.UpdateService.Common;
using System;

namespace TELRAVIK.UpdateService.UpdatePresentation
{
    public interface IUpdateServiceView
    {
        IUpdateServicePresenter Presenter { get; }

        IMainWindowView ParentView { get; set; }

        /// <summary>
        /// Together with Invoke below, this mirrors Control.InvokeRequired and Control.Invoke. On a
        /// Control, those let code on another thread check whether it needs to marshal a call and
        /// then run it on the control's thread.
        /// </summary>
        bool InvokeRequired
        {
            get;
        }

        UserNotificationType CurrentlyDisplayedUserNotification
        {
            get;
        }
        void DisplayPrivacyPolicy();
        void Close();
        void EnableUIElements(UIElements elements);
        void SetUIEnabled(bool enable);
        void CheckForUpdatesStarted(OptionsUpdateSearchType searchType);
        void HideProgressView();
        void ShowProgressView(bool marquee, bool modal);
        void ShowProgressColumn(bool show);
        void ShowInstallingUpdates();
        void ShowListOfUpdates();
        void HideListOfUpdates();
        void ShowUserNotification();
        void HideUserNotification();
        void UpdateProgressText(ProgressStatus text);
        void SetStatusLabel(int count, ulong size);

        void DisplayHelp(string page);
        void DisplayOptionsDialog();
        /// <summary>
        /// Unlike the parameterless IUpdateServicePresenter.DisplayAboutBox, this needs the caller
        /// to supply the last check date and the last update date.
        /// </summary>
        void DisplayAboutBox(DateTime lastCheckDate, DateTime lastUpdateDate);
        void HideUpdateService();
        void ShowUpdateService();
        void SelectAllCriticalUpdates();
        void SelectNoUpdates();
        void RefreshListOfUpdates(bool displayingAllUpdates, bool preserveCheckedState);
        void ShowSelfUpdateAvailable(bool required, string overrideText = null, string hyperlinkUrl = null);
        void LaunchDriversAndUpdatesWebpage();
        void DisplayConnectionError(ErrorType errorType);
        void RestoreWindowLayout();
        void SaveWindowLayout();
        void SetInstallButtonBehavior(OptionsDownloadMode downloadMode);
        object Invoke(Delegate method);

        System.Windows.Forms.DialogResult ShowCancelConfirmDialog(bool downloading = true);
        
        /// <summary>
        /// Returns the dialog result, and reports remindMe separately through the out parameter.
        /// </summary>
        System.Windows.Forms.DialogResult ShowAvailableUrgentsDialog(out bool remindMe);

        System.Windows.Forms.DialogResult DisplayNIInstallerRunningMessage();
        System.Windows.Forms.DialogResult DisplayRebootMessage();
        System.Windows.Forms.DialogResult ShowStartOverDialog();
        void SetResumeButtonsEnabled(bool enable);
		void SetPauseButtonEnabled(bool enable);
		void ShowDiskSpaceWarningDialog();
        void ShowDuplicateUpdatesDialog(string[] updateNames);
        void ShowFat32WarningDialog(string[] updateNames);

        void SetCurrentProgressForItem(String id, int max, int value);
        /// <summary>
        /// Each of these status setters takes the current and total item counts. The installing one
        /// leaves out the byte size that the others take.
        /// </summary>
        void SetStatusLabelDownloading(int current, int total, ulong sizeTotal);
        void SetStatusLabelValidating(int current, int total, ulong sizeTotal);
        void SetStatusLabelUncompressing(int current, int total, ulong sizeTotal);
        void SetStatusLabelInstalling(int current, int total);
    }
}
