/*
 * Declares the list-of-updates view, with members to clear the list, add updates or empty severity
 * groups, attach a warning to a single update, and read back which updates are checked. Its
 * Presenter property links back to IListOfUpdatesPagePresenter. GetCheckedUpdates,
 * UncheckAllUpdates, DisableInstallOptions and EnableInstallOptions have the same names and
 * signatures on that presenter.
 */
using TELRAVIK.UpdateService.Common;
using System;
using System.Collections.Generic;

namespace TELRAVIK.UpdateService.UpdatePresentation
{
    public interface IListOfUpdatesPageView
    {
        IListOfUpdatesPagePresenter Presenter
        {
            get;
            set;
        }

        bool DisplayingInstallingUpdates
        {
            get;
        }
    
        bool ListOfUpdatesVisible
        {
            get;
            set;
        }

        bool ShowingAllUpdates
        {
            get;
            set;
        }

        void Clear();
        /// <summary>
        /// updateChecked and canHide are the same kinds of answer that
        /// UpdateSeverityBehavior.CheckedByDefault and CanHide give for an update. By that logic an
        /// urgent update cannot be hidden.
        /// </summary>
        void AddUpdate(Update update, bool updateChecked, bool canHide);
        /// <summary>
        /// Takes a severity rather than an update, so a group can appear with no updates in it.
        /// UpdateSeverityBehavior.GetSeverityForGrouping folds Urgent into Critical.
        /// </summary>
        void AddEmptyGroup(UpdateSeverity severity, PlaceholderGroupStatus status);
        IEnumerable<Update> GetCheckedUpdates(bool includeChainedUpdates);
        bool IsAnyUpdateChecked();
        void UncheckAllUpdates();
        bool DisplayWarningMessages(IEnumerable<Notification> enumerable);
        void SelectAllCritical();
        void SelectNone();
        void SaveUpdateList(IEnumerable<Update> updates);
        void AddSspNotFoundWarningToUpdate(Update update);
        void AddSspExpiredWarningToUpdate(Update update, DateTime sspExpiration);
        void AddSspUndeterminedWarningToUpdate(Update update);
        void AddIERequiredWarningToUpdate(Update update);
        void AddFat32WarningToUpdate(Update update);
        void AddInformationOnlyWarningToUpdate(Update update);
        void AddDisabledRequirementWarningToUpdate(Update update, string requirementName);
        void AddPackageManagerWarningToUpdate(Update update);
        void AddCannotBeSavedWarningToUpdate(Update update);
        void DisableIncludedUpdates();
        void DisableDuplicateUpdates();
        void DisplayNoUpdatesAvailable();
        void DisplayView(bool showList, bool showInfo);
        void EnforceRequiredUpdates(ICollection<Update> updates);
        bool DisplayNewNotificationsMessage(bool critical, OptionsDownloadMode downloadMode);
        void StartUpdate();
        void EndUpdate(bool installing);
        bool RefreshShownUpdates();
        void DisplayHiddenUpdateCount(int hiddenCount);
        void BringIncompatibilitiesToTop();
        void DisableInstallOptions();
        void EnableInstallOptions();
    }
}
