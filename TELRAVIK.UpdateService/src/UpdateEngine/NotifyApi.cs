using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.Common.Win32;

namespace TELRAVIK.UpdateService.UpdateEngine
{
    /// <summary>
    /// C# wrapper for the generic C API of the notify library.
    /// All calls of an instance use a single notify session.
    /// </summary>
    public partial class NotifyApi : PipelineBase, INotifyApi, IDisposable
    {
        private const string NotifyLib = "Notify";
        private const string NotifyLibVersion = "16.0.0";
        private const int BufferSize = 255;

        /// <summary>
        /// Native method declarations for notify.dll
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        static class SafeNativeMethods
        {
            public const string dllName = "notify.dll";
            private const CallingConvention callingConvention = CallingConvention.Cdecl;
            private const CharSet charSet = CharSet.Unicode;

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsPhoneHomeOpen2(string swApp, string swAppVer, string swAppGUID, int swAppType, 
                string swLib, string swLibVer, int locale, uint options, ref int sessionId);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsPhoneHomeClose(int sessionId);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int LoadNotificationResponse(int sessionId, string path);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int SaveNotificationResponse(int sessionId, string path);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int SetInstallingProduct(int sessionId, string product, string version);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int SetInstallingDistribution(int sessionId, string distributionGuid, string version, 
                string distLang);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int SetAvailableProduct(int sessionId, string product, string version);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int SetAvailableDistribution(int sessionId, string distributionGuid, string version, 
                string distLang);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int StartGetNotifications(int sessionId);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int CheckGetNotifications(int sessionId);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int CancelGetNotifications(int sessionId);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int GetProductMessageCount(int sessionId, string product, string version, ref int count);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int GetProductMessageId(int sessionId, string product, string version, int index, 
                ref object messageId);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int GetDistributionMessageCount(int sessionId, string distributionGuid, string version, 
                string distLang, ref int count);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int GetDistributionMessageId(int sessionId, string distributionGuid, string version, 
                string distLang, int index, ref object messageId);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int GetMessageTitle(int sessionId, string messageId, ref object title);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int GetMessageBody(int sessionId, string messageId, ref object body);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int GetMessageUrl(int sessionId, string messageId, ref object url);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int GetMessageSeverity(int sessionId, string messageId,
                ref NotificationSeverity severity);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int GetTargetApplication(int sessionId, string messageId, ref object targetApplication);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int ClearInstallingInfo(int sessionId);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int ResetConditions(int sessionId, uint options);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int GetProductRequiredCount(int sessionId, string messageId, ref int count);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int GetProductRequired(int sessionId, string messageId, int index, 
                ref object product, ref object version,
                ref InstallerRequirement requireInstall, ref InstallStatus status);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int GetDistributionRequiredCount(int sessionId, string messageId, ref int count);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int GetDistributionRequired(int sessionId, string messageId, int index,
                ref object distributionGuid, ref object version, ref object distLang,
                ref InstallerRequirement requireInstall, ref InstallStatus status);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int GetDisplayNameCount(int sessionId, string messageId, ref int count);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int GetDisplayNameInfo(int sessionId, string messageId, int index,
                ref object text, ref object minVersion, ref object maxVersion, ref object guid,
                ref NotificationDisplayNameAttributes attributes);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int SubmitReport(int sessionId, uint timeout);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int GetLVDriverTemplateInfo(int sessionId, string messageId, 
                ref int installedDriverSupported, ref int suggestReinstall, ref int removingSupport, 
                ref object lvProductId, ref int success);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int SetMetaUtilsPath(int sessionId, string path);

            [DllImport(dllName, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int GetDiscardedNotificationCount(int sessionId, ref int count);
        }

        int pipelineId;
        SafeLibraryHandle notifyLibrary;

        #region Constructor and Initialization

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="context">UpdateService context</param>
        public NotifyApi(IContext context)
            : base(context)
        {
            // The library handle is loaded before any P/Invoke call in Initialize, so notify.dll
            // is already resolved when WsPhoneHomeOpen2 runs.
            notifyLibrary = WebPipelineLoader.LoadDll(SafeNativeMethods.dllName);
            Initialize();
        }

        /// <summary>
        /// Initialize the Notify library
        /// </summary>
        void Initialize()
        {
            // Opening the session in the constructor means every instance starts with a live
            // session. Options of 0 means no session option flags are set.
            Reset(0);
        }

        #endregion
        #region Pipeline overrides

        /// <summary>
        /// Starts getting the notifications
        /// </summary>
        protected override int _Submit(uint maxHits, uint timeout)
        {
            return SafeNativeMethods.StartGetNotifications(pipelineId);
        }

        /// <summary>
        /// Checks the state of getting the notifications
        /// </summary>
        protected override int _Check(uint wait)
        {
            return SafeNativeMethods.CheckGetNotifications(pipelineId);
        }

        /// <summary>
        /// Cancels getting the notifications
        /// </summary>
        protected override int _Cancel()
        {
            return SafeNativeMethods.CancelGetNotifications(pipelineId);
        }

        /// <summary>
        /// Closes the session and releases the notify library
        /// </summary>
        protected override void DisposeResources()
        {
            // The base pipeline resources are released first, then the native session is closed,
            // and only after that is the library handle freed. Closing the library before
            // WsPhoneHomeClose would call into an unloaded module.
            base.DisposeResources();
            ReportResult(SafeNativeMethods.WsPhoneHomeClose(pipelineId), "NotifyApi.Dispose", ErrorCode.NsLibClosePhoneHome);
            // The IsClosed check keeps a second Dispose from closing the handle twice.
            if (notifyLibrary != null && !notifyLibrary.IsClosed)
            {
                notifyLibrary.Close();
            }
        }

        /// <summary>
        /// Reports the result of a native call
        /// </summary>
        protected sealed override bool ReportResult(int returnValue, string caller, ErrorCode errorCode)
        {
            return base.ReportResult(returnValue, caller, errorCode);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Initialize the Notify Library after the
        /// session has been reopened.  Note that this call
        /// unconditionally dumps any existing session
        /// and starts a new one so don't call after doing
        /// anything with the library.
        /// </summary>
        /// <param name="options">Bit flags specifying
        /// the session options.  Recommended that you pass
        /// this in directly from a caller who knows what
        /// the desired behavior is rather than interpreting
        /// bit flags here.
        /// </param>
        public void Reset(WsPhoneHomeSessionOptions options)
        {
            // Close the session if there is one already
            if (pipelineId != 0)
            {
                // The old session is closed and pipelineId zeroed before reopening, so a failed
                // open leaves pipelineId at 0 rather than pointing at a closed session.
                ReportResult(SafeNativeMethods.WsPhoneHomeClose(pipelineId), "NotifyApi.Dispose", ErrorCode.NsLibOpenPhoneHome);
                pipelineId = 0;
            }
            
            // All three failure reports in Reset use the same caller text and
            // ErrorCode.NsLibOpenPhoneHome, so a log entry alone does not tell a close failure
            // from an open or meta utils failure.
            ReportResult(SafeNativeMethods.WsPhoneHomeOpen2("TELRAVIK Update Service",
                Context.UpdateServiceVersionLong.ToString(), UpdateConstants.UpdateServiceUpc.ToString(),
                0, NotifyLib, NotifyLibVersion,
                LocaleUtils.CurrentSupportedCulture.LCID, (uint)options, 
                ref pipelineId), "NotifyApi.Dispose", ErrorCode.NsLibOpenPhoneHome);

            // Point the notify library to meta utils
            if (pipelineId != 0)
            {
                LaunchConditionEvaluationMsi evalMsi = new LaunchConditionEvaluationMsi(Context);
                ReportResult(SafeNativeMethods.SetMetaUtilsPath(pipelineId, evalMsi.MsiPath), "NotifyApi.Dispose", ErrorCode.NsLibOpenPhoneHome);
            }
        }


        /// <summary>
        /// Submit a report
        /// </summary>
        public void SubmitReport()
        {
            // The 60000 timeout is passed in the unit the native SubmitReport expects; if that
            // unit is milliseconds, it is 60 seconds.
            ThrowResult(SafeNativeMethods.SubmitReport(pipelineId, 60000));
        }

        /// <summary>
        /// Loads a notification response from a file.
        /// </summary>
        /// <param name="path">Path of the response file</param>
        public void LoadNotificationResponse(string path)
        {
            ThrowResult(SafeNativeMethods.LoadNotificationResponse(pipelineId, path));
        }

        /// <summary>
        /// Saves the notification response to a file.
        /// </summary>
        /// <param name="path">Path of the response file</param>
        public void SaveNotificationResponse(string path)
        {
            ThrowResult(SafeNativeMethods.SaveNotificationResponse(pipelineId, path));
        }

        /// <summary>
        /// Set a product into the NotifyApi installing info.
        /// </summary>
        /// <param name="id">Product id</param>
        /// <param name="version">Product version</param>
        public void SetInstallingProduct(string id, string version)
        {
            // Setters report failures through ReportResult instead of throwing, so registering
            // products and distributions continues past a bad entry.
            ReportResult(SafeNativeMethods.SetInstallingProduct(pipelineId, id, version), 
                "NotifyApi::SetInstallingProduct", 
                ErrorCode.NsLibSetInstallingProduct);
        }

        /// <summary>
        /// Set a distribution into the NotifyApi installing info.
        /// </summary>
        /// <param name="id">Distribution guid</param>
        /// <param name="version">Distribution version</param>
        /// <param name="lang">Distribution language</param>
        public void SetInstallingDistribution(string id, string version, string lang)
        {
            // Installing and available distributions share ErrorCode values with the product
            // setters, so a log line alone does not separate products from distributions.
            ReportResult(SafeNativeMethods.SetInstallingDistribution(pipelineId, id, version, lang),
                "NotifyApi::SetInstallingDistribution",
                ErrorCode.NsLibSetInstallingProduct);
        }
        
        /// <summary>
        /// Set a product into the NotifyApi available info list.
        /// </summary>
        /// <param name="id">Product id</param>
        /// <param name="version">Product version</param>
        public void SetAvailableProduct(string id, string version)
        {
            ReportResult(SafeNativeMethods.SetAvailableProduct(pipelineId, id, version), 
                "NotifyApi::SetAvailableProduct", 
                ErrorCode.NsLibSetAvailableProduct);
        }

        /// <summary>
        /// Set a distribution into the NotifyApi available info list.
        /// </summary>
        /// <param name="id">Distribution guid</param>
        /// <param name="version">Distribution version</param>
        /// <param name="lang">Distribution language</param>
        public void SetAvailableDistribution(string id, string version, string lang)
        {
            ReportResult(SafeNativeMethods.SetAvailableDistribution(pipelineId, id, version, lang),
                "NotifyApi::SetAvailableDistribution",
                ErrorCode.NsLibSetAvailableProduct);
        }

        /// <summary>
        /// Returns the message count from the distribution.
        /// </summary>
        /// <param name="id">Identifier for the distribution. GUID.</param>
        /// <param name="version">Version for the distribution.</param>
        /// <param name="lang">Distribution language</param>
        public int GetDistributionMessageCount(string id, string version, string lang)
        {
            int count = 0;
            // Any failure returns 0, which is indistinguishable from a product or distribution
            // with no messages.
            if (ReportResult(SafeNativeMethods.GetDistributionMessageCount(pipelineId, id, version, lang, ref count),
                "NotifyApi::GetDistributionMessageCount",
                ErrorCode.NsLibGetProductMessageCount))
            {
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Returns the message count from the product.
        /// </summary>
        /// <param name="id">Identifier for the product.</param>
        /// <param name="version">Version for the product.</param>
        public int GetProductMessageCount(string id, string version)
        {
            int count = 0;
            // Any failure returns 0, which is indistinguishable from a product with no messages.
            if (ReportResult(SafeNativeMethods.GetProductMessageCount(pipelineId, id, version, ref count), 
                "NotifyApi::GetProductMessageCount", 
                ErrorCode.NsLibGetProductMessageCount))
            {
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Retrieves the message ID of the message at index. Valid indeces are between 0 and GetDistributionMessageCount
        /// </summary>
        /// <param name="index">Index into the list.</param>
        /// <param name="id">Identifier for the distribution. GUID.</param>
        /// <param name="version">Version for the distribution.</param>
        /// <param name="lang">Distribution language</param>
        public string GetDistributionMessageId(int index, string id, string version, string lang)
        {
            // Missing.Value is passed by ref as a VARIANT placeholder; the native side fills it
            // with the string. If the call fails, ThrowResult throws, so ToString is only reached
            // after success.
            object str = Missing.Value;
            ThrowResult(SafeNativeMethods.GetDistributionMessageId(pipelineId, id, version, lang, index, ref str));
            return str.ToString();
        }

        /// <summary>
        /// Retrieves the message ID of the message at index. Valid indeces are between 0 and GetProductMessageCount.
        /// </summary>
        /// <param name="index">Index into the list.</param>
        /// <param name="id">Identifier for the product.</param>
        /// <param name="version">Version for the product.</param>
        public string GetProductMessageId(int index, string id, string version)
        {
            object str = Missing.Value;
            ThrowResult(SafeNativeMethods.GetProductMessageId(pipelineId, id, version, index, ref str));
            return str.ToString();
        }

        /// <summary>
        /// Starts the check for notifications asynchronously.
        /// </summary>
        public void StartCheckForNotifications()
        {
            // Both arguments are 0 because _Submit ignores maxHits and timeout and only starts the
            // native fetch.
            QuerySubmit(0, 0);
        }

        /// <summary>
        /// Polls to check whether the check for notifications has finished
        /// </summary>
        /// <returns>True if the notification check completes</returns>
        public bool IsCheckForNotificationsFinished()
        {
            // A wait of 0 makes this a non-blocking poll; _Check passes nothing to the native side
            // in any case.
            return QueryCheck(0);
        }

        /// <summary>
        /// Cancels the check for notifications
        /// </summary>
        public void CancelCheckForNotifications()
        {
            QueryCancel();
        }
        
        /// <summary>
        /// Returns the title of the message.
        /// </summary>
        /// <param name="messageId">Message Id to retreive the title for.</param>
        public string GetMessageTitle(string messageId)
        {
            object str = Missing.Value;
            ThrowResult(SafeNativeMethods.GetMessageTitle(pipelineId, messageId, ref str));
            return str.ToString();              
        }

        /// <summary>
        /// Returns the body of the message.
        /// </summary>
        /// <param name="messageId">Message Id to retrieve the body for.</param>
        public string GetMessageBody(string messageId)
        {
            object str = Missing.Value;
            ThrowResult(SafeNativeMethods.GetMessageBody(pipelineId, messageId, ref str));
            return str.ToString();
        }

        /// <summary>
        /// Returns the URL of the message.
        /// </summary>
        /// <param name="messageId">Message Id to retrieve the URL for.</param>
        public string GetMessageUrl(string messageId)
        {
            object str = Missing.Value;
            ThrowResult(SafeNativeMethods.GetMessageUrl(pipelineId, messageId, ref str));
            return str.ToString();
        }

        /// <summary>
        /// Retrieves the severity of the message.
        /// </summary>
        /// <param name="messageId">Mesage ID to retrieve the severity for.</param>
        public NotificationSeverity GetMessageSeverity(string messageId)
        {
            // Low is only the initial value. On success the native call overwrites it, and on
            // failure ThrowResult throws before it is returned.
            NotificationSeverity severity = NotificationSeverity.Low;
            ThrowResult(SafeNativeMethods.GetMessageSeverity(pipelineId, messageId, ref severity));
            return severity;
        }

        /// <summary>
        /// Gets the target application for the message
        /// </summary>
        /// <param name="messageId">Message ID to retrieve the target app for</param>
        /// <returns>The target application for the message</returns>
        public string GetMessageTargetApplication(string messageId)
        {
            object str = Missing.Value;
            ThrowResult(SafeNativeMethods.GetTargetApplication(pipelineId, messageId, ref str));
            return str.ToString();
        }

        /// <summary>
        /// Get the display name count of a message
        /// </summary>
        /// <param name="messageId">Message ID</param>
        public int GetMessageDisplayNameCount(string messageId)
        {
            // Unlike the message counts, display name and required counts throw on failure, so 0
            // here always means none.
            int count = 0;
            ThrowResult(SafeNativeMethods.GetDisplayNameCount(pipelineId, messageId, ref count));
            return count;
        }

        /// <summary>
        /// Get the display name info of a message
        /// </summary>
        /// <param name="messageId">Message ID</param>
        /// <param name="index">Index of the display name</param>
        /// <param name="name">Display name text</param>
        /// <param name="verMin">Minimum version</param>
        /// <param name="verMax">Maximum version</param>
        /// <param name="guid">Guid of the display name</param>
        /// <param name="attributes">Display name attributes</param>
        public void GetMessageDisplayNameInfo(string messageId, int index, out string name,
            out string verMin, out string verMax, out string guid, out NotificationDisplayNameAttributes attributes)
        {
            // Each out string gets its own placeholder because the native call fills all four in
            // one call.
            object str = Missing.Value;
            object strMin = Missing.Value;
            object strMax = Missing.Value;
            object strGuid = Missing.Value;
            NotificationDisplayNameAttributes attrib = NotificationDisplayNameAttributes.None;
            ThrowResult(SafeNativeMethods.GetDisplayNameInfo(pipelineId, messageId, index, ref str, ref strMin, ref strMax, ref strGuid, ref attrib));
            name = str.ToString();
            verMin = strMin.ToString();
            verMax = strMax.ToString();
            guid = strGuid.ToString();
            attributes = attrib;
        }

        /// <summary>
        /// Get the LabVIEW driver template info for this message
        /// </summary>
        /// <param name="messageId">The message ID</param>
        /// <param name="installedDriverSupported">0 if unsupported, 1 if supported</param>
        /// <param name="suggestReinstall">0 if don't suggest reinstall, 1 if suggest reinstall</param>
        /// <param name="removingSupport">0 if removing is not supported, 1 if it is supported</param>
        /// <param name="lvProductId">The product ID of the LabVIEW driver</param>
        /// <param name="success">0 on failure, 1 on success</param>
        public void GetMessageLvDriverTemplateInfo(string messageId,
            out int installedDriverSupported, out int suggestReinstall, out int removingSupport,
            out string lvProductId, out int success)
        {
            int supported = 0;
            int suggest = 0;
            int removing = 0;
            object productId = Missing.Value;
            int successCode = 0;
            // The success out value is separate from the return code: the call can return success
            // while success is 0, so callers must check both.
            ThrowResult(SafeNativeMethods.GetLVDriverTemplateInfo(pipelineId, messageId, ref supported, ref suggest, ref removing, ref productId, ref successCode));
            installedDriverSupported = supported;
            suggestReinstall = suggest;
            removingSupport = removing;
            lvProductId = productId.ToString();
            success = successCode;
        }

        /// <summary>
        /// Return true if the async operation has finished (ie. we have failed or finished).
        /// </summary>
        /// <param name="returnValue">Native return code</param>
        /// <returns>True if the async operation has finished</returns>
        protected override bool IsQueryFinished(int returnValue)
        {
            // Only Finished and Pending are non-error states. Any other code is treated as a
            // failure and thrown from here, so a polling caller stops on the first error rather
            // than looping.
            switch ((NotifyReturnCode)returnValue)
            {
                case NotifyReturnCode.Finished:
                    return true;

                case NotifyReturnCode.Pending:
                    return false;

                default:
                    // Throw for all other cases (errors)
                    ThrowResult(returnValue);
                    // This is reached only if ThrowResult does not throw for the code; the poll is
                    // then reported as unfinished.
                    return false;
            }
        }

        /// <summary>
        /// Get specialized result error information based on the result code from the notify library
        /// </summary>
        /// <param name="returnValue">return value from the native code</param>
        /// <param name="errorType">type of error</param>
        /// <param name="errorMessage">error message for the caller</param>
        protected override void GetResultErrorInfo(int returnValue, out ErrorType errorType, out string errorMessage)
        {
            // Only the three connection, server and other failure codes are mapped to a known
            // problem; every other code yields ErrorType.None with an empty message.
            NotifyReturnCode returnCode = (NotifyReturnCode)returnValue;
            switch (returnCode)
            {
                case NotifyReturnCode.FailNetCx:
                    errorType = ErrorType.KnownProblem;
                    errorMessage = "Notify Error: Connection failure";
                    break;

                case NotifyReturnCode.FailConCx:
                    errorType = ErrorType.KnownProblem;
                    errorMessage = "Notify Error: Server error";
                    break;

                case NotifyReturnCode.FailOther:
                    errorType = ErrorType.KnownProblem;
                    errorMessage = "Notify Error: Unknown error occurred";
                    break;

                default:
                    errorType = ErrorType.None;
                    errorMessage = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Returns the number of notifications that were filtered out from the last notification check
        /// </summary>
        /// <returns>number of filtered out notifications</returns>
        public int GetDiscardedNotificationCount()
        {
            int count = 0;
            ThrowResult(SafeNativeMethods.GetDiscardedNotificationCount(pipelineId, ref count));
            return count;
        }
        #endregion

        public void ClearInstallingInfo()
        {
            // This throws on failure, unlike the Set* registration calls, which only report
            // failures.
            ThrowResult(SafeNativeMethods.ClearInstallingInfo(pipelineId));
        }

        /// <summary>
        /// Reset the conditions given the set of conditions to reset. This is a partial
        /// version of <see cref="Reset"/>
        /// </summary>
        /// <param name="options">Conditions to reset</param>
        public void ResetConditions(WsPhoneHomeSessionOptions options)
        {
            // Unlike Reset, this keeps the current session and registered products and only clears
            // the conditions selected by options.
            ThrowResult(SafeNativeMethods.ResetConditions(pipelineId, (uint)options));
        }

        /// <summary>
        /// Returns the number of required products.
        /// </summary>
        /// <param name="messageId">message Id</param>
        public int GetProductRequiredCount(string messageId)
        {
            int count = 0;
            ThrowResult(SafeNativeMethods.GetProductRequiredCount(pipelineId, messageId, ref count));
            return count;
        }

        /// <summary>
        /// Gets the required product at the index. -1 for pending, 0 for failed, 1 for success
        /// </summary>
        /// <param name="messageId">message Id</param>
        /// <param name="index">Index into the list of required products. Valid indices are between 0 and GetProductRequiredCount(messageId).</param>
        /// <param name="product">A required product. The caller has to verify if the product is already installed.</param>
        /// <param name="version">A required product version.</param>
        /// <param name="requireInstall">Yes, if Product A needs to be installed with a specified version by the system, that this notification is associated with. No, indicates that the association is invalid.</param>
        /// <param name="status">Pending, Failed or Success based on the evaluation of the products during the notification check.</param>
        public void GetProductRequired(string messageId, int index,
            out string product, out string version, out InstallerRequirement requireInstall, out InstallStatus status)
        {
            object productId = Missing.Value;
            object versionId = Missing.Value;
            // These defaults exist only to satisfy the ref signature; the native call overwrites
            // them on success and throws otherwise.
            requireInstall = InstallerRequirement.NoProductRequirements;
            status = InstallStatus.Finished;
            ThrowResult(SafeNativeMethods.GetProductRequired(pipelineId, messageId, index, ref productId, ref versionId, ref requireInstall, ref status));
            product = productId.ToString();
            version = versionId.ToString();
        }

        /// <summary>
        /// Returns the number of required distributions for a message
        /// </summary>
        /// <param name="messageId">message Id</param>
        public int GetDistributionRequiredCount(string messageId)
        {
            int count = 0;
            ThrowResult(SafeNativeMethods.GetDistributionRequiredCount(pipelineId, messageId, ref count));
            return count;
        }

        /// <summary>
        /// Gets the required distribution at the index. -1 for pending, 0 for failed, 1 for success
        /// </summary>
        /// <param name="messageId">message Id</param>
        /// <param name="index">Index into the list of required distributions. Zero-based.</param>
        /// <param name="distGuid">A GUID representing a required dependency.</param>
        /// <param name="version">A version associated with the product referenced by productGuid.</param>
        /// <param name="distLang">The language of the distribution</param>
        /// <param name="requireInstall">Yes, if Product A needs to be installed with a specified version by the system, that this notification is associated with. No, indicates that the association is invalid.</param>
        /// <param name="status">Pending, Failed or Success based on the evaluation of the products during the notification check.</param>
        public void GetDistributionRequired(string messageId, int index,
            out string distGuid, out string version, out string distLang, out InstallerRequirement requireInstall, out InstallStatus status)
        {
            object distributionGuid = Missing.Value;
            object distributionVersion = Missing.Value;
            object distributionLang = Missing.Value;
            // These defaults exist only to satisfy the ref signature; the native call overwrites
            // them on success and throws otherwise.
            requireInstall = InstallerRequirement.NoProductRequirements;
            status = InstallStatus.Finished;
            ThrowResult(SafeNativeMethods.GetDistributionRequired(pipelineId, messageId, index, ref distributionGuid, ref distributionVersion, ref distributionLang, ref requireInstall, ref status));
            distGuid = distributionGuid.ToString();
            version = distributionVersion.ToString();
            distLang = distributionLang.ToString();
        }
    }
}
