#define CODE_ANALYSIS
namespace TELRAVIK.UpdateService.UpdateEngine
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    using TELRAVIK.UpdateService.Common;
    using TELRAVIK.UpdateService.Common.Win32;

    using static TELRAVIK.UpdateService.Common.WebPipelineLoader;

    /// <summary>
    /// Class that encapsulates the PInvoke interactions with belmelix
    /// </summary>
    public class SerialNumberApi : PipelineBase, ISerialNumberApi
    {
        #region Constants

        /// <summary>
        /// Name passed to WsSnOpen as the library name. The P/Invoke declarations use
        /// SafeNativeMethods.dllName instead, so a rename has to change both places.
        /// </summary>
        private const string SerialNumberLib = "belmelix";

        /// <summary>
        /// Library version reported to WsSnOpen. Nothing here checks that the loaded DLL actually
        /// matches it.
        /// </summary>
        private const string SerialNumberLibVersion = "16.0.0";

        // This value is useful for string buffers in API calls
        private const int BufferSize = 255;

        // WSSN_S_ALL_CACHE_VALID
        private const int AllCacheValidReturnValue = 0x40002001;
        #endregion

        #region Data

        /// <summary>
        /// Serial number library.
        /// </summary>
        private SafeLibraryHandle serialNumberLibrary;

        /// <summary>
        /// BELMELIX pipeline ID.
        /// </summary>
        private int pipelineId;
        #endregion

        /// <summary>
        /// Initializes a new instance of the SerialNumberApi class.
        /// </summary>
        /// <param name="context">Context: version info, logging interface.</param>
        public SerialNumberApi(IContext context)
            : base(context)
        {
            // The DLL is loaded explicitly at construction, before any P/Invoke call runs. The
            // handle is held so DisposeResources can close it once the session has ended.
            this.serialNumberLibrary = LoadDll($"{SerialNumberLib}.dll");
        }

        #region ISerialNumberApi Members

        /// <summary>
        /// Gets the number of serial numbers.
        /// </summary>
        public int SerialNumberCount
        {
            get
            {
                // If the native call fails, ReportResult does not stop execution here, so count
                // stays 0 and callers see an empty list.
                uint count = 0;
                this.ReportResult(
                    SafeNativeMethods.WsSnGetSerialNumberCount(this.pipelineId, out count),
                    "SerialNumberAPI:SerialNumberCount",
                    ErrorCode.SerialNumberCountError);

                // Convert.ToInt32 throws OverflowException when the native count is above
                // int.MaxValue, rather than letting it wrap to a negative number.
                return Convert.ToInt32(count);
            }
        }
        #endregion

        /// <summary>
        /// Dispose native resources: dll handle, session id from belmelix.
        /// </summary>
        protected override void DisposeResources()
        {
            base.DisposeResources();
            // The session is closed before the library handle is released. WsSnClose lives in that
            // DLL, so reversing these two steps would call into an unloaded module.
            this.ReportResult(SafeNativeMethods.WsSnClose(this.pipelineId), "SerialNumberApi.Dispose", ErrorCode.SerialNumberApiDisposeError);

            // Guards against a null or already-closed handle, so a second dispose does not close
            // it twice. The WsSnClose call above is not guarded in the same way.
            if ((this.serialNumberLibrary != null) && (!this.serialNumberLibrary.IsClosed))
            {
                this.serialNumberLibrary.Close();
            }
        }

        #region ISerialNumberApi Members

        /// <summary>
        /// Initialize the serial number engine. It initializes belmelix.dll.
        /// </summary>
        /// <returns>True if successfully loaded belmelix.dll. False otherwise.</returns>
        public bool Open()
        {
            // pipelineId is written through the out parameter here. Every later native call uses
            // it, so Open must succeed before any other member is used.
            bool status = this.ReportResult(
                SafeNativeMethods.WsSnOpen(
                    "TELRAVIK Update Service", 
                    this.Context.UpdateServiceVersionLong.ToString(), 
                    SerialNumberLib, 
                    SerialNumberLibVersion, 
                    LocaleUtils.CurrentLocaleString,
                    out this.pipelineId),
                "SerialNumberAPI:SerialNumberAPI",
                ErrorCode.SerialNumberInit);

            // Each step runs only if the previous one succeeded. The cache is cleared first so the
            // sync that follows starts from an empty cache.
            if (status)
            {
                status = this.ReportResult(SafeNativeMethods.WsSnClearCache(this.pipelineId), "SerialNumberAPI:SerialNumberAPI", ErrorCode.SerialNumberInit);
            }

            if (status)
            {
                // BS 3101743
                status = this.ReportResult(SafeNativeMethods.WsSnSyncWithNilm(this.pipelineId), "SerialNumberAPI:SerialNumberAPI", ErrorCode.SerialNumberInit);
            }

            return status;
        }

        /// <summary>
        /// Asynchronous call to update serial number information from the server.
        /// </summary>
        /// <param name="maxHits">Maximum number of hits for one query. MaxValue means all results. BEWARE website service might not support that number.</param>
        /// <param name="timeout">Timeout in milliseconds. If timeout reached, query will be aborted.</param>
        /// <returns>True for success, false for failure.</returns>
        protected override int _Submit(uint maxHits, uint timeout)
        {
            // WsSnQuerySubmit does not have maxHit parameter because query is cache-based and not search.
            return SafeNativeMethods.WsSnQuerySubmit(this.pipelineId, timeout);
        }

        /// <summary>
        /// Check if asynchronous query is finished.
        /// This call is not blocking.
        /// Should be called repeatedly until returns true.
        /// Should be called at a regular interval (preferably from a timer).
        /// </summary>
        /// <param name="wait">How many milliseconds should WsSnQueryCheck wait for the query to finish.</param>
        /// <returns>True for completed, false for still in progress.</returns>
        protected override int _Check(uint wait)
        {
            // Returns the raw native code. UpdateCacheFinished maps that code to finished, in
            // progress or error.
            return SafeNativeMethods.WsSnQueryCheck(this.pipelineId, wait);
        }

        /// <summary>
        /// Cancel asynchronous query.
        /// </summary>
        /// <returns>Return value as documented by particular web pipeline API.</returns>
        protected override int _Cancel()
        {
            // Returns the raw native code without reporting it. QueryCancel in the base class
            // decides how that code is handled.
            return SafeNativeMethods.WsSnQueryCancel(this.pipelineId);
        }

        /// <summary>
        /// Gets error type and message from a specified return value received from the web service API.
        /// </summary>
        /// <param name="returnValue">Return value from the web service API.</param>
        /// <param name="errorType">[out] Parameter will contain the error type of the return value</param>
        /// <param name="errorMessage">[out] Parameter will contain the error message of the return value</param>
        protected override void GetResultErrorInfo(int returnValue, out ErrorType errorType, out string errorMessage)
        {
            // BS 3762057
            switch (returnValue)
            {
                // WSSN_S_ALL_CACHE_VALID
                case AllCacheValidReturnValue:
                    // This code signals success even though it differs from the plain success
                    // value. Mapping it here means ReportResult does not log it as an error.
                    errorType = ErrorType.Success;
                    errorMessage = string.Empty;
                    break;
                default:
                    // Every other return code keeps the error mapping from the base class.
                    base.GetResultErrorInfo(returnValue, out errorType, out errorMessage);
                    break;
            }
        }

        /// <summary>
        /// Gets the serial number using the specified index.
        /// </summary>
        /// <param name="index">0-based index.</param>
        /// <returns>String containing Serial Number or null in case of error.</returns>
        public string GetSerialNumber(int index)
        {
            // Missing.Value stays in place if the call fails, so ToString returns that object's
            // text rather than null, whatever the summary says.
            object serialNumber = System.Reflection.Missing.Value;
            this.ReportResult(
                SafeNativeMethods.WsSnGetSerialNumberVariant(this.pipelineId, index, ref serialNumber),
                "SerialNumberAPI:GetSerialNumber",
                ErrorCode.SerialNumberGetNumberError);
            // ToString is called on the result without a null check. If the native side stores
            // null, this line throws NullReferenceException.
            return serialNumber.ToString();
        }

        /// <summary>
        /// Gets the name of the product corresponding to the specified serial number.
        /// </summary>
        /// <param name="serialNumber">Serial number see SerialNumberAPI:Serial number).</param>
        /// <returns>String containing Product Name or null in case of error.</returns>
        public string GetSerialNumberProduct(string serialNumber)
        {
            // Same failure behaviour as GetSerialNumber: a failed call returns the text of
            // Missing.Value rather than null.
            object name = System.Reflection.Missing.Value;
            this.ReportResult(
                SafeNativeMethods.WsSnGetProductNameVariant(this.pipelineId, serialNumber, ref name),
                "SerialNumberAPI:GetSerialNumberProduct",
                ErrorCode.SerialNumberGetProductError);
            return name.ToString();
        }

        /// <summary>
        /// Gets the serial number's applicability for SSP.
        /// </summary>
        /// <param name="serialNumber">Serial number.</param>
        /// <returns>Valid SSPs only apply to software SSPs.</returns>
        public SerialNumberSspStatus GetSerialNumberSspStatus(string serialNumber)
        {
            // The order of checks matters. VALID wins outright; only an invalid SSP leads to the
            // second query about expiry.
            bool sspStatus = false;
            if (this.ReportResult(
                SafeNativeMethods.WsSnGetSSPStatus(this.pipelineId, serialNumber, ref sspStatus),
                "SerialNumberAPI:GetSerialNumberSSPStatus",
                ErrorCode.SerialNumberGetSspError))
            {
                if (sspStatus)
                {
                    return SerialNumberSspStatus.VALID;
                }

                // SSP is invalid, need to retrieve deeper information based on SSP expiration
                bool sspExpired = true;
                // sspExpired starts as true. A failed query is therefore excluded explicitly here,
                // so a query failure is never reported as EXPIRED.
                bool queryHealthy = this.ReportResult(
                                        SafeNativeMethods.WsSnGetSSPExpired(this.pipelineId, serialNumber, ref sspExpired),
                                        "SerialNumberAPI:GetSerialNumberSSPStatus",
                                        ErrorCode.SerialNumberGetSspError);
                // An SSP that is invalid but not expired, or whose expiry query failed, falls
                // through to INVALID below.
                if (queryHealthy && sspExpired)
                {
                    return SerialNumberSspStatus.EXPIRED;
                }
            }

            // If we can't determine the serial number's SSP status, assume it
            // to be invalid for now.
            return SerialNumberSspStatus.INVALID;
        }

        /// <summary>
        /// Gets the serial number's registration status.
        /// </summary>
        /// <param name="serialNumber">Serial number.</param>
        /// <returns>True = registered to the authenticated user, false = not registered.</returns>
        public bool GetSerialNumberRegistrationStatus(string serialNumber)
        {
            // If the call fails, the result is false, which means unregistered.
            bool regStatus = false;
            this.ReportResult(
                SafeNativeMethods.WsSnGetRegistrationStatus(this.pipelineId, serialNumber, ref regStatus),
                "SerialNumberAPI:GetSerialNumberRegistrationStatus",
                ErrorCode.SerialNumberGetRegStatusError);
            return regStatus;
        }

        /// <summary>
        /// Gets whether the specified serial number is hardware type serial number.
        /// </summary>
        /// <param name="serialNumber">Serial number.</param>
        /// <returns>True = hardware serial number, false = non hardware serial number.</returns>
        public bool GetSerialNumberIsHardware(string serialNumber)
        {
            // If the call fails, the result is false, which means not hardware. The variable name
            // is reused from the registration query.
            bool regStatus = false;
            this.ReportResult(
                SafeNativeMethods.WsSnGetIsHardware(this.pipelineId, serialNumber, ref regStatus),
                "SerialNumberAPI:GetSerialNumberIsHardware",
                ErrorCode.SerialNumberGetIsHardwareError);
            return regStatus;
        }

        /// <summary>
        /// Gets the SSP expiration for specified serial number.
        /// </summary>
        /// <param name="serialNumber">Serial number.</param>
        /// <returns>DateTime containing SSP expiration.</returns>
        public DateTime GetSerialNumberSspExpires(string serialNumber)
        {
            // The expiry arrives as a variant and is read back through its string form.
            object expDate = System.Reflection.Missing.Value;
            if (this.ReportResult(
                SafeNativeMethods.WsSnGetSSPExpirationVariant(this.pipelineId, serialNumber, ref expDate),
                "SerialNumberAPI:GetSerialNumberSSPExipires",
                ErrorCode.SerialNumberGetSspExpirationError))
            {
                // An empty expiry is treated as "no date" and reported as MinValue. Callers
                // compare against MinValue, so it always loses.
                if (string.IsNullOrEmpty(expDate.ToString()))
                {
                    return DateTime.MinValue;
                }

                // The date is parsed with the invariant culture, so the native string must be in
                // an invariant format. A string that does not parse throws FormatException to the
                // caller.
                return Convert.ToDateTime(expDate.ToString(), System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                // A failed query also returns MinValue, so callers cannot tell it apart from "no
                // expiry".
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Gets the number of entitled products for the specified serial number.
        /// </summary>
        /// <param name="serialNumber">Serial number.</param>
        /// <returns>Count of entitled products.</returns>
        public int GetSerialNumberEntitledProductsCount(string serialNumber)
        {
            // If the call fails, the count stays 0, which means no entitled products.
            uint count = 0;
            this.ReportResult(
                SafeNativeMethods.WsSnGetEntitledProductsCount(this.pipelineId, serialNumber, out count),
                "SerialNumberAPI:GetSerialNumberEntitledProductsCount",
                ErrorCode.SerialNumberGetEntitledProductsCountError);
            return Convert.ToInt32(count);
        }

        /// <summary>
        /// Gets the name of specified entitled product for the specified serial number.
        /// </summary>
        /// <param name="serialNumber">Serial number.</param>
        /// <param name="productIndex">Product index.</param>
        /// <returns>Product name.</returns>
        public string GetSerialNumberEntitledProductName(string serialNumber, int productIndex)
        {
            // productIndex is expected to be below GetSerialNumberEntitledProductsCount for the
            // same serial.
            object productName = System.Reflection.Missing.Value;
            this.ReportResult(
                SafeNativeMethods.WsSnGetEntitledProductNameVariant(this.pipelineId, serialNumber, productIndex, ref productName),
                "SerialNumberAPI:GetSerialNumberEntitledProductName",
                ErrorCode.SerialNumberGetEntitledProductNameError);
            return productName.ToString();
        }

        /// <summary>
        /// Gets the version of specified entitled product for the specified serial number.
        /// </summary>
        /// <param name="serialNumber">Serial number.</param>
        /// <param name="productIndex">Product index.</param>
        /// <returns>Product version.</returns>
        public string GetSerialNumberEntitledProductVersion(string serialNumber, int productIndex)
        {
            // The version is returned as the raw string. The manager parses it with VersionUtils.
            object version = System.Reflection.Missing.Value;
            this.ReportResult(
                SafeNativeMethods.WsSnGetEntitledProductVersionVariant(this.pipelineId, serialNumber, productIndex, ref version),
                "SerialNumberAPI:GetSerialNumberEntitledProductVersion",
                ErrorCode.SerialNumberGetEntitledProductVersionError);
            return version.ToString();
        }

        /// <summary>
        /// Sets serial number in the engine.
        /// Besides setting the serial number, it will also get the SSP status and registration status. Internally this operation will make web calls.
        /// This operation is asynchronous, it will return immediately.
        /// The status retrieved during this call can be retrieved after WaitForSerialNumberSetting() method is called.
        /// </summary>
        /// <param name="serialNumber">Serial number.</param>
        /// <param name="productName">Product name.</param>
        /// <param name="isHardware">True for hardware serial number, false otherwise.</param>
        /// <returns>True for success, false otherwise.</returns>
        public bool SetSerialNumber(string serialNumber, string productName, bool isHardware)
        {
            return this.ReportResult(
                SafeNativeMethods.WsSnSetSerialNumber(this.pipelineId, serialNumber, productName, isHardware),
                "SerialNumberAPI:SetSerialNumber",
                ErrorCode.SerialNumberSetSerialError);
        }

        /// <summary>
        /// Begins updating the serial number cache from the web.
        /// </summary>
        /// <param name="timeout">Timeout in milliseconds, zero implies no timeout.</param>
        /// <returns>True if the update process successfully began, false otherwise.</returns>
        public bool UpdateCache(uint timeout)
        {
            // maxHits is passed as 0 because _Submit ignores it; the query works from the cache.
            return this.QuerySubmit(0, timeout);
        }

        /// <summary>
        /// Checks if the cache update process has finished.
        /// </summary>
        /// <returns>True if the cache update process has finished, false otherwise.</returns>
        public bool UpdateCacheFinished()
        {
            // Waits 10 ms inside the native check, so this call blocks only briefly.
            int result = this._Check(10);

            // AllCacheValid counts as finished, the same as Success. ErrorInProgress is the only
            // code that means keep polling.
            switch ((SerialNumberReturnCode)result)
            {
                case SerialNumberReturnCode.Success:
                case SerialNumberReturnCode.AllCacheValid:
                    return true;

                case SerialNumberReturnCode.ErrorInProgress:
                    return false;
            }

            // Any other code goes to ThrowResult. The return false after it is reached only if
            // ThrowResult does not throw.
            this.ThrowResult(result);

            return false;
        }

        /// <summary>
        /// Cancels the current cache update operation.
        /// </summary>
        public void CancelUpdateCache()
        {
            this.QueryCancel();
        }

        #region Software Activation

        /// <summary>
        /// Add a licensed product to the list to activate.  Invalid input will be
        /// reported as an error.
        /// </summary>
        /// <param name="packageName">Package name of the product to activate.</param>
        /// <param name="version">Version of the product to activate.</param>
        /// <param name="serialNumber">Serial number for which the license applies.</param>
        public void AddFeatureForActivation(string packageName, AstVersion version, string serialNumber)
        {
            // A null version is sent as an empty string, because the native call takes a string.
            string scrubbedVersion = version != null ? version.ToString() : string.Empty;
            this.ReportResult(
                SafeNativeMethods.WsSnAddFeatureForActivation(this.pipelineId, packageName, scrubbedVersion, serialNumber),
                "SerialNumberAPI:AddFeatureForActivation",
                ErrorCode.SerialNumberAddFeatureForActivationError);
        }

        /// <summary>
        /// Sends all the previously added featues for activation.
        /// </summary>
        /// <param name="registerUserInformation">Indicates whether user wants to register the activated product.</param>
        /// <param name="sendEmailConfirmation">Indicates whether user wants to send email confirmation after activation.</param>
        /// <param name="abortSignal">User-controlled flag for aborting the operation.</param>
        /// <returns>The result of the activation.</returns>
        public WsMultipleActivationResult ActivateFeatures(bool registerUserInformation, bool sendEmailConfirmation, ref bool abortSignal)
        {
            // The result starts as Error, so a failed native call reports Error rather than
            // Success.
            WsMultipleActivationResult success = WsMultipleActivationResult.Error;
            this.ReportResult(
                SafeNativeMethods.WsSnActivateFeatures(this.pipelineId, registerUserInformation, sendEmailConfirmation, ref abortSignal, ref success),
                "SerialNumberAPI:ActivateFeatures",
                ErrorCode.SerialNumberActivateFeaturesError);
            // abortSignal is passed by ref, so the native side can read a change made while it
            // runs.
            return success;
        }

        /// <summary>
        /// Gets the result of an activation call from an automatically assigned index.
        /// </summary>
        /// <param name="featureIndex">The feature index for which to get the result.</param>
        /// <returns>The result of the activation.</returns>
        public WsSingleActivationResult GetFeatureActivationResult(ulong featureIndex)
        {
            // The result starts as NotAttempted and stays that way when the native call fails.
            WsSingleActivationResult success = WsSingleActivationResult.NotAttempted;
            this.ReportResult(
                SafeNativeMethods.WsSnGetFeatureActivationResult(this.pipelineId, featureIndex, ref success),
                "SerialNumberAPI:GetFeatureActivationResult",
                ErrorCode.SerialNumberGetFeatureActivationResultError);
            return success;
        }

        /// <summary>
        /// Clears the internal list of features to activate.
        /// </summary>
        public void ClearFeaturesForActivation()
        {
            this.ReportResult(
                SafeNativeMethods.WsSnClearFeaturesForActivation(this.pipelineId),
                "SerialNumberAPI:ClearFeaturesForActivation",
                ErrorCode.SerialNumberClearFeaturesForActivationError);
        }
        #endregion

        #endregion

        /// <summary>
        /// SuppressUnmanagedCodeSecurity skips the per-call stack walk for unmanaged code
        /// permission.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        private static class SafeNativeMethods
        {
            /// <summary>
            /// Must name the same library that SerialNumberLib loads.
            /// </summary>
            public const string dllName = "belmelix.dll";

            private const CallingConvention callingConvention = CallingConvention.Cdecl;
            private const CharSet charSet = CharSet.Unicode;
            /// <summary>
            /// Native booleans are marshalled as one byte, not as the default four-byte BOOL.
            /// Changing this would misread the flags.
            /// </summary>
            private const UnmanagedType boolType = UnmanagedType.U1;

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnOpen(string swApp, string swAppVer, string swLib, string swLibVer, string locale, out int id);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnClose(int sessionId);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnSyncWithNilm(int sessionId);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnClearCache(int sessionId);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnQuerySubmit(int sessionId, uint timeout);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnQueryCheck(int sessionId, uint wait);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnQueryCancel(int sessionId);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnGetSerialNumberCount(int sessionId, out uint count);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnGetSerialNumberVariant(int sessionId, int serialNumberIndex, ref object serialNumber);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnGetProductNameVariant(int sessionId, string serialNumber, ref object name);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnGetSSPStatus(int sessionId, string serialNumber, [MarshalAs(boolType)]ref bool status);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnGetSSPExpired(int sessionId, string serialNumber, [MarshalAs(boolType)]ref bool isSSPExpired);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnGetSSPExpirationVariant(int sessionId, string serialNumber, ref object expiration);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnGetRegistrationStatus(int sessionId, string serialNumber, [MarshalAs(boolType)]ref bool status);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnGetIsHardware(int sessionId, string serialNumber, [MarshalAs(boolType)]ref bool isHardware);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnGetEntitledProductsCount(int sessionId, string serialNumber, out uint count);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnGetEntitledProductNameVariant(int sessionId, string serialNumber, int productIndex, ref object name);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnGetEntitledProductVersionVariant(int sessionId, string serialNumber, int productIndex, ref object version);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnSetSerialNumber(int sessionId, string serialNumber, string productName, [MarshalAs(boolType)]bool isHardware);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnAddFeatureForActivation(int sessionId, string packageName, string version, string serialNumber);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnActivateFeatures(
                int sessionId,
                [MarshalAs(boolType)] bool registerUserInformation,
                [MarshalAs(boolType)] bool sendEmailConfirmation,
                [MarshalAs(boolType)] ref bool abortSignal,
                ref WsMultipleActivationResult activationResult);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnGetFeatureActivationResult(int sessionId, ulong featureIndex, ref WsSingleActivationResult returnedSuccess);

            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet, CallingConvention = callingConvention)]
            public static extern int WsSnClearFeaturesForActivation(int sessionId);
        }
    }
}
