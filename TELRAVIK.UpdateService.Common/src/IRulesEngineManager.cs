using System.Collections.Generic;
using TELRAVIK.UpdateService.Common.Interfaces;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Wraps one or more rules engines. The expected order is Reset, CollectSystemInformation,
    /// SetInstallingUpdates and SetAvailableUpdates, AddCondition, EvaluateConditions, and then
    /// GetResult and GetRequiredUpdates. Reading results before EvaluateConditions has run gives no
    /// meaningful answer.
    /// </summary>
    public interface IRulesEngineManager
    {
        /// <summary>
        /// Signals the rules engine to tell all rules engines to reset to a default state.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Reset", Justification = "Reset makes sense for this method name. It signals resetting all or some of the rules engines.")]
        void Reset();

        /// <summary>
        /// Use this function to tell the rules engine to check system information.
        /// </summary>
        void CollectSystemInformation(IPackageSource packageSource);

        /// <summary>
        /// Use this function to tell the rules engine that updates previously indicated as
        /// either installing or available are no longer being considered by the user for installation
        /// and so Rules Engine can discard these components from its internal evaluation
        /// </summary>
        void ClearInstallingInfo();

        /// <summary>
        /// Set a list of products that are being installed.
        /// </summary>
        /// <param name="installingUpdates">List of IUpdate objects to install</param>
        void SetInstallingUpdates(IEnumerable<Update> installingUpdates);

        /// <summary>
        /// Sets the updates that are currently installed
        /// </summary>
        /// <param name="availableUpdates">List of updates currently installed</param>
        void SetAvailableUpdates(IEnumerable<Update> availableUpdates);

        /// <summary>
        /// Adds a new condition to the core
        /// </summary>
        /// <param name="conditionId">Condition ID</param>
        /// <param name="condition">Condition in MS Rule Language</param>
        void AddCondition(string conditionId, string condition);

        /// <summary>
        /// Tells the rules engine to check all the conditions
        /// </summary>
        /// <param name="options">The options used with the web transaction.</param>
        void EvaluateConditions(WsRulesEngineOptions options);

        /// <summary>
        /// Get the result of a condition
        /// </summary>
        /// <param name="conditionId">Condition ID</param>
        /// <returns>condition result</returns>
        bool GetResult(string conditionId);

        /// <summary>
        /// Returns the updates according to the conditions that were evaluated.
        /// </summary>
        /// <param name="conditionId">Condition ID of the conditions to get updates for</param>
        /// <param name="requiredUpdates">The updates that match the condition result</param>
        /// <param name="disallowedUpdates">The updates that don't match the condition result</param>
        void GetRequiredUpdates(string conditionId, out Dictionary<string, List<Update>> requiredUpdates,
            out List<Update> disallowedUpdates);
    }
}
