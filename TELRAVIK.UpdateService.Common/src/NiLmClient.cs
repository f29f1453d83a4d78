using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using TELRAVIK.UpdateService.Common.Win32;

namespace TELRAVIK.UpdateService.Common
{
    /// <inheritdoc />
    public sealed class NiLmClient : INiLmClient
    {
        /// <summary>
        /// The <see cref="ILogger" />.
        /// </summary>
        private ILogger logger;

        /// <summary>
        /// The <see cref="IReport" />.
        /// </summary>
        private IReport report;

        /// <summary>
        /// The <see cref="IRegistryUtils" />.
        /// </summary>
        private IRegistryUtils registry;

        /// <summary>
        /// Initializes a new instance of the <see cref="NiLmClient" /> class.
        /// </summary>
        /// <param name="logger">The <see cref="ILogger" />.</param>
        /// <param name="report">The <see cref="IReport" />.</param>
        /// <param name="registry">The <see cref="IRegistryUtils" />.</param>
        public NiLmClient(ILogger logger, IReport report, IRegistryUtils registry)
        {
            this.logger = logger;
            this.report = report;
            this.registry = registry;
        }

        /// <inheritdoc />
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Do not allow exceptions to prevent Update Service from running. The error will be logged and reported.")]
        public AccessMode IsUpdateServiceAllowed()
        {
            // Starts fully enabled, so any failure path that does not set a mode leaves updates
            // allowed.
            AccessMode accessMode = AccessMode.FullyEnabled;
            try
            {
                // The three flags pass true for clock rollback, sentries and enhanced security;
                // disposal unloads the DLL on every path.
                using (NiLmClientDLL niLm = new NiLmClientDLL(this.logger, this.report, this.registry, true, true, true))
                {
                    // Timeout is 15000 ms (15 s) for the license query.
                    switch (niLm.IsUpdateServiceAllowed(15000))
                    {
                        case NiLmClientDLL.UpdateServiceResult.DeniedLocal:
                        case NiLmClientDLL.UpdateServiceResult.DeniedServer:
                        case NiLmClientDLL.UpdateServiceResult.DeniedTimeout:
                            accessMode = AccessMode.FullyDisabled;
                            break;
                        case NiLmClientDLL.UpdateServiceResult.GrantedServerInfoOnly:
                            accessMode = AccessMode.InformationalOnly;
                            break;
                        case NiLmClientDLL.UpdateServiceResult.GrantedServerCritDownloadUpgradeInfo:
                            accessMode = AccessMode.CriticalEnabled;
                            break;
                        case NiLmClientDLL.UpdateServiceResult.GrantedLocal:
                        case NiLmClientDLL.UpdateServiceResult.GrantedServer:
                        // Granted results and any value not listed keep full access.
                        default:
                            break;
                    }
                }
            }
            catch (UpdateServiceNonFatalException unsex)
            {
                // A license client DLL that cannot be loaded is only logged, not reported, and
                // leaves full access.
                if (unsex.GetErrorType == ErrorType.NilmClientLoadError)
                {
                    Record.Log(
                        this.logger, 
                        "NiLmClient.IsUpdateServiceAllowed", 
                        StringUtils.FormatInvariant("NiLmClient Query failed - {0}", unsex.ToString()));
                    return accessMode;
                }

                Record.ReportError(
                    this.report,
                    ErrorCode.NiLmClient_QueryFailed,
                    "NiLmClient.IsUpdateServiceAllowed",
                    false,
                    unsex,
                    "NiLmClient Query failed");
            }
            catch (Exception ex)
            {
                Record.ReportError(
                    this.report,
                    ErrorCode.NiLmClient_QueryFailed,
                    "NiLmClient.IsUpdateServiceAllowed",
                    false,
                    ex,
                    "NiLmClient Query failed");
            }

            return accessMode;
        }

        /// <summary>
        /// This class is a responsible for all DLL interactions.
        /// </summary>
        private class NiLmClientDLL : AstDisposable
        {
            /// <summary>
            /// The path to the dll
            /// </summary>
            private const string LicenseManagerCDll = "nilmClient.dll";

