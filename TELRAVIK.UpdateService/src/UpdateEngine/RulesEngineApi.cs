namespace TELRAVIK.UpdateService.UpdateEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security;
    using TELRAVIK.UpdateService.Common;
    using TELRAVIK.UpdateService.Common.Win32;
    using CallingConvention = System.Runtime.InteropServices.CallingConvention;

    /// <summary>
    /// This class wraps the required unmanaged RulesEngine functions
    /// </summary>
    ///  <include file="../../Include/includecomments.xml" path="comments/comment[@name='UpdateEngine.RulesEngineApi']/*" />
    public class RulesEngineApi : AstDisposable, IRulesEngineApi
    {
        /// <summary>
        /// The id of the pipeline to the pub/sub event dispatcher
        /// </summary>
        private int pipelineId;

        /// <summary>
        /// Error and interop reporting utility
        /// </summary>
        private IReport report = null;

        /// <summary>
        /// Context to use for operations
        /// </summary>
        private IContext context = null;

        /// <summary>
        /// Reference to the loaded dll
        /// </summary>
        private SafeLibraryHandle rulesEngineLibrary;

        /// <summary>
        /// Initializes a new instance of the RulesEngineApi class.
        /// </summary>
        /// <param name="context">The context for operations</param>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='UpdateEngine.RulesEngineApi.RulesEngineApi']/*" />
        public RulesEngineApi(IContext context)
        {
            // The context is required because its Report is used for logging and Reset passes it
            // on to build the launch-condition helper.
            RefUtils.Validate(context, nameof(context));
            this.context = context;

            // load the dll
            this.rulesEngineLibrary = WebPipelineLoader.LoadDll(SafeNativeMethods.dllName);

            // The report is read once here, so a context whose Report changes later is not picked
            // up by this instance.
            this.report = context.Report;
            // Zero stands for "no open session"; setting it before Reset keeps Reset from trying
            // to close a session that was never opened.
            this.pipelineId = 0;
            // Reset opens the first native session, so every other call on a new instance already
            // has a pipeline id to work with.
            this.Reset();
        }

        /// <summary>
        /// Releases all resources used by this object when the object is to be destroyed
        /// </summary>
        ///  <include file="../../Include/includecomments.xml" path="comments/comment[@name='UpdateEngine.RulesEngineApi.DisposeResources']/*" />
        protected override void DisposeResources()
        {
            // The base cleanup runs first. The native session is closed next, and only then is the
            // library handle released, because closing the session needs the library to still be
            // loaded.
            base.DisposeResources();

            // close the api if open
            this.ReportResult(SafeNativeMethods.WsRulesClose(this.pipelineId), "RulesEngineApi.Dispose", ErrorCode.Dispose_Cleanup_Failed);

            // close the dll handle
            if ((this.rulesEngineLibrary != null) && (!this.rulesEngineLibrary.IsClosed))
            {
                // The handle is closed only when it was loaded and is still open, so a second
                // dispose or a failed load does not close it twice.
                this.rulesEngineLibrary.Close();
            }
        }

        /// <summary>
        /// Resets the state of the rules engine
        /// </summary>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='RulesEngineApi.Reset']/*" />
        public void Reset()
        {
            // if pipeline is open, close
            if (this.pipelineId != 0)
            {
                // A failure to close is logged rather than thrown, so Reset still goes on to open
                // a new session.
                this.ReportResult(SafeNativeMethods.WsRulesClose(this.pipelineId), "RulesEngineApi.Reset", ErrorCode.RulesEngine_Reset_Failure);
                // The id is cleared even when the close fails, so the old session id is never
                // reused.
                this.pipelineId = 0;
            }

            // Every session opened through Reset uses the WOW64 option; EvaluateConditions takes
            // its own options separately.
            WsRulesEngineOptions options = WsRulesEngineOptions.WOW64;

            // A failed open is only logged. When the native side leaves the id at zero, later
            // calls run against session zero and report their own errors.
            this.ReportResult(SafeNativeMethods.WsRulesOpen((uint)options, out this.pipelineId), "RulesEngineApi.Reset", ErrorCode.RulesEngine_Reset_Failure);
            // The meta utilities path is set only when a session id was actually handed back,
            // since there is no session to attach it to otherwise.
            if (this.pipelineId != 0)
            {
                // A new helper is built on every Reset so that its MsiPath is read for the session
                // being opened now.
                LaunchConditionEvaluationMsi launchConditionEvaluationMsi = new LaunchConditionEvaluationMsi(context);
                this.ReportResult(SafeNativeMethods.WsRulesSetMetaUtilsPath(this.pipelineId, launchConditionEvaluationMsi.MsiPath), "RulesEngineApi.Reset", ErrorCode.RulesEngine_Reset_Failure);
            }
        }

        /// <summary>
        /// Sets the installing product information
        /// </summary>
        /// <param name="id">The guid for the package</param>
        /// <param name="version">The version of the package</param>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='UpdateEngine.RulesEngineManager.SetInstallingProduct']/*" />
        public void SetInstallingProduct(string id, string version)
        {
            // Like the other Set calls, a native failure here is logged and not thrown, so a
            // single bad entry does not stop the rest from being registered.
            this.ReportResult(SafeNativeMethods.WsRulesSetInstallingProduct(this.pipelineId, id, version), "RulesEngineApi.SetInstallingUpdate", ErrorCode.RulesEngine_SetInstallingUpdate_Failure);
        }

        /// <summary>
        /// Sets the installing distribution information
        /// </summary>
        /// <param name="id">The guid for the package</param>
        /// <param name="version">The version of the package</param>
        /// <param name="lang">The language of the package</param>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='UpdateEngine.RulesEngineManager.SetInstallingDistribution']/*" />
        public void SetInstallingDistribution(string id, string version, string lang)
        {
            // This logs under the same caller name and error code as SetInstallingProduct, so the
            // log alone does not tell the two apart.
            this.ReportResult(SafeNativeMethods.WsRulesSetInstallingDistribution(this.pipelineId, id, version, lang), "RulesEngineApi.SetInstallingUpdate", ErrorCode.RulesEngine_SetInstallingUpdate_Failure);
        }

        /// <summary>
        /// Sets the installing package information
        /// </summary>
        /// <param name="name">The name of the package</param>
        /// <param name="version">The version of the package</param>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='UpdateEngine.RulesEngineManager.SetInstallingPackage']/*" />
        public void SetInstallingPackage(string name, string version)
        {
            // This shares its error code with the other installing setters but has its own caller
            // name.
            this.ReportResult(SafeNativeMethods.WsRulesSetInstallingPackage(this.pipelineId, name, version), "RulesEngineApi.SetInstallingPackage", ErrorCode.RulesEngine_SetInstallingUpdate_Failure);
        }

        /// <summary>
        /// Sets the available product information
        /// </summary>
        /// <param name="id">The guid for the package</param>
        /// <param name="version">The version of the package</param>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='UpdateEngine.RulesEngineManager.SetAvailableProduct']/*" />
        public void SetAvailableProduct(string id, string version)
        {
            // All three available setters share this error code; only the caller name tells them
            // apart.
            this.ReportResult(SafeNativeMethods.WsRulesSetAvailableProduct(this.pipelineId, id, version), "RulesEngineApi::SetAvailableUpdate", ErrorCode.RulesEngine_SetAvailableUpdate_Failure);
        }

        /// <summary>
        /// Sets the available distribution information
        /// </summary>
        /// <param name="id">The guid for the package</param>
        /// <param name="version">The version of the package</param>
        /// <param name="lang">The language of the package</param>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='UpdateEngine.RulesEngineManager.SetAvailableDistribution']/*" />
        public void SetAvailableDistribution(string id, string version, string lang)
        {
            // This uses the same caller name as SetAvailableProduct, so log entries from the two
            // look the same.
            this.ReportResult(SafeNativeMethods.WsRulesSetAvailableDistribution(this.pipelineId, id, version, lang), "RulesEngineApi::SetAvailableUpdate", ErrorCode.RulesEngine_SetAvailableUpdate_Failure);
        }

        /// <summary>
        /// Sets the available package information
        /// </summary>
        /// <param name="name">The name of the package</param>
        /// <param name="version">The version of the package</param>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='UpdateEngine.RulesEngineManager.SetAvailablePackage']/*" />
        public void SetAvailablePackage(string name, string version)
        {
            this.ReportResult(SafeNativeMethods.WsRulesSetAvailablePackage(this.pipelineId, name, version), "RulesEngineApi.SetAvailablePackage", ErrorCode.RulesEngine_SetAvailableUpdate_Failure);
        }

        /// <summary>
        /// Sets an installed package
        /// </summary>
        /// <param name="name">The name of the package</param>
        /// <param name="version">The version of the package</param>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='UpdateEngine.RulesEngineManager.SetInstalledPackage']/*" />
        public void SetInstalledPackage(string name, string version)
        {
            // This is called once per installed package after system information has been
            // collected.
            this.ReportResult(SafeNativeMethods.WsRulesSetInstalledPackage(this.pipelineId, name, version), "RulesEngineApi.SetInstalledPackage", ErrorCode.RulesEngine_SetInstalledUpdate_Failure);
        }

        /// <summary>
        /// Sets the update in the rules engine so that it can be used for condition evaluation
        /// </summary>
        /// <param name="update">The update to set</param>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='UpdateEngine.RulesEngineApi.SetInstallingUpdate']/*" />
        public void SetInstallingUpdate(Update update)
        {
            // Be relaxed on parameter checks so that callers do not have to include checks everywhere
            if (update == null)
            {
                // A null update is ignored, so callers can pass entries from a list without
                // checking each one first.
                return;
            }

            // The update decides which product, distribution or package setters to call on this
            // instance.
            update.SetInstalling(this);
        }

        /// <summary>
        /// Sets the available update in the rules engine so that it can be used for condition evaluation
        /// </summary>
        /// <param name="update">The update to set</param>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='UpdateEngine.RulesEngineApi.SetAvailableUpdate']/*" />
        public void SetAvailableUpdate(Update update)
        {
            // Be relaxed on parameter checks so that callers do not have to include checks everywhere
            if (update == null)
            {
                // A null update is ignored here in the same way as in SetInstallingUpdate.
                return;
            }

            // The update registers its own parts through the available setters of this instance.
            update.SetAvailable(this);
        }

        /// <summary>
        /// Collects information from the system
        /// </summary>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='RulesEngineApi.CollectSystemInformation']/*" />
        public void CollectSystemInformation()
        {
            // Unlike the Set calls, this throws on failure, because evaluation is not possible
            // without system information.
            this.ThrowResult(SafeNativeMethods.WsRulesCollectSystemInformation(this.pipelineId));
        }

        /// <summary>
        /// Gets the error message and a boolean value indicating successful completion
        /// from the the return value of Rules engine APIs.
        /// </summary>
        /// <param name="returnValue">Return value from the Rules engine</param>
        /// <param name="isError">True if it is an error</param>
        /// <param name="errorMessage">Error message describing the return value</param>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='RulesEngineApi.GetResultErrorInfo']/*" />
        protected static void GetResultErrorInfo(int returnValue, out bool isError, out string errorMessage)
        {
            // Zero is the only value treated as success; any other value, positive or negative,
            // counts as an error.
            if (returnValue == 0)
            {
                isError = false;
                errorMessage = String.Empty;
            }
            else
            {
                isError = true;
                // The raw code goes into the text unchanged. For example, a return of 5 gives
                // "RulesEngine Error: 5".
                errorMessage = "RulesEngine Error: " + returnValue;
            }
        }

        /// <summary>
        /// If a result returned from the Rules engine indicates a failure, this method gets an instance of the localized message for the error message and then raises a
        /// failure exception.
        /// </summary>
        /// <param name="returnValue">Return value from the Rules engine</param>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='RulesEngineApi.ThrowResult']/*" />
        protected virtual void ThrowResult(int returnValue)
        {
            // This local receives isError from GetResultErrorInfo, so it is true when the call
            // failed.
            bool success;
            string messageText;
            GetResultErrorInfo(returnValue, out success, out messageText);
            // This throws only when the native result is nonzero. For example, a return of 0 does
            // nothing and a return of 3 throws with "RulesEngine Error: 3".
            if (success == true)
            {
                // The exception type is the one GetRequiredUpdates catches, so failures in its
                // lookup loops end up logged instead of passed on.
                throw new UpdateServiceException(Common.ErrorType.RulesEngine, messageText);
            }
        }

        /// <summary>
        /// Reports an error like <see cref="ThrowResult" /> if one occurred, but does not throw an exception.
        /// </summary>
        /// <param name="returnValue">Return value from the Rules engine</param>
        /// <param name="caller">The method in which the result is being reported</param>
        /// <param name="errorCode">The error code to report</param>
        /// <returns>Return value from the Rules engine</returns>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='RulesEngineApi.ReportResult']/*" />
        protected int ReportResult(int returnValue, string caller, ErrorCode errorCode)
        {
            // As in ThrowResult, this local holds isError, so it is true on failure.
            bool success;
            string messageText;
            GetResultErrorInfo(returnValue, out success, out messageText);
            // Logging is skipped when no report is set, because this also runs during dispose.
            if (success == true && this.report != null)
            {
                this.report.LogError(errorCode, caller, false, null, messageText);
            }

            // The raw code is handed back so a caller can still branch on it after the failure has
            // been logged.
            return returnValue;
        }

        /// <summary>
        /// Clears all the information put into the rules engine
        /// </summary>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='UpdateEngine.RulesEngineManager.ClearInstallingInfo']/*" />
        public void ClearInstallingInfo()
        {
            // This clears only the native side. RulesEngineManager also empties its own update
            // list in step with this call.
            this.ThrowResult(SafeNativeMethods.WsRulesClearInstallingInfo(this.pipelineId));
        }

        /// <summary>
        /// Adds a condition to be enforced after updates are staged
        /// </summary>
        /// <param name="conditionId">The id of the condition</param>
        /// <param name="condition">The condition to add</param>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='UpdateEngine.RulesEngineManager.AddCondition']/*" />
        public void AddCondition(string conditionId, string condition)
        {
            // The condition id is the key used later by GetResult and the GetXRequired lookups, so
            // those calls have to pass the same string.
            this.ThrowResult(SafeNativeMethods.WsRulesAddCondition(this.pipelineId, conditionId, condition));
        }

        /// <summary>
        /// Enforces the given conditions on the current options
        /// </summary>
        /// <param name="options">How should evaluation occur</param>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='UpdateEngine.RulesEngineManager.EvaluateConditions']/*" />
        public void EvaluateConditions(WsRulesEngineOptions options)
        {
            // This has to run after conditions and updates are registered and before any result or
            // requirement lookup for them.
            this.ThrowResult(SafeNativeMethods.WsRulesEvaluateConditions(this.pipelineId, (uint)options));
        }

        /// <summary>
        /// Gets the result of evaluating the given condition.
        /// </summary>
        /// <param name="conditionId">The condition Id to retrieve its result</param>
        /// <returns>The result of evaluating the condition</returns>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='RulesEngineApi.GetResult']/*" />
        public bool GetResult(string conditionId)
        {
            int returnValue;
            this.ThrowResult(SafeNativeMethods.WsRulesGetResult(this.pipelineId, conditionId, out returnValue));
            // The native integer is read as a flag: zero becomes false and any other value becomes
            // true.
            return returnValue != 0;
        }

        /// <summary>
        /// Returns the number of products required for the given condition
        /// </summary>
        /// <param name="conditionId">The Id of the condition</param>
        /// <returns>The number of products required</returns>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='RulesEngineApi.GetProductRequiredCount']/*" />
        public uint GetProductRequiredCount(string conditionId)
        {
            uint count;
            // The count is the upper bound for the index passed to GetProductRequired.
            this.ThrowResult(SafeNativeMethods.WsRulesGetProductRequiredCount(this.pipelineId, conditionId, out count));
            return count;
        }

        /// <summary>
        /// Get's the product guid from an index
        /// </summary>
        /// <param name="conditionId">The Id of the condition</param>
        /// <param name="index">The index into the array of required products</param>
        /// <param name="product">The product guid at the given index</param>
        /// <param name="version">The product version at the given index</param>
        /// <param name="requireInstall">If additional products are required to be installed or not</param>
        /// <param name="status">The installation status.</param>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='RulesEngineApi.GetProductRequired']/*" />
        public void GetProductRequired(string conditionId, uint index, out string product, out string version, out InstallerRequirement requireInstall, out InstallStatus status)
        {
            // The ref objects start as Missing.Value and are marshalled as VARIANTs, which the
            // native call fills in.
            object productRequired = Missing.Value;
            object versionRequired = Missing.Value;
            this.ThrowResult(SafeNativeMethods.WsRulesGetProductRequired(this.pipelineId, conditionId, index, ref productRequired, ref versionRequired, out requireInstall, out status));
            // If the native call leaves a value unset, the string would come from the placeholder
            // and not from a real product id.
            product = productRequired.ToString();
            version = versionRequired.ToString();
        }

        /// <summary>
        /// Returns the number of distributions required for the given condition
        /// </summary>
        /// <param name="conditionId">The Id of the condition</param>
        /// <returns>The number of products required</returns>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='RulesEngineApi.GetDistributionRequiredCount']/*" />
        public uint GetDistributionRequiredCount(string conditionId)
        {
            uint count;
            // The count is the upper bound for the index passed to GetDistributionRequired.
            this.ThrowResult(SafeNativeMethods.WsRulesGetDistributionRequiredCount(this.pipelineId, conditionId, out count));
            return count;
        }

        /// <summary>
        /// Get's the distribution guid from an index
        /// </summary>
        /// <param name="conditionId">The Id of the condition</param>
        /// <param name="index">The index into the array of required products</param>
        /// <param name="distGuid">The product distribution guid at the given index</param>
        /// <param name="version">The product version at the given index</param>
        /// <param name="distLang">The product distribution language at the given index</param>
        /// <param name="requireInstall">If additional products are required to be installed or not</param>
        /// <param name="status">The installation status.</param>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='RulesEngineApi.GetDistributionRequired']/*" />
        public void GetDistributionRequired(string conditionId, uint index, out string distGuid, out string version, out string distLang, out InstallerRequirement requireInstall, out InstallStatus status)
        {
            // These placeholders are replaced with VARIANT values returned by the native call, in
            // the same way as in GetProductRequired.
            object distributionGuid = Missing.Value;
            object versionRequired = Missing.Value;
            object distributionLang = Missing.Value;
            this.ThrowResult(SafeNativeMethods.WsRulesGetDistributionRequired(this.pipelineId, conditionId, index, ref distributionGuid, ref versionRequired, ref distributionLang, out requireInstall, out status));
            distGuid = distributionGuid.ToString();
            version = versionRequired.ToString();
            distLang = distributionLang.ToString();
        }

        /// <summary>
        /// Returns the number of packages required for the given condition
        /// </summary>
        /// <param name="conditionId">The Id of the condition</param>
        /// <returns>The number of products required</returns>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='RulesEngineApi.GetPackageRequiredCount']/*" />
        public uint GetPackageRequiredCount(string conditionId)
        {
            uint count;
            // The count is the upper bound for the index passed to GetPackageRequired.
            this.ThrowResult(SafeNativeMethods.WsRulesGetPackageRequiredCount(this.pipelineId, conditionId, out count));
            return count;
        }

        /// <summary>
        /// Get's the package name from an index
        /// </summary>
        /// <param name="conditionId">The Id of the condition</param>
        /// <param name="index">The index into the array of required products</param>
        /// <returns>The package name at the given index</returns>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='RulesEngineApi.GetPackageRequired']/*" />
        public (string package, string version, InstallerRequirement requireInstall, InstallStatus status) GetPackageRequired(string conditionId, uint index)
        {
            // The same placeholder pattern is used here; the result is returned as a tuple instead
            // of through out parameters.
            Object packageName = Missing.Value;
            Object versionRequired = Missing.Value;
            this.ThrowResult(SafeNativeMethods.WsRulesGetPackageRequired(this.pipelineId, conditionId, index, ref packageName, ref versionRequired, out InstallerRequirement requireInstall, out InstallStatus status));
            return (packageName.ToString(), versionRequired.ToString(), requireInstall, status);
        }

        /// <summary>
        /// Get the required updates with the specified condition Id among all updates
        /// </summary>
        /// <param name="conditionId">The Id of the condition</param>
        /// <param name="allUpdates">The enumerable of all updates</param>
        /// <param name="requiredUpdates">The updates that are required for the given condition</param>
        /// <param name="disallowedUpdates">The updates that are disallowed for the given condition</param>
        /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='RulesEngineApi.GetRequiredUpdates']/*" />
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "Suppressing message from FxCop bug")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Suppressing message from FxCop bug")]
        public void GetRequiredUpdates(string conditionId, IEnumerable<Update> allUpdates, out Dictionary<string, List<Update>> requiredUpdates, out List<Update> disallowedUpdates)
        {
            // Both outputs are created before any check, so callers never get null back, even when
            // they pass null or a lookup fails.
            requiredUpdates = new Dictionary<string, List<Update>>();
            disallowedUpdates = new List<Update>();
            // A null update list gives empty results without ever asking the native engine.
            if (allUpdates == null)
            {
                return;
            }

            // Any UpdateServiceException from a count or item lookup stops the scan. What was
            // collected up to that point stays in the outputs and the failure is only logged.
            try
            {
                // Find the distributions
                uint distributionCount = this.GetDistributionRequiredCount(conditionId);
                // Each required entry is checked against every update, so the work grows as
                // entries times updates. One update can land in several lists if it matches more
                // than one entry.
                for (uint index = 0; index < distributionCount; index++)
                {
                    string distGuid, version, distLang;
                    InstallerRequirement requireInstall;
                    InstallStatus status;
                    this.GetDistributionRequired(conditionId, index, out distGuid, out version, out distLang, out requireInstall, out status);
                    UpdateComponentIdentifier distSearchId = new UpdateComponentIdentifier(UpdateComponentIdentifier.UpdateComponentType.Distribution, distGuid, version, distLang);
                    foreach (Update update in allUpdates)
                    {
                        if (update.Matches(distSearchId))
                        {
                            // add it to the appropriate list
                            if (requireInstall.Equals(InstallerRequirement.Installed))
                            {
                                // Required updates are grouped by the distribution guid. A second
                                // entry with the same guid adds to the existing list and does not
                                // replace it.
                                if (!requiredUpdates.ContainsKey(distGuid.ToString()))
                                {
                                    requiredUpdates.Add(distGuid, new List<Update>());
                                }

                                requiredUpdates[distGuid.ToString()].Add(update);
                            }
                            else if (requireInstall.Equals(InstallerRequirement.NotInstalled))
                            {
                                // For distributions, only NotInstalled marks an update as
                                // disallowed; any other requirement value leaves the update out of
                                // both outputs.
                                disallowedUpdates.Add(update);
                            }
                        }
                    }
                }

                // Now loop through all the products
                uint productCount = this.GetProductRequiredCount(conditionId);
                // Products are read after distributions, so a product id that equals a
                // distribution guid adds to the same dictionary key.
                for (uint index = 0; index < productCount; index++)
                {
                    string product, version;
                    InstallerRequirement requireInstall;
                    InstallStatus status;
                    this.GetProductRequired(conditionId, index, out product, out version, out requireInstall, out status);
                    UpdateComponentIdentifier searchId = new UpdateComponentIdentifier(UpdateComponentIdentifier.UpdateComponentType.Product, product, version);
                    foreach (Update update in allUpdates)
                    {
                        if (update.Matches(searchId))
                        {
                            // add the update to the appropriate bin
                            if (requireInstall.Equals(InstallerRequirement.Installed))
                            {
                                // Required products are keyed by the product string. The same
                                // update can appear twice under one key if two entries both match
                                // it.
                                if (!requiredUpdates.ContainsKey(product.ToString()))
                                {
                                    requiredUpdates.Add(product, new List<Update>());
                                }

                                requiredUpdates[product.ToString()].Add(update);
                            }
                            else
                            {
                                // For products, every requirement other than Installed counts as
                                // disallowed, unlike the distribution loop above.
                                disallowedUpdates.Add(update);
                            }
                        }
                    }
                }

                // Now loop through packages
                uint packageCount = this.GetPackageRequiredCount(conditionId);
                // Packages are read last and are keyed by package name in the same dictionary as
                // products and distributions.
                for (uint index = 0; index < packageCount; index++)
                {
                    (string name, string version, InstallerRequirement requireInstall, InstallStatus status) = this.GetPackageRequired(conditionId, index);
                    UpdateComponentIdentifier searchId = new UpdateComponentIdentifier(UpdateComponentIdentifier.UpdateComponentType.Package, name, version);
                    foreach (Update update in allUpdates)
                    {
                        if (update.Matches(searchId))
                        {
                            // add the update to the appropriate bin
                            if (requireInstall == InstallerRequirement.Installed)
                            {
                                // Package names share the key space with product ids and
                                // distribution guids, so a clash merges both lists under one key.
                                if (!requiredUpdates.ContainsKey(name))
                                {
                                    requiredUpdates.Add(name, new List<Update>());
                                }

                                requiredUpdates[name].Add(update);
                            }
                            else
                            {
                                // For packages, any requirement other than Installed puts the
                                // update in the disallowed list, the same as for products.
                                disallowedUpdates.Add(update);
                            }
                        }
                    }
                }
            }
            catch (UpdateServiceException exp)
            {
                // The failure is logged with the exception and not thrown again, so the caller
                // gets back partial results with no error signal.
                this.report.LogError(ErrorCode.RulesEngine_GetRequiredUpdates_Failure, "RulesEngineApi::GetRequiredUpdates", false, exp, "Failed to get the required updates for a condition");
            }
        }

        /// <summary>
        /// Internal class that contains the import signatures
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        private static class SafeNativeMethods
        {
            /// <summary>
            /// The name of the library
            /// </summary>
            public const string dllName = "niwsre.dll";

            /// <summary>
            /// Calling convention for most functions
            /// </summary>
            private const CallingConvention callingConvention = CallingConvention.Cdecl;

            /// <summary>
            /// Character set for string passing
            /// </summary>
            private const CharSet charSet = CharSet.Unicode;

            /// <summary>
            /// Creates and open a rule engine pipeline
            /// </summary>
            /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='WsRulesOpen']/*" />
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesOpen(uint options, out int sessionId);

            /// <summary>
            /// Closes a rule engine pipeline
            /// </summary>
            /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='WsRulesClose']/*" />
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesClose(int sessionId);

            /// <summary>
            /// Sets the product that is installing for rule evaluations
            /// </summary>
            /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='WsRulesSetInstallingProduct']/*" />
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesSetInstallingProduct(int sessionId, string product, string version);

            /// <summary>
            /// Sets the distribution that is installing for rule evaluations
            /// </summary>
            /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='WsRulesSetInstallingDistribution']/*" />
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesSetInstallingDistribution(int sessionId, string distributionGuid, string version, string distLang);

            /// <summary>
            /// Sets the installing package information for rule evaluation
            /// </summary>
            /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='WsRulesSetInstallingPackage']/*" />
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesSetInstallingPackage(int sessionId, string name, string version);

            /// <summary>
            /// Sets the product that is available for install for rule evaluations
            /// </summary>
            /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='WsRulesSetAvailableProduct']/*" />
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesSetAvailableProduct(int sessionId, string product, string version);

            /// <summary>
            /// Sets the distribution that is available for install for rule evaluations
            /// </summary>
            /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='WsRulesSetAvailableDistribution']/*" />
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesSetAvailableDistribution(int sessionId, string distributionGuid, string version, string distLang);

            /// <summary>
            /// Sets the package that is available for install for rule evaluations
            /// </summary>
            /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='WsRulesSetAvailablePackage']/*" />
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesSetAvailablePackage(int sessionId, string name, string version);

            /// <summary>
            /// Set an installed package
            /// </summary>
            /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='WsRulesSetInstalledPackage']/*" />
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesSetInstalledPackage(int sessionId, string name, string version);

            /// <summary>
            /// Collects the information
            /// </summary>
            /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='WsRulesCollectSystemInformation']/*" />
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesCollectSystemInformation(int sessionId);

            /// <summary>
            /// Clears all installing information
            /// </summary>
            /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='WsRulesClearInstallingInfo']/*" />
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesClearInstallingInfo(int sessionId);

            /// <summary>
            /// Adds a condition to be evaluated with a unique ID
            /// </summary>
            /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='WsRulesAddCondition']/*" />
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesAddCondition(int sessionId, string conditionId, string condition);

            /// <summary>
            /// Evaluates the given condition
            /// </summary>
            /// <include file="../../Include/includecomments.xml" path="comments/comment[@name='WsRulesEvaluateConditions']/*" />
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesEvaluateConditions(int sessionId, uint options);

            /// <summary>
            /// Gets the result of evaluating the given condition
            /// </summary>
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesGetResult(int sessionId, string conditionId, out int result);

            /// <summary>
            /// Gets the number of required products for the given condition
            /// </summary>
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesGetProductRequiredCount(int sessionId, string conditionId, out uint count);

            /// <summary>
            /// Gets the product guid that is required for the given condition
            /// </summary>
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesGetProductRequired(int sessionId, string conditionId, uint index, ref Object product, ref Object version, out InstallerRequirement requireInstall, out InstallStatus status);

            /// <summary>
            /// Gets the number of required distributions for the given condition
            /// </summary>
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesGetDistributionRequiredCount(int sessionId, string conditionId, out uint count);

            /// <summary>
            /// Gets the distribution guid that is required for the given condition
            /// </summary>
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesGetDistributionRequired(int sessionId, string conditionId, uint index, ref Object distributionGuid, ref Object version, ref Object distLang, out InstallerRequirement requireInstall, out InstallStatus status);

            /// <summary>
            /// Gets the number of required packages for the given condition
            /// </summary>
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesGetPackageRequiredCount(int sessionId, string conditionId, out uint count);

            /// <summary>
            /// Gets the package name that is required for the given condition
            /// </summary>
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesGetPackageRequired(int sessionId, string conditionId, uint index, ref Object name, ref Object version, out InstallerRequirement requireInstall, out InstallStatus status);

            /// <summary>
            /// Sets the path used by the rules engine for its meta utilities
            /// </summary>
            [DllImport(dllName, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsRulesSetMetaUtilsPath(int sessionId, string path);
        }
    }
}
