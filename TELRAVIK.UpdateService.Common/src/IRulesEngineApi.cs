using System;
using System.Collections.Generic;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Return codes of the rules engine API. Values 2 to 4 are unused; UnknownError is 5, matching
    /// NotifyReturnCode.UnknownError.
    /// </summary>
    public enum RulesEngineReturnCode
    {
        /// <summary>
        /// The call succeeded.
        /// </summary>
        Success = 0,
        /// <summary>
        /// The rule or condition XML was invalid.
        /// </summary>
        XmlError = 1,
        /// <summary>
        /// Any other failure.
        /// </summary>
        UnknownError = 5
    }

    /// <summary>
    /// Abstracts the RulesEngine native API
    /// </summary>
    public interface IRulesEngineApi : IDisposable
    {
        /// <summary>
        /// Clears the internal state
        /// </summary>
        void Reset();

        /// <summary>
        /// Used to indicate that the user has requested an increased sequence of events. Requesting the installation of a
        /// TELRAVIK SW product or suite will cause the Rules Engine to request that they be downloaded and
        /// installed. These results will be used by the Rules Engine to determine what effects, if any, the install will cause.
        /// </summary>
        /// <param name="id">Product GUID</param>
        /// <param name="version">Version number of the component selected for installation.</param>
        void SetInstallingProduct(string id, string version);

        /// <summary>
        /// Used to indicate that the user has requested an increased sequence of events. Requesting the installation of a
        /// TELRAVIK SW product or suite will cause the Rules Engine to request that they be downloaded and
        /// installed. These results will be used by the Rules Engine to determine what effects, if any, the install will cause.
        /// </summary>
        /// <param name="id">Distribution GUID</param>
        /// <param name="version">Version number of the component selected for installation.</param>
        /// <param name="lang">A valid installer (ex. NI_LANG_ENGLISH) language code</param>
        void SetInstallingDistribution(string id, string version, string lang);

        /// <summary>
        /// Used to indicate that the user has requested an increased sequence of events. Sets the TELRAVIK System Package
        /// that is going to be installing.
        /// </summary>
        /// <param name="name">TELRAVIK-Package name</param>
        /// <param name="version">Version number of the component selected for installation.</param>
        void SetInstallingPackage(string name, string version);

        /// <summary>
        /// Tells Update Service we are currently supporting this. Used to tell Rules Engine of an existing component
        /// to test validity of selected installation.
        /// </summary>
        /// <param name="id">Product GUID</param>
        /// <param name="version">Version number of the component currently supported.</param>
        void SetAvailableProduct(string id, string version);

        /// <summary>
        /// Tells Update Service we are currently supporting this. Used to tell Rules Engine of an existing component
        /// to test validity of selected installation.
        /// </summary>
        /// <param name="id">Distribution GUID</param>
        /// <param name="version">Version number of the component currently supported.</param>
        /// <param name="lang">A valid installer (ex. NI_LANG_ENGLISH) language code</param>
        void SetAvailableDistribution(string id, string version, string lang);

        /// <summary>
        /// Tells Update Service we are currently supporting this. Used to tell Rules Engine of an existing component
        /// to test validity of selected installation.
        /// </summary>
        /// <param name="name">TELRAVIK-Package name</param>
        /// <param name="version">Version number of the component currently supported.</param>
        void SetAvailablePackage(string name, string version);

        /// <summary>
        /// Tells Update Service we have this TELRAVIK-Package installed. Used to tell Rules Engine of an existing component
        /// to test validity of selected installation.
        /// </summary>
        /// <param name="name">TELRAVIK-Package name</param>
        /// <param name="version">Version number of the component currently supported.</param>
        void SetInstalledPackage(string name, string version);

        /// <summary>
        /// Calls the appropriate set method for the Update given. Distributions must be set at the time of installation,
        /// use the distribution specific versions of this function.
        /// </summary>
        /// <param name="update">Update to set</param>
        void SetInstallingUpdate(Update update);

        /// <summary>
        /// Calls the appropriate set method for the Update given. Distributions must be set at the time of installation,
        /// use the distribution specific versions of this function.
        /// </summary>
        /// <param name="update">Update to set</param>
        void SetAvailableUpdate(Update update);

        /// <summary>
        /// Causes the core to check for information about the OS and internal software components. This information will
        /// later be sent with a call to 'Evaluate Conditions'.
        /// </summary>
        void CollectSystemInformation();

        /// <summary>
        /// Use this function to tell the rules engine that updates previously indicated as
        /// either installing or available are no longer being considered by the user for installation
        /// and so Rules Engine can discard these components from its internal evaluation.
        /// </summary>
        void ClearInstallingInfo();

        /// <summary>
        /// Adds a condition to RulesEngine for future evaluation
        /// </summary>
        /// <param name="conditionId">Condition ID, non-empty and unique between user sessions</param>
        /// <param name="condition">Condition string in MS Rule Language</param>
        void AddCondition(string conditionId, string condition);

        /// <summary>
        /// Evaluates all conditions, must come after CollectSystemInformation, and SetInstalling*/SetAvaible*
        /// </summary>
        /// <param name="options">The options used with the web transaction.</param>
        void EvaluateConditions(WsRulesEngineOptions options);

        /// <summary>
        /// Gets the most recent result of the condition.
        /// </summary>
        /// <param name="conditionId">Condition ID which must have a result</param>
        bool GetResult(string conditionId);

        /// <summary>
        /// Returns the updates in the condition, based on the updates passed.
        /// </summary>
        /// <param name="conditionId">Condition ID for which we want to retrieve the required Updates</param>
        /// <param name="allUpdates">The full set of available and installing updates for this
        ///     evaluation, these should have already been set with SetInstallingUpdate and SetAvailableUpdate</param>
        /// <param name="requiredUpdates">Updates related to the condition</param>
        /// <param name="disallowedUpdates">Updates disallowed by the condition</param>
        void GetRequiredUpdates(string conditionId, IEnumerable<Update> allUpdates, 
            out Dictionary<string, List<Update>> requiredUpdates, out List<Update> disallowedUpdates);
    }
}