            /// <summary>
            /// Chosen when the process is 64-bit, because a 32-bit DLL cannot load into it.
            /// </summary>
            private const string LicenseManagerCDll64 = "nilmClient64.dll";

            private const string NILMClientPathKey = "ClientPath";

            /// <summary>
            /// The separator of server info entries.
            /// </summary>
            private const string ServerInfoEntrySeparator = "|";

            /// <summary>
            /// The key of status in server info.
            /// </summary>
            private const string ServerInfoStatusKey = "STATUS=";

            /// <summary>
            /// The success status value of server info.
            /// </summary>
            private const string ServerInfoStatusValueSuccess = "Success";

            /// <summary>
            /// The not-supported status value of server info.
            /// </summary>
            private const string ServerInfoStatusValueNotSupported = "NotSupported";

            /// <summary>
            /// The timeout status value of server info.
            /// </summary>
            private const string ServerInfoStatusValueTimeout = "Timeout";

            /// <summary>
            /// The handle to the loaded DLL.
            /// </summary>
            private readonly SafeLibraryHandle dllHandle;

            /// <summary>
            /// The license manager client handle.
            /// </summary>
            private readonly uint handle;

            /// <summary>
            /// The <see cref="ILogger"/>.
            /// </summary>
            private ILogger logger;

            /// <summary>
            /// The <see cref="IReport"/>.
            /// </summary>
            private IReport report;

            /// <summary>
            /// The <see cref="IRegistryUtils"/>.
            /// </summary>
            private IRegistryUtils registry;

            /// <summary>
            /// Initializes an instance of the <see cref="NiLmClientDLL" /> class.
            /// </summary>
            /// <param name="logger">The <see cref="ILogger" />.</param>
            /// <param name="report">The <see cref="IReport" />.</param>
            /// <param name="registry">The <see cref="IRegistryUtils" />.</param>
            /// <param name="clockRollbackAllowed">A value indicating whether to allow clock rollback check</param>
            /// <param name="useSentries">A value indicating whether to use sentries.</param>
            /// <param name="enhancedSecurity">A value indicating whether to enable enhanced security.</param>
            public NiLmClientDLL(ILogger logger, IReport report, IRegistryUtils registry, bool clockRollbackAllowed, bool useSentries, bool enhancedSecurity)
            {
                this.logger = logger;
                this.report = report;
                this.registry = registry;
                // The install path comes from the registry; if it is empty, LoadLibrary receives
                // an empty string and fails, which throws below.
                string dllPath = this.registry.GetRegistryKey(true, RegistryUtils.USRegKey.LicenseManager, NILMClientPathKey, string.Empty);
                if (!string.IsNullOrEmpty(dllPath))
                {
                    dllPath = EnsureTrailingBackslash(dllPath);
                    // Adds the client folder to the DLL search path so that its own dependencies
                    // load from there; it is reset right after LoadLibrary.
                    NativeMethods.SetDllDirectory(dllPath);
                    dllPath = Path.Combine(dllPath, Environment.Is64BitProcess ? LicenseManagerCDll64 : LicenseManagerCDll);
                }

                this.dllHandle = NativeMethods.LoadLibrary(dllPath);

                // Reset even when loading failed, so the process-wide search path does not stay
                // changed.
                NativeMethods.SetDllDirectory(null); // restore the default DLL search path.
                if (this.dllHandle != null && !this.dllHandle.IsInvalid)
                {
                    Record.Log(this.logger, "NiLmCLientApi.NiLmClientDLL", "DLL loaded successfully.");

                    // The Create export is not null-checked; a missing export fails on invocation
                    // and is caught below, which unloads the DLL.
                    CNiLmClient_Create create = NativeMethods.GetProcAddress<CNiLmClient_Create>(this.dllHandle, "CNiLmClient_Create");
                    try
                    {
                        // Heartbeats are always disabled and the attribute is 0; a non-zero return
                        // code throws through ThrowResult.
                        ThrowResult(create(clockRollbackAllowed, useSentries, enhancedSecurity, true, 0, out this.handle));
                    }
                    catch
                    {
                        // Ensure we clean up the NILM if we got an exception initializing it
                        this.CloseNiLm();
                        // Rethrown so that the outer caller maps the failure, after the DLL has
                        // been released.
                        throw;
                    }
                }
                else
                {
                    throw new UpdateServiceNonFatalException(
                        ErrorType.NilmClientLoadError, "NiLmClient DLL cannot be loaded from: {0}", dllPath);
                }
            }

