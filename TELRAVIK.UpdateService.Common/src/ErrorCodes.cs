namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Error codes the start-up presenter reports under, beside those of ErrorCode.
    /// </summary>
    public static class ErrorCodes
    {
        public const ErrorCode EXECUTE_EXCEPTION = (ErrorCode)1001;
        public const ErrorCode LOAD_CACHE_ERROR = (ErrorCode)1002;
        public const ErrorCode UNKNOWN_ERROR = (ErrorCode)1003;
        public const ErrorCode SET_LOCALE_ERROR = (ErrorCode)1004;
        public const ErrorCode UpgradeFailure = (ErrorCode)1005;
        public const ErrorCode FailedToReregisterUpdateServiceTask = (ErrorCode)1006;
        public const ErrorCode NETWORK_ERROR = (ErrorCode)1007;
    }
}
