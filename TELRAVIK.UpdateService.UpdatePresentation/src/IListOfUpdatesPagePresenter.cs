/*
 * Declares the presenter for the list-of-updates page. It links two ways: to an
 * IListOfUpdatesPageView, whose Presenter property points back here, and to a parent
 * IUpdateServicePresenter, whose ListOfUpdatesPresenter property refers to this type.
 */
using TELRAVIK.UpdateService.Common;
using System.Collections.Generic;

namespace TELRAVIK.UpdateService.UpdatePresentation
{
    public interface IListOfUpdatesPagePresenter
    {
        bool ListOfUpdatesVisible
        {
            get;
            set;
        }

        IListOfUpdatesPageView View
        {
            get;
            set;
        }

        IUpdateServicePresenter ParentPresenter
        {
            get;
        }

        bool Install(bool resuming);
        void UpdateChecked(ICollection<Update> checkedUpdates);
        void RefreshListOfUpdates(bool processingNonCriticals, bool preserveCheckedState);
        bool AreUpdatesDisplayed();
        void SaveUpdatesList();
        /// <summary>
        /// Returns a bool, and reports separately through the out parameter whether critical
        /// notifications were found.
        /// </summary>
        bool CheckForNotifications(out bool foundCriticalNotifications);
        bool EvaluateNotifications();
        ulong GetTotalSizeOfSelectedUpdates();
        /// <summary>
        /// Like the overload above, but it also reports a count through the out parameter.
        /// </summary>
        ulong GetTotalSizeOfSelectedUpdates(out int count);
        void ShowUpdateServiceUpdateInList();
        void UpdateTotalSizeOfSelectedUpdates();
        IEnumerable<Update> GetCheckedUpdates(bool includeChainedUpdates);
        void UncheckAllUpdates();
        void DisableInstallOptions();
        void EnableInstallOptions();
    }
}
