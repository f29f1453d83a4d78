/*
 * Base class for pipeline queries. Subclasses return integer status codes from _Submit, _Check,
 * _Cancel and optionally _Reset, and this class turns those codes into booleans, exceptions or
 * report entries. Each code that passes through IsQueryFinished or ThrowResult is stored in
 * LastReturnCode. When SimulatedResponse holds text, QuerySubmit and QueryCheck report the query
 * as finished without calling the subclass.
 */
namespace TELRAVIK.UpdateService.Common
{
    public abstract class PipelineBase : AstDisposable
    {
        protected IContext Context { get; set; }
        protected ILogger Logger { get { return Context.Logger; } }
        protected IReport Report { get { return Context.Report; } }

        /// <summary>
        /// Holds the raw code as an unsigned value, so a negative return such as -1 is stored as
        /// 4294967295 through the default unchecked conversion.
        /// </summary>
        public uint LastReturnCode { get; protected set; }

        protected PipelineBase(IContext context)
        {
            RefUtils.Validate(context, nameof(context));
            Context = context;
            LastReturnCode = 0;
        }

        public string SimulatedResponse { get; set; }

        protected abstract int _Submit(uint maxHits, uint timeout);
        protected abstract int _Check(uint wait);
        /// <summary>
        /// By default a reset returns 0, which GetResultErrorInfo treats as no error, so QueryReset
        /// does nothing unless a subclass overrides it.
        /// </summary>
        protected virtual int _Reset() { return 0; }
        protected abstract int _Cancel();

        #region QueryVersions
        public virtual bool QuerySubmit(uint maxHits, uint timeout)
        {
            // If SimulatedResponse is non-empty, the || short-circuits: _Submit is not called and
            // LastReturnCode is left as it was. QueryCheck follows the same rule.
            return !string.IsNullOrEmpty(SimulatedResponse) || IsQueryFinished(_Submit(maxHits, timeout));
        }
        public virtual bool QueryCheck(uint wait)
        {
            return !string.IsNullOrEmpty(SimulatedResponse) || IsQueryFinished(_Check(wait));
        }

        protected virtual bool IsQueryFinished(int returnValue)
        {
            LastReturnCode = (uint)returnValue;
            switch ((PipelineStatus)returnValue)
            {
                case PipelineStatus.Request_Complete: // PIPE_REQUEST_FINISHED
                    return true;
                case PipelineStatus.Request_Active: // PIPE_REQUEST_ACTIVE
                    return false;
                default:
                    // Any code other than Request_Complete or Request_Active goes to ThrowResult.
                    // This throws unless GetResultErrorInfo accepts the code, in which case the
                    // query is reported as not finished.
                    ThrowResult(returnValue);
                    return false; // Not reachable.
            }
        }

        public virtual void QueryCancel()
        {
            ThrowResult(_Cancel());
        }

        public virtual void QueryReset()
        {
            ThrowResult(_Reset());
        }

        protected virtual void GetResultErrorInfo(int returnValue, out ErrorType errorType, out string errorMessage)
        {
            switch (returnValue)
            {
                case 0:
                // Both 0 and this code count as success and produce no message. Every other value
                // becomes a PipelineDownError whose message is the value formatted with "x" after
                // a "0x" prefix.
                case 1073745922: // PPLDOWN_OFFLINE_REQUEST_COMPLETE
                    errorType = ErrorType.NoErrorMessage;
                    errorMessage = string.Empty;
                    break;
                default:
                    errorType = ErrorType.PipelineDownError;
                    errorMessage = "Pipeline Error: 0x" + StringUtils.ToStringInvariant(returnValue, "x");
                    break;
            }
        }

        protected virtual void ThrowResult(int returnValue)
        {
            LastReturnCode = (uint)returnValue;
            GetResultErrorInfo(returnValue, out ErrorType errorType, out string errorMessage);
            if (errorType != ErrorType.NoErrorMessage)
            {
                throw new UpdateServiceException(errorType, errorMessage);
            }
        }

        /// <summary>
        /// Unlike ThrowResult, this logs the error to the report, if a report exists, and does not
        /// throw. It returns true only for 0, so the other accepted success code is not logged but
        /// still returns false.
        /// </summary>
        protected virtual bool ReportResult(int returnValue, string caller, ErrorCode errorCode)
        {
            GetResultErrorInfo(returnValue, out ErrorType errorType, out string errorMessage);
            if (errorType != ErrorType.NoErrorMessage && Report != null)
            {
                Report.LogError(errorCode, caller, false, null, errorMessage);
            }
            return returnValue == 0;
        }
        #endregion
    }
}
