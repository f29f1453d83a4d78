/*
 * Declares the central presenter of the update service. It holds the engine, the background
 * checker, the main view and the list-of-updates presenter, and it has a method for each user
 * action plus calls for progress, errors and window layout. WorkerSequence calls it to show each
 * worker's progress text, to record a worker's exception, and to show an error when a sequence
 * fails.
 */
using TELRAVIK.UpdateService.Common;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing;
using System;

namespace TELRAVIK.UpdateService.UpdatePresentation
{
    public interface IUpdateServicePresenter
    {
        bool AutoUpdate
        {
            get;
            set;
        }

        /// <summary>
        /// WorkerSequence sets this from a worker's error only while it is still null, and clears
        /// it before a retry. It treats a non-null value with Fatal set as a failed step.
        /// </summary>
        UpdateServiceException Exception
        {
            get;
            set;
        }
        
        string PassThroughArgs { get; }
        bool InstallationStarted { get; }
        IUpdateEngine Engine { get; set; }
        IBackgroundChecker BackgroundChecker { get; }
        IUpdateServiceView View { get; set; }
        IListOfUpdatesPagePresenter ListOfUpdatesPresenter { get; set; }

        void DisplayPrivacyPolicy();
        void EnableUIElements(UIElements elements);
        void HideProgressView();
        void ShowProgressView(bool marquee, bool modal);
        void HideListOfUpdates();
        void ShowUserNotification();
        void HideUserNotification();
        void UpdateProgressText(ProgressStatus text);
        void Close();
        void SetStatusLabel(int updatesCount, ulong updatesSize);
        bool CanGoBack();
        void DisplayOptionsDialog();
        void DisplayAboutBox();
        /// <summary>
        /// Same signature as WorkerSequence.StopWorkers, where passing true stops the sequence
        /// without raising its completed handler.
        /// </summary>
        void StopWorkers(bool expectedCancellation = false);
        void InstallPressed();
        void ResumePressed();
        Task StartOverPressed(CancellationToken cancellationToken);
        void SaveUpdatesPressed();
        void HelpPressed();
        void SelectAllCriticalPressed();
        void SelectNonePressed();
        void PausePressed();
        void InstallUpdates();
        void RefreshVisibleListOfUpdates(bool showHiddenUpdates);
        void RefreshListOfUpdates(bool preserveCheckedState);
        void ShowLoadedUpdates();
        void UpdateUpdateService();
        void Reboot();
        void DisplayError();
        void StartDownloading();
        bool IsDownloading();
        void LaunchDriversAndUpdatesWebpage();
        void SubmitReport(bool asynchronous);
        void AutoDownloadUpdates(System.Collections.Generic.IEnumerable<string> updateIds);
        int ElevateUpdateService(string arguments);
        void GetWindowLayout(out Rectangle bounds, out bool maximized);
        void SetWindowLayout(Rectangle bounds, bool maximized);
        bool BeforeClose();
        void OpenInstallationFolder();
        void ChangeProgressMode(ProgressMode mode);
        void ReportProgress(string itemId, int itemIndex, int totalItemCount, int percentDone);
        void DiscardCurrentState();
        Task CheckForUpdates(CancellationToken cancellationToken);
        /// <summary>
        /// If no startup type is given, StartupCheckType.Automatic is used. The overload above
        /// takes no search type at all.
        /// </summary>
        Task CheckForUpdates(CancellationToken cancellationToken, OptionsUpdateSearchType searchType, 
            StartupCheckType startupType = StartupCheckType.Automatic);
    }
}
