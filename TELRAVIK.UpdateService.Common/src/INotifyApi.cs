using System;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Install state of a product or distribution that a notification requires. The "Or" members
    /// are combined states; they are distinct values, not flags, so test for them with equality
    /// rather than bitwise checks.
    /// </summary>
    public enum InstallStatus
    {
        /// <summary>
        /// The component is part of the current install.
        /// </summary>
        Installing = 0,
        /// <summary>
        /// The component is already on the machine.
        /// </summary>
        Installed = 1,
        /// <summary>
        /// Matches either Installing or Installed.
        /// </summary>
        InstalledOrInstalling = 2,
        /// <summary>
        /// The component is not part of the current install.
        /// </summary>
        NotInstalling = 3,
        /// <summary>
        /// The component is not on the machine.
        /// </summary>
        NotInstalled = 4,
        /// <summary>
        /// Matches neither installed nor installing.
        /// </summary>
        NotInstalledOrInstalling = 5,
        /// <summary>
        /// The component has been reported as available.
        /// </summary>
        Available = 6,
        /// <summary>
        /// Matches either Installed or Available.
        /// </summary>
        InstalledOrAvailable = 7,
        Finished = 8,
    }

    /// <summary>
    /// What a notification demands of a required component. Disallowed means the component must be
    /// absent.
    /// </summary>
    public enum InstallerRequirement
    {
        /// <summary>
        /// Zero is NotRequired, so an unset value imposes no demand.
        /// </summary>
        NotRequired = 0,
        /// <summary>
        /// The component must be installed.
        /// </summary>
        Required = 1,
        /// <summary>
        /// The component must not be installed.
        /// </summary>
        Disallowed = 2,
        Installed = 3,
        NoProductRequirements = 4,
        NotInstalled = 5,
        Requires = 6,
        Resolves = 7,
    }

    /// <summary>
    /// Bit flags returned by GetMessageDisplayNameInfo; combine and test them bitwise.
    /// </summary>
    [Flags]
    public enum NotificationDisplayNameAttributes
    {
        /// <summary>
        /// No attributes are set.
        /// </summary>
        None = 0,
        /// <summary>
        /// The verMin/verMax range is inverted, meaning it matches versions outside the range.
        /// </summary>
        InvertedRange = 1,
        /// <summary>
        /// Lies in a separate bit (0x1000) from InvertedRange (1), so both can be set at once, for
        /// example 0x1001.
        /// </summary>
        MatchesConditions = 0x1000,
        Inverted = 0x2000,
    }

    /// <summary>
    /// Severity of a notification message as returned by GetMessageSeverity. These values are not
    /// ordered by urgency: UrgentUpdate (7) is greater than Fatal (3), so do not compare them
    /// numerically.
    /// </summary>
    public enum NotificationSeverity
    {
        /// <summary>
        /// Zero is Alert, so an unset severity reads as Alert.
        /// </summary>
        Alert = 0,
        /// <summary>
        /// Warning severity.
        /// </summary>
        Warning = 1,
        /// <summary>
        /// Critical severity.
        /// </summary>
        Critical = 2,
        /// <summary>
        /// Fatal severity.
        /// </summary>
        Fatal = 3,
        /// <summary>
        /// Upgrade severity.
        /// </summary>
        Upgrade = 4,
        /// <summary>
        /// ServicePack severity.
        /// </summary>
        ServicePack = 5,
        /// <summary>
        /// SspRequired severity.
        /// </summary>
        SspRequired = 6,
        /// <summary>
        /// UrgentUpdate severity; see the enum comment about numeric comparison.
        /// </summary>
        UrgentUpdate = 7,
        Info = 8,
        Information = 9,
        Low = 10,
        Verbose = 11,
    }

    /// <summary>
    /// Application a notification message is aimed at.
    /// </summary>
    public enum NotificationTargetApplication
    {
        /// <summary>
        /// Zero is Unknown, used when the target could not be matched.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// NIInstaller target application.
        /// </summary>
        NIInstaller = 1,
        /// <summary>
        /// UpdateService target application.
        /// </summary>
        UpdateService = 2,
        Components = 3,
        Inhibitor = 4,
        LabVIEW = UpdateService,
        MetaInstaller = 6,
    }

    /// <summary>
    /// Return codes of the notification API. The value 2 is unused, so do not renumber the members
    /// that follow it.
    /// </summary>
    public enum NotifyReturnCode
    {
        /// <summary>
        /// The call succeeded.
        /// </summary>
        Success = 0,
        /// <summary>
        /// A check is still running.
        /// </summary>
        Checking = 1,
        /// <summary>
        /// The server could not be reached.
        /// </summary>
        ConnectionError = 3,
        /// <summary>
        /// The server returned an error.
        /// </summary>
        ServerError = 4,
        /// <summary>
        /// Any other failure.
        /// </summary>
        UnknownError = 5,
        FailConCx = 6,
        FailNetCx = 7,
        FailOther = 8,
        Finished = 9,
        Pending = 10,
    }

    /// <summary>
    /// Abstracts the NotificationCore native API
    /// </summary>
    public interface INotifyApi : IDisposable
    {
        /// <summary>
        /// Clears the internal state and loads it with the new options
        /// </summary>
        /// <param name="options">Options for the phone home session</param>
        void Reset(WsPhoneHomeSessionOptions options);

        /// <summary>
        /// AKA "Perform Notifications Check"
        /// </summary>
        void SubmitReport();

        /// <summary>
        /// Loads notification results from file
        /// </summary>
        /// <param name="path">Path to load the notification response XML file from</param>
        void LoadNotificationResponse(string path);

        /// <summary>
        /// Saves notification results to file
        /// </summary>
        /// <param name="path">Path to save the notification response XML file from</param>
        void SaveNotificationResponse(string path);

        /// <summary>
        /// Used to indicate that the user has requested an increased sequence of events. Requesting the installation of a
        /// TELRAVIK SW product or suite will cause the Notification Core Engine to request that they be downloaded and
        /// installed. These preliminary results will need to be analyzed by the Rules Engine before being output to the user.
        /// </summary>
        /// <param name="id">Product GUID</param>
        /// <param name="version">Version number of the component selected for installation.</param>
        void SetInstallingProduct(string id, string version);

        /// <summary>
        /// Used to indicate that the user has requested an increased sequence of events. Requesting the installation of a
        /// TELRAVIK SW product or suite will cause the Notification Core Engine to request that they be downloaded and
        /// installed. These preliminary results will need to be analyzed by the Rules Engine before being output to the user.
        /// </summary>
        /// <param name="id">Distribution GUID</param>
        /// <param name="version">Version number of the component selected for installation.</param>
        /// <param name="lang">A valid installer (ex. NI_LANG_ENGLISH) language code</param>
        void SetInstallingDistribution(string id, string version, string lang);

        /// <summary>
        /// Tells Notification Manager we are currently supporting this. Used to tell Rules Engine of an existing component
        /// to test validity of selected installation.
        /// </summary>
        /// <param name="id">Product GUID</param>
        /// <param name="version">Version number of the component currently supported.</param>
        void SetAvailableProduct(string id, string version);

        /// <summary>
        /// Tells Notification Manager we are currently supporting this. Used to tell Rules Engine of an existing component
        /// to test validity of selected installation.
        /// </summary>
        /// <param name="id">Distribution GUID</param>
        /// <param name="version">Version number of the component currently supported.</param>
        /// <param name="lang">A valid installer (ex. NI_LANG_ENGLISH) language code</param>
        void SetAvailableDistribution(string id, string version, string lang);

        /// <summary>
        /// Gets the number of messages that the notification phone home response contains for a particular distribution.
        /// </summary>
        /// <param name="id">Distribution GUID</param>
        /// <param name="version">Version number of the component currently supported.</param>
        /// <param name="lang">A valid installer (ex. NI_LANG_ENGLISH) language code</param>
        /// <returns>Number of messages</returns>
        int GetDistributionMessageCount(string id, string version, string lang);

        /// <summary>
        /// Gets the number of messages that the notification phone home response contains for a particular product.
        /// </summary>
        /// <param name="id">Product GUID</param>
        /// <param name="version">Version number of the component currently supported.</param>
        /// <returns>Number of messages</returns>
        int GetProductMessageCount(string id, string version);

        /// <summary>
        /// Gets a message ID from the notification phone home response for a particular distribution.
        /// </summary>
        /// <param name="index">Index of the message between 0 and GetDistributionMessageCount() - 1</param>
        /// <param name="id">Distribution GUID</param>
        /// <param name="version">Version number of the component currently supported.</param>
        /// <param name="lang">A valid installer (ex. NI_LANG_ENGLISH) language code</param>
        /// <returns>Message ID</returns>
        string GetDistributionMessageId(int index, string id, string version, string lang);

        /// <summary>
        /// Gets a message ID from the notification phone home response for a particular product.
        /// </summary>
        /// <param name="index">Index of the message between 0 and GetProductMessageCount() - 1</param>
        /// <param name="id">Product GUID</param>
        /// <param name="version">Version number of the component currently supported.</param>
        /// <returns>Message ID</returns>
        string GetProductMessageId(int index, string id, string version);

        /// <summary>
        /// Gets a message's title
        /// </summary>
        string GetMessageTitle(string messageId);

        /// <summary>
        /// Gets a message's body
        /// </summary>
        string GetMessageBody(string messageId);

        /// <summary>
        /// Gets a message's URL
        /// </summary>
        string GetMessageUrl(string messageId);

        /// <summary>
        /// Gets a message's severity
        /// </summary>
        NotificationSeverity GetMessageSeverity(string messageId);

        /// <summary>
        /// Gets a message's target application
        /// </summary>
        string GetMessageTargetApplication(string messageId);

        /// <summary>
        /// Gets the number of display names a message contains.
        /// </summary>
        int GetMessageDisplayNameCount(string messageId);

        /// <summary>
        /// Gets the message display name info
        /// </summary>
        /// <param name="messageId">Message ID</param>
        /// <param name="index">Index of the display name</param>
        /// <param name="name">Filled out name of the message, or none</param>
        /// <param name="verMin">Version minimum of the message, or none</param>
        /// <param name="verMax">Version maximum of the message, or none</param>
        /// <param name="attributes">Message attributes</param>
        void GetMessageDisplayNameInfo(string messageId, int index, out string name, out string verMin,
            out string verMax, out string guid, out NotificationDisplayNameAttributes attributes);

        /// <summary>
        /// Gets a LabVIEW driver template info
        /// </summary>
        /// <param name="messageId">Message ID</param>
        void GetMessageLvDriverTemplateInfo(string messageId, out int installedDriverSupported, out int suggestReinstall, out int removingSupport, out string lvProductId, out int success);

        /// <summary>
        /// Gets the number of products a message requires.
        /// </summary>
        int GetProductRequiredCount(string messageId);

        /// <summary>
        /// Gets the info for a required product.
        /// </summary>
        void GetProductRequired(string messageId, int index, out string product, out string version,
            out InstallerRequirement requireInstall, out InstallStatus status);

        /// <summary>
        /// Gets the number of distributions a message requires.
        /// </summary>
        int GetDistributionRequiredCount(string messageId);

        /// <summary>
        /// Gets the info for a required distribution.
        /// </summary>
        void GetDistributionRequired(string messageId, int index, out string distGuid, out string version, out string distLang,
            out InstallerRequirement requireInstall, out InstallStatus status);

        /// <summary>
        /// Starts the asynchronous check for notifications.
        /// </summary>
        void StartCheckForNotifications();

        /// <summary>
        /// Tells whether the notification check has completed
        /// </summary>
        /// <returns>Whether a notification check has concluded</returns>
        bool IsCheckForNotificationsFinished();

        /// <summary>
        /// Cancels the "Check for Notifications" process.
        /// </summary>
        void CancelCheckForNotifications();

        /// <summary>
        /// Use this function to tell the notification core that updates previously indicated as
        /// either installing or available are no longer being considered by the user for installation
        /// and the notification core can discard these components from the notification checking process.
        /// </summary>
        void ClearInstallingInfo();

        /// <summary>
        /// Gets the number of discarded notification (for out of date OS, etc)
        /// </summary>
        /// <returns>The number of discarded notification</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Should be a function because the underlying API call is too")]
        int GetDiscardedNotificationCount();

        /// <summary>
        /// Clears the internal state and loads it with the new options, and includes the conditions
        /// </summary>
        /// <param name="options">Options for the phone home session</param>
        void ResetConditions(WsPhoneHomeSessionOptions options);
    }
}