            /// <summary>
            /// Formal return code type from NiLm DLL.
            /// </summary>
            public enum NiLmReturnCode
            {
                /// <summary>
                /// Success call.
                /// </summary>
                Success = 0,

                /// <summary>
                /// Exception error.
                /// </summary>
                ExceptionError = -1,

                /// <summary>
                /// Object not found error.
                /// </summary>
                ObjectNotFoundError = -2,

                /// <summary>
                /// Verification fal.
                /// </summary>
                VerificationFail = -3,

                /// <summary>
                /// Function not found error from the verified DLL.
                /// </summary>
                FunctionNotFound = -4,

                /// <summary>
                /// Verified DLL not found error.
                /// </summary>
                VerifiedDllNotFound = -5,

                /// <summary>
                /// NiLMTools version does not support the called method.
                /// </summary>
                NotSupported = -6,
            }
            
            /// <summary>
            /// The <see cref="UpdateService"/> querying result.
            /// </summary>
            public enum UpdateServiceResult
            {
                /// <summary>
                /// Granted by local cache.
                /// </summary>
                GrantedLocal = 0x40010000,

                /// <summary>
                /// Granted by server with full update information.
                /// </summary>
                GrantedServer = 0x40010001,

                /// <summary>
                /// Granted by server with only information update level.
                /// Only informational updates are allowed.
                /// </summary>
                GrantedServerInfoOnly = 0x40010021,

                /// <summary>
                /// Granted by server with criticl, download or upgrade update level.
                /// Only critical, download or upgrade updates are allowed.
                /// </summary>
                GrantedServerCritDownloadUpgradeInfo = 0x40010061,

                /// <summary>
                /// Denied by local cache.
                /// No updates are allowed.
                /// </summary>
                DeniedLocal = 0x40010010,

                /// <summary>
                /// Denied by server
                /// No updates are allowed.
                /// </summary>
                DeniedServer = 0x40010011,

                /// <summary>
                /// Denied by timeout of server querying or local file cache is corrupted.
                /// No updates are allowed.
                /// </summary>
                DeniedTimeout = 0x40010012,
            }
            
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            private delegate int CNiLmClient_Close(ref uint handle, int attribute);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            private delegate int CNiLmClient_Create(bool clockRollbackAllowed, bool useSentries, bool enhancedSecurity, bool disableHeartbeats, int attribute, out uint retVal);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            private delegate int CNiLmClient_IsUpdateServiceAllowed(uint handle, uint timeout, int attribute, out UpdateServiceResult retVal);
            
            /// <summary>
            /// Override method for disposing resources.
            /// </summary>
            protected override void DisposeResources()
            {
                this.CloseNiLm();
            }

