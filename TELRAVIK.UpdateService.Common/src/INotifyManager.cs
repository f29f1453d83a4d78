using System.Collections.Generic;
using System.Threading;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Interface for handling Notifications
    /// </summary>
    public interface INotifyManager
    {
        /// <summary>
        /// Submits a combined list of updates to be checked for notifications.
        /// </summary>
        /// <param name="updateList">List of notifications to be downloaded from the server.</param>
        /// <param name="cancellationToken">Cancellation token used to stop notification check early.</param>
        void CheckForNotifications(IEnumerable<Update> updateList, CancellationToken cancellationToken);

        /// <summary>
        /// Retrieves custom notifications for a given update
        /// </summary>
        /// <param name="id">Id of the update</param>
        /// <param name="version">Version of the update</param>
        /// <param name="lang">Language for the update, if applicable</param>
        /// <returns>List of all notifications applicable for a given product</returns>
        IEnumerable<Notification> GetNotificationsForDistribution(string id, string version, string lang);

        /// <summary>
        /// Retrieves custom notifications for a given update
        /// </summary>
        /// <param name="id">Id of the update</param>
        /// <param name="version">Version of the update</param>
        /// <returns>List of all notifications applicable for a given product</returns>
        IEnumerable<Notification> GetNotificationsForProduct(string id, string version);

        /// <summary>
        /// Count of notifications that were discarded
        /// </summary>
        int DiscardedNotificationCount { get; }

        /// <summary>
        /// Submits all updates to server for notification, and prepares internal notification engine.
        /// </summary>
        void SubmitReport();

        /// <summary>
        /// Load the previous state of the notification engine from file.
        /// </summary>
        /// <param name="updateList">List of the updates the loaded response applies to.</param>
        /// <param name="path">The path to load from.</param>
        void LoadNotificationResponse(IEnumerable<Update> updateList, string path);

        /// <summary>
        /// Save the current state of the notification engine to file.
        /// </summary>
        /// <param name="path">The path to save to file.</param>
        void SaveNotificationResponse(string path);

        /// <summary>
        /// Notification will no longer monitor what is being installed.
        /// </summary>
        /// <remarks>
        /// Call SubmitReport() if you want to check notifications without specifying an install.
        /// Otherwise nothing will be checked since we have nothing to check...
        /// </remarks>
        void ClearInstallingInfo();

        /// <summary>
        /// Resets the engine and states of conditions after a session has been downloaded, which validates a
        /// resumed session and possibly with a different set of conditions.
        /// </summary>
        /// <param name="options">Used to tell whether the user wants to get notifications that do not have
        /// associated conditions, or need to be evaluated regardless of results</param>
        void ResetConditions(WsPhoneHomeSessionOptions options);

        /// <summary>
        /// Tells Notification Manager we are currently installing these. Used to tell Notification Core of
        /// the patches to test validity of selected installation.
        /// </summary>
        /// <param name="updateList">List of the updates currently installing.</param>
        void SetInstallingUpdates(IEnumerable<Update> updateList);

        /// <summary>
        /// Tells Notification Manager we are currently installing this. Used to tell Notification Core of
        /// the patches to test validity of selected installation.
        /// </summary>
        /// <param name="update">The update currently installing.</param>
        void SetInstallingUpdate(Update update);

        /// <summary>
        /// Tells Notification Manager we are currently supporting these. Used to tell Notification Core of
        /// the patches to test validity of the current system.
        /// </summary>
        /// <param name="updateList">List of the updates currently installed.</param>
        void SetAvailableUpdates(IEnumerable<Update> updateList);

        /// <summary>
        /// Tells Notification Manager we are currently supporting this. Used to tell Notification Core of the
        /// patches to test validity of the current system.
        /// </summary>
        /// <param name="update">The update currently installed.</param>
        void SetAvailableUpdate(Update update);
    }
}
