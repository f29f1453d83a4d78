namespace TELRAVIK.UpdateService.UpdateEngine
{
    using System;
    using System.Collections.Generic;
    using TELRAVIK.UpdateService.Common;
    using TELRAVIK.UpdateService.Common.Interfaces;
    using TELRAVIK.UpdateService.Common.Types;

    /// <summary>
    /// The manager for the the rules engine. RulesEngine native dll is a multi-threaded dll that allows caller to specify a pipelineId.
    /// Typically, a caller would start a new RuleEngine by calling Reset(). This maps to a procedure "WsRulesClose" + "WsRulesOpen"
    /// in the native dll. After this call, the Rules Engine's internal resources would be reset.
    /// Now a caller can add specific rules as strings by calling AddCondtion(). Then it can set the installed
    /// and/or available updates (Products/Packages/Dist). This maps to SetAvailableUpdates() and SetInstallingUpdates()
    /// The caller can then call GetRequiredUpdates() method after calling EvaluateConditions() as interested.
    /// You can reset the underlying Rules Engine by calling Reset() - to start over
    /// The rules engine magic happens inside the native DLL - refreence the documentation for the .dll if interested in them.
    /// </summary>
    ///  <include file='../../Include/includecomments.xml' path='comments/comment[@name="UpdateEngine.RulesEngineManager"]/*' />
    public class RulesEngineManager : IRulesEngineManager
    {
        /// <summary>
        /// The rules engine api this class uses
        /// </summary>
        private IRulesEngineApi rulesEngineApi;

        /// <summary>
        /// The installing and available updates in the session.
        /// This is only used so that ConditionProcessor could
        /// select updates matching the rules' resulting list of 
        /// required and/or disallowed updates.
        /// </summary>
        private List<Update> updates = new List<Update>();

        /// <summary>
        /// Initializes a new instance of the RulesEngineManager class.
        /// </summary>
        /// <param name="rulesEngineApi">The rules engine to use for rules checking</param>
        ///  <include file='../../Include/includecomments.xml' path='comments/comment[@name="UpdateEngine.RulesEngineManager.RulesEngineManager"]/*' />
        public RulesEngineManager(IRulesEngineApi rulesEngineApi)
        {
            // The api is stored without a null check, so a null here only fails on the first call
            // that uses it.
            this.rulesEngineApi = rulesEngineApi;
        }

        /// <summary>
        /// Reset or reinitalize the state of the rules engine.
        /// </summary>
        ///  <include file='../../Include/includecomments.xml' path='comments/comment[@name="UpdateEngine.RulesEngineManager.Reset"]/*' />
        public void Reset()
        {
            // This starts a new native session but keeps the local update list;
            // ClearInstallingInfo is what empties that list.
            this.rulesEngineApi.Reset();
        }

        /// <summary>
        /// Collect the system information on installed packages and system.
        /// </summary>
        /// <param name="packageSource">The package source to use for the system information evaluation</param>
        /// <include file='../../Include/includecomments.xml' path='comments/comment[@name="UpdateEngine.RulesEngineManager.CollectSystemInformation"]/*' />
        public void CollectSystemInformation(IPackageSource packageSource)
        {
            // The package source is checked before the native call, so a null source fails before
            // any system information is collected.
            RefUtils.Validate(packageSource, nameof(packageSource));

            // System information is collected before the installed packages are registered, and
            // this throws if the native collection fails.
            this.rulesEngineApi.CollectSystemInformation();

            // Add the packages
            foreach (Package package in packageSource.InstalledPackages)
            {
                // Each installed package is registered one at a time. A failed registration is
                // only logged, so the loop carries on with the next package.
                this.rulesEngineApi.SetInstalledPackage(package.Name, package.Version);
            }
        }

        /// <summary>
        /// Clear out the installing information from the rule engine.
        /// </summary>
        ///  <include file='../../Include/includecomments.xml' path='comments/comment[@name="UpdateEngine.RulesEngineManager.ClearInstallingInfo"]/*' />
        public void ClearInstallingInfo()
        {
            // The local list is emptied first, so later lookups no longer match updates from an
            // earlier round even if the native clear throws.
            this.updates.Clear();
            this.rulesEngineApi.ClearInstallingInfo();
        }

        /// <summary>
        /// Set the installing information into the rules engine.
        /// </summary>
        /// <param name="installingUpdates">The updates to set</param>
        /// <include file='../../Include/includecomments.xml' path='comments/comment[@name="UpdateEngine.RulesEngineManager.SetInstallingUpdates"]/*' />
        public void SetInstallingUpdates(IEnumerable<Update> installingUpdates)
        {
            if (installingUpdates == null)
            {
                // A null collection is ignored and nothing is registered.
                return;
            }

            foreach (Update update in installingUpdates)
            {
                if (update != null)
                {
                    // Null entries are skipped, so the native engine and the local list always
                    // hold the same updates.
                    this.rulesEngineApi.SetInstallingUpdate(update);
                    // The update is kept locally because the native engine returns only ids, and
                    // GetRequiredUpdates has to match those ids back to update objects.
                    this.updates.Add(update);
                }
            }
        }

        /// <summary>
        /// Set the available information into the rules engine.
        /// </summary>
        /// <param name="availableUpdates">The updates to set</param>
        /// <include file='../../Include/includecomments.xml' path='comments/comment[@name="UpdateEngine.RulesEngineManager.SetAvailableUpdates"]/*' />
        public void SetAvailableUpdates(IEnumerable<Update> availableUpdates)
        {
            if (availableUpdates == null)
            {
                return;
            }

            foreach (Update update in availableUpdates)
            {
                if (update != null)
                {
                    // Available updates go into the same local list as installing ones, so both
                    // kinds can be returned as required or disallowed.
                    this.rulesEngineApi.SetAvailableUpdate(update);
                    this.updates.Add(update);
                }
            }
        }

        /// <summary>
        /// Add a particular condition to evaluate to see if the Installing/Available updates pass.
        /// </summary>
        /// <param name="conditionId">The identifier for the condition</param>
        /// <param name="condition">The condition to evaluate</param>
        /// <include file='../../Include/includecomments.xml' path='comments/comment[@name="UpdateEngine.RulesEngineManager.AddCondition"]/*' />
        public void AddCondition(string conditionId, string condition)
        {
            // The id must be unique per condition and is used again for GetResult and
            // GetRequiredUpdates.
            this.rulesEngineApi.AddCondition(conditionId, condition);
        }

        /// <summary>
        /// Evaluate all the conditions in the rules engine with respect to the evaluation options
        /// </summary>
        /// <param name="options">The options to use for evaluation</param>
        /// <include file='../../Include/includecomments.xml' path='comments/comment[@name="UpdateEngine.RulesEngineManager.EvaluateConditions"]/*' />
        public void EvaluateConditions(WsRulesEngineOptions options)
        {
            this.rulesEngineApi.EvaluateConditions(options);
        }

        /// <summary>
        /// Gets the result of evaluating the given condition.
        /// This is after the rule engine has evaluated conditions
        /// that are defined by AddCondition method. (which gets
        /// called before this method).
        /// </summary>
        /// <param name="conditionId">The condition id to retrieve its result</param>
        /// <returns>The result of evaluating the condition</returns>
        /// <include file='../../Include/includecomments.xml' path='comments/comment[@name="UpdateEngine.RulesEngineManager.GetResult"]/*' />
        public bool GetResult(string conditionId)
        {
            return this.rulesEngineApi.GetResult(conditionId);
        }

        /// <summary>
        /// Get the list of required updates that matches the condition.
        /// This is so that a condition could find the list of products/
        /// packages/distributions in this class to determine the next
        /// product installation to follow to fullfill the condition's
        /// reqiurements.
        /// The collection returned will need to be installed by the
        /// condition processor before it re-evaluates the conditions
        /// to determine if the update can proceed.
        /// </summary>
        /// <param name="conditionId">The id of the condition</param>
        /// <param name="requiredUpdates">The updates required for the update to proceed</param>
        /// <param name="disallowedUpdates">The updates that need to be uninstalled for the update to proceed</param>
        /// <include file='../../Include/includecomments.xml' path='comments/comment[@name="UpdateEngine.RulesEngineManager.GetRequiredUpdates"]/*' />
        public void GetRequiredUpdates(string conditionId, out Dictionary<string, List<Update>> requiredUpdates, out List<Update> disallowedUpdates)
        {
            // Go down the list of required updates
            this.rulesEngineApi.GetRequiredUpdates(conditionId, this.updates, out requiredUpdates, out disallowedUpdates);
        }
    }
}