            /// <summary>
            /// Closes NiLm.
            /// </summary>
            [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Exception will be logged and reported")]
            private void CloseNiLm()
            {
                try
                {
                    // A local copy is passed by ref so the native close can write to it without
                    // touching the readonly field.
                    uint closehandle = this.handle;
                    CNiLmClient_Close closeDelegate =
                        NativeMethods.GetProcAddress<CNiLmClient_Close>(this.dllHandle, "CNiLmClient_Close");

                    if (closeDelegate != null)
                    {
                        closeDelegate(ref closehandle, 0);
                    }

                    // The handle is closed once here; a second call finds it already closed and
                    // only logs.
                    if (!this.dllHandle.IsClosed)
                    {
                        this.dllHandle.Close();
                    }

                    if (this.dllHandle.IsClosed)
                    {
                        Record.Log(this.logger, "NiLmClientApi.CloseNiLm", "NiLmClient DLL unloaded successfully.");
                    }
                    else
                    {
                        // Reported as non-fatal, so a failed unload never stops the service.
                        Record.ReportError(
                            this.report,
                            ErrorCode.NiLmClient_CloseError,
                            "NiLmClientApi.CloseNiLm",
                            false,
                            null,
                            "NiLmClient DLL unloaded failed.");
                    }
                }
                catch (Exception ex)
                {
                    Record.ReportError(
                        this.report, ErrorCode.NiLmClient_CloseError, "NiLmClient.CloseNiLm", false, ex, "There was an exception while attempting to close NILM");
                }
            }

            /// <summary>Checks that the path ends with a backslash.</summary>
            /// <param name="path">The path.</param>
            /// <returns>An updated copy of the path guaranteed to end in a backslash.</returns>
            private static string EnsureTrailingBackslash(string path)
            {
                if (string.IsNullOrEmpty(path))
                {
                    return path;
                }

                if (path[path.Length - 1] == '\\')
                {
                    return path;
                }

                return path + "\\";
            }
            
            /// <summary>
            /// Gets information about result and error.
            /// </summary>
            /// <param name="returnValue">The return value from NiLm.</param>
            /// <param name="errorType">The error type.</param>
            /// <param name="errorMessage">The error message.</param>
            protected static void GetResultErrorInfo(int returnValue, out ErrorType errorType, out string errorMessage)
            {
                // Success maps to NoErrorMessage; ThrowResult treats every other code as an error.
                switch ((NiLmReturnCode)returnValue)
                {
                    case NiLmReturnCode.Success:
                        errorType = ErrorType.NoErrorMessage;
                        errorMessage = string.Empty;
                        break;

                    case NiLmReturnCode.VerifiedDllNotFound:
                    case NiLmReturnCode.FunctionNotFound:
                    case NiLmReturnCode.VerificationFail:
                    case NiLmReturnCode.ObjectNotFoundError:
                    case NiLmReturnCode.ExceptionError:
                        errorType = ErrorType.ConfigError;
                        errorMessage = StringUtils.FormatInvariant("NiLmClient DLL call failed: {0}", StringUtils.ToStringInvariant(returnValue));
                        break;

                    case NiLmReturnCode.NotSupported:
                        errorType = ErrorType.Unknown;
                        errorMessage = StringUtils.FormatInvariant("NiLmClient DLL call returned \"unsupported\": {0}", StringUtils.ToStringInvariant(returnValue));
                        break;

                    default:
                        errorType = ErrorType.Unknown;
                        errorMessage = StringUtils.FormatInvariant("NiLmClient DLL call failed: {0}", StringUtils.ToStringInvariant(returnValue));
                        break;
                }
            }

            /// <summary>
            /// It will throw exception if it is an error.
            /// </summary>
            /// <param name="returnValue">The return value.</param>
            protected static void ThrowResult(int returnValue)
            {
                ErrorType errorType;
                string errorMessage;

                GetResultErrorInfo(returnValue, out errorType, out errorMessage);
                if (errorType != ErrorType.NoErrorMessage)
                {
                    // Every failure is raised as ConfigError with the raw code, whatever type
                    // GetResultErrorInfo chose.
                    throw new UpdateServiceNonFatalException(ErrorType.ConfigError, "NiLmClient DLL call failed: {0}", StringUtils.ToStringInvariant(returnValue));
                }
            }

            /// <summary>
            /// Querying if the UpdateService is allowed to check for update.
            /// </summary>
            /// <param name="timeout">Timeout in ms for the query.</param>
            /// <returns>The statuc code.</returns>
            public UpdateServiceResult IsUpdateServiceAllowed(uint timeout)
            {
                UpdateServiceResult result;
                CNiLmClient_IsUpdateServiceAllowed allowedDelegate =
                    NativeMethods.GetProcAddress<CNiLmClient_IsUpdateServiceAllowed>(
                        this.dllHandle, "CNiLmClient_IsUpdateServiceAllowed");

                // An older client without this export is treated as granted by the local cache
                // rather than as an error.
                if (allowedDelegate != null)
                {
                    // Attribute 1 is passed to the query, whereas create and close pass 0.
                    ThrowResult(allowedDelegate(this.handle, timeout, 1, out result));
                }
                else
                {
                    result = UpdateServiceResult.GrantedLocal;
                }

                return result;
            }
        }
    }
}
