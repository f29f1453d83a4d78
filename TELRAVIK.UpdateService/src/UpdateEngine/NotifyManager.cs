using System;
using System.Collections.Generic;
using System.Linq;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.UpdateEngine
{
    /// <summary>
    /// Wraps the notification service so that the set of updates reported as available or
    /// installing is kept in step with the local updates list. Notification lookups later search
    /// that same list for causes and resolutions.
    /// </summary>
    public class NotifyManager : INotifyManager
    {
        private INotifyApi notifyApi;
        private IContext context;
        /// <summary>
        /// Holds every update last reported to the service, whether available or installing.
        /// ClearInstallingInfo empties it, and GetRequiredUpdates matches notification requirements
        /// against it.
        /// </summary>
        private List<Update> updates = new List<Update>();

        public NotifyManager(INotifyApi notifyApi, IContext context)
        {
            this.notifyApi = notifyApi;
            this.context = context;
        }

        /// <summary>
        /// Returns the number of discarded notifications
        /// </summary>
        public int DiscardedNotificationCount
        {
            get { return notifyApi.GetDiscardedNotificationCount(); }
        }

        /// <summary>
        /// Submits the report
        /// </summary>
        public void SubmitReport()
        {
            notifyApi.SubmitReport();
        }

        /// <summary>
        /// When installing updates in offline connectivity mode, we need to load the results from phone home using this method.
        /// </summary>
        /// <param name="updateList">The updates we attempted to import and the phone home responses for</param>
        /// <param name="path">The path to the phone home response</param>
        public void LoadNotificationResponse(IEnumerable<Update> updateList, string path)
        {
            // The list is validated before the service is reset, so a bad argument leaves the
            // previous session state untouched.
            RefUtils.Validate(updateList, "updateList");
            // The reset and clear have to come before the updates are registered again. Otherwise
            // entries from an earlier session would stay mixed in with the new ones.
            notifyApi.Reset(WsPhoneHomeSessionOptions.ResetNotification);
            ClearInstallingInfo();
            foreach (Update update in updateList)
            {
                update.SetAvailable(notifyApi);
                this.updates.Add(update);
            }
            // The saved response is loaded only after every update has been marked available, so
            // it is read against the same update set that produced it.
            notifyApi.LoadNotificationResponse(path);
        }

        /// <summary>
        /// Saves the notification response to a file
        /// </summary>
        /// <param name="path">The path of the file to save to</param>
        public void SaveNotificationResponse(string path)
        {
            notifyApi.SaveNotificationResponse(path);
        }

        /// <summary>
        /// Checks the update service web site for notifications for the given updates
        /// </summary>
        /// <param name="updateList">The updates</param>
        /// <param name="cancellationToken">A cancellation token.  The cancellation token is checked every 0.1 seconds for cancellation.</param>
        /// <exception cref="OperationCanceledException">If the operation was cancelled</exception>
        public void CheckForNotifications(IEnumerable<Update> updateList, System.Threading.CancellationToken cancellationToken)
        {
            // A null list does nothing at all. The previous session state and update list stay as
            // they are.
            if (updateList != null)
            {
                // This stays true when the list is empty or holds only nulls. In that case no
                // check is started, but the reset and clear above have already run.
                bool noneCriticalToInstall = true;
                notifyApi.Reset(WsPhoneHomeSessionOptions.ResetNotification);
                ClearInstallingInfo();
                foreach (Update update in updateList)
                {
                    if (update != null)
                    {
                        noneCriticalToInstall = false;
                        update.SetAvailable(notifyApi);
                        updates.Add(update);
                    }
                }
                if (!noneCriticalToInstall)
                {
                    try
                    {
                        notifyApi.StartCheckForNotifications();
                        // The check runs asynchronously in the service and is polled every 100 ms.
                        // For example, a check that takes 2.5 seconds gives about 25 cancellation
                        // checks.
                        while (!notifyApi.IsCheckForNotificationsFinished())
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            UIUtils.ThreadSleep(100);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // The service-side check is cancelled before rethrowing so that no check
                        // is left running after the caller has given up. The update list stays
                        // populated.
                        notifyApi.CancelCheckForNotifications();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list of notifications for a given distribution
        /// </summary>
        /// <param name="id">The id of the distribution</param>
        /// <param name="version">The version of the distribution</param>
        /// <param name="lang">The language for the distribution</param>
        /// <returns>A list of notifications</returns>
        public IEnumerable<Notification> GetNotificationsForDistribution(String id, String version, String lang)
        {
            int messageCount = notifyApi.GetDistributionMessageCount(id, version, lang);
            HashSet<String> seenMessages = new HashSet<String>();
            // Indices can repeat a message id. The set makes sure each notification is built and
            // yielded only once per call.
            for (int i = 0; i < messageCount; i++)
            {
                String messageId = notifyApi.GetDistributionMessageId(i, id, version, lang);
                if (!seenMessages.Contains(messageId))
                {
                    seenMessages.Add(messageId);
                    // The sequence is lazy, so the service is queried only while the caller
                    // enumerates. The result depends on the service state at enumeration time, not
                    // at call time.
                    yield return GetNotificationContent(messageId, id);
                }
            }
        }

        /// <summary>
        /// Returns a list of notifications for a given product
        /// </summary>
        /// <param name="id">The id of the product</param>
        /// <param name="version">The version of the product</param>
        /// <returns>A list of notifications</returns>
        public IEnumerable<Notification> GetNotificationsForProduct(String id, String version)
        {
            int messageCount = notifyApi.GetProductMessageCount(id, version);
            HashSet<String> seenMessages = new HashSet<String>();
            for (int i = 0; i < messageCount; i++)
            {
                String messageId = notifyApi.GetProductMessageId(i, id, version);
                if (!seenMessages.Contains(messageId))
                {
                    seenMessages.Add(messageId);
                    yield return GetNotificationContent(messageId, id);
                }
            }
        }

        Notification GetNotificationContent(String messageId, String componentId)
        {
            Notification notification = new Notification(UpdateNotificationType.Notification, messageId);
            notification.Title = notifyApi.GetMessageTitle(messageId);
            notification.Description = notifyApi.GetMessageBody(messageId);
            notification.Url = notifyApi.GetMessageUrl(messageId);
            notification.Severity = notifyApi.GetMessageSeverity(messageId);

            String targetApp = notifyApi.GetMessageTargetApplication(messageId);
            // Any value not listed here, including null, is treated as targeting components. A new
            // installer name added on the service side therefore falls into Components unless a
            // case is added here.
            switch (targetApp)
            {
                case "METAINSTALLER":
                case "METASUITE":
                case "NIINSTALLER":
                    notification.TargetApplication = NotificationTargetApplication.MetaInstaller;
                    break;
                case "UPDATESERVICE":
                    notification.TargetApplication = NotificationTargetApplication.UpdateService;
                    break;
                default:
                    notification.TargetApplication = NotificationTargetApplication.Components;
                    break;
            }

            int displayNameCount = notifyApi.GetMessageDisplayNameCount(messageId);
            for (int displayNameIndex = 0; displayNameIndex < displayNameCount; displayNameIndex++)
            {
                String name;
                String minVersion;
                String maxVersion;
                String guid;
                NotificationDisplayNameAttributes displayNameAttributes;
                notifyApi.GetMessageDisplayNameInfo(messageId, displayNameIndex, out name, out minVersion, out maxVersion, out guid, out displayNameAttributes);

                var component = new NotificationComponentText
                                {
                                    Name = name.ToString(),
                                    MinVersion = minVersion.ToString(),
                                    MaxVersion = maxVersion.ToString(),
                                    Guid = new AstGuid(guid.ToString()),
                                    Inverted = displayNameAttributes.HasFlag(NotificationDisplayNameAttributes.Inverted),
                                    MatchesConditions = displayNameAttributes.HasFlag(NotificationDisplayNameAttributes.MatchesConditions),
                                };
                // This flags whether the component listed in the message is the same one whose
                // notifications were requested, given as componentId.
                component.MatchesParentUpdate = component.HasComponentId(new AstGuid(componentId));
                notification.Components.Add(component);
            }

            // Causes and resolves can only be filled in after updates have been registered through
            // one of the Set or Check methods. With an empty list they stay empty.
            if (this.updates != null && this.updates.Count > 0)
            {
                GetRequiredUpdates(messageId, this.updates, ref notification);
            }

            if (TemplateTextGeneration.GetNotificationTitleTemplate(notification) == TemplateTextGeneration.NotificationTitleTemplate.LVDriver)
            {
                Int32 installedDriverSupported;
                Int32 suggestReinstall;
                Int32 removingSupport;
                String lvProductIdList;
                Int32 lvProductIdCount;

                notifyApi.GetMessageLvDriverTemplateInfo(messageId,
                                                         out installedDriverSupported,
                                                         out suggestReinstall,
                                                         out removingSupport,
                                                         out lvProductIdList,
                                                         out lvProductIdCount);

                // A count of zero means the template data is unusable. The flag lets the caller
                // handle the error instead of showing an empty driver list.
                if (lvProductIdCount != 0)
                {
                    notification.LVDriverTemplateInfo.InstalledDriverSupported = installedDriverSupported != 0;
                    notification.LVDriverTemplateInfo.SuggestReinstall = suggestReinstall != 0;
                    notification.LVDriverTemplateInfo.RemovingSupport = removingSupport != 0;

                    // Ids are separated by ';', and empty entries are dropped. For example,
                    // "a;;b;" gives two ids.
                    lvProductIdList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(l => new AstGuid(l)).ToList().ForEach(l =>
                    {
                        notification.LVDriverTemplateInfo.LVProductId.Add(l);
                    });
                }
                else
                {
                    notification.LVDriverTemplateInfo.TemplateInfoError = true;
                }
            }

            return notification;
        }

        /// <summary>
        /// Any UpdateServiceException is logged and swallowed. The notification is still returned,
        /// but causes and resolves may be filled only in part.
        /// </summary>
        private void GetRequiredUpdates(String messageId, IEnumerable<Update> allUpdates, ref Notification notification)
        {
            ICollection<Update> causes = notification.Causes;
            ICollection<Update> resolves = notification.Resolves;
            try
            {
                int distReqCount = notifyApi.GetDistributionRequiredCount(messageId);
                for (int distReqIndex = 0; distReqIndex < distReqCount; distReqIndex++)
                {
                    String machineType;
                    String minVersion;
                    String maxVersion;
                    InstallerRequirement installerReq;
                    InstallStatus installStatus;
                    // The service returns the maximum version before the minimum one. The order of
                    // the out arguments here matches that, so they must not be swapped.
                    notifyApi.GetDistributionRequired(messageId, distReqIndex, out machineType, out maxVersion, out minVersion, out installerReq, out installStatus);

                    var componentIdentifier = new UpdateComponentIdentifier(
                        UpdateComponentIdentifier.UpdateComponentType.Distribution,
                        machineType,
                        maxVersion,
                        minVersion);
                    // One update can match several requirements, and nothing removes duplicates.
                    // The same update can be added to causes or resolves more than once.
                    foreach (Update update in allUpdates)
                    {
                        if (update.Matches(componentIdentifier))
                        {
                            // For distributions, any requirement type other than Requires or
                            // Resolves is ignored.
                            if (installerReq.Equals(InstallerRequirement.Requires))
                            {
                                causes.Add(update);
                            }
                            else if (installerReq.Equals(InstallerRequirement.Resolves))
                            {
                                resolves.Add(update);
                            }
                        }
                    }
                }

                int prodReqCount = notifyApi.GetProductRequiredCount(messageId);
                for (int prodReqIndex = 0; prodReqIndex < prodReqCount; prodReqIndex++)
                {
                    String machineType;
                    String versionInstalled;
                    InstallerRequirement installerReq;
                    InstallStatus installStatus;
                    notifyApi.GetProductRequired(messageId, prodReqIndex, out machineType, out versionInstalled, out installerReq, out installStatus);

                    var componentIdentifier = new UpdateComponentIdentifier(
                        UpdateComponentIdentifier.UpdateComponentType.Product,
                        machineType,
                        versionInstalled);
                    foreach (Update update in allUpdates)
                    {
                        if (update.Matches(componentIdentifier))
                        {
                            if (installerReq.Equals(InstallerRequirement.Requires))
                            {
                                causes.Add(update);
                            }
                            else
                            {
                                resolves.Add(update);
                            }
                        }
                    }
                }
            }
            catch (UpdateServiceException ex)
            {
                // Log the error and continue
                context.Report.LogError(ErrorCode.GetRequiredUpductsFailure, "NotifyApi::GetRequiredUpdates", false, ex, "Failed to get the required updates for a condition");
            }
        }

        /// <summary>
        /// We need to notify phone home about whatever updates we are installing. One the 
        /// updates are installed, then call this method to clear out what updates we are installing.
        /// </summary>
        public void ClearInstallingInfo()
        {
            // The local list and the service-side installing state are cleared together so that
            // they stay consistent.
            updates.Clear();
            this.notifyApi.ClearInstallingInfo();
        }

        /// <summary>
        /// In order for notifications to function correctly, phone home must be made aware of what updates are being install before we perform the actual install.
        /// updateList is the updates we are installing via the separate install calls for the updates we are installing.
        /// </summary>
        /// <param name="updateList">The updates</param>
        public void SetInstallingUpdates(IEnumerable<Update> updateList)
        {
            if (updateList == null)
            {
                return;
            }
            foreach (Update update in updateList)
            {
                SetInstallingUpdate(update);
            }
        }

        /// <summary>
        /// In order for notifications to function correctly, phone home must be made aware of what updates are being installed before we perform the actual install.
        /// update is the update we are installing via the separate install calls for the updates we are installing.
        /// </summary>
        /// <param name="update">The update</param>
        public void SetInstallingUpdate(Update update)
        {
            if (update != null)
            {
                update.SetInstalling(notifyApi);
                // Nothing is deduplicated here. Registering the same update twice gives two
                // entries in the list.
                updates.Add(update);
            }
        }

        /// <summary>
        /// In order for notifications to function correctly, phone home must be made aware of what updates are available.
        /// updateList is the updates that are available.
        /// </summary>
        /// <param name="updateList">The updates</param>
        public void SetAvailableUpdates(IEnumerable<Update> updateList)
        {
            if (updateList == null)
            { return; }
            foreach (Update update in updateList)
            { SetAvailableUpdate(update); }
        }

        /// <summary>
        /// In order for notifications to function correctly, phone home must be made aware of what updates are available.
        /// update is the update that is available.
        /// </summary>
        /// <param name="update">The update</param>
        public void SetAvailableUpdate(Update update)
        {
            if (update != null)
            { update.SetAvailable(notifyApi); updates.Add(update); }
        }

        /// <summary>
        /// Resets the conditions of the notification manager.
        /// </summary>
        /// <param name="options">The phone home session options to be reset for the next session.</param>
        public void ResetConditions(WsPhoneHomeSessionOptions options)
        { notifyApi.ResetConditions(options); }
    }
}
