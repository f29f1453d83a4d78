using System;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Service singleton which acts as the central controller for reporting statistics and error information.
    /// </summary>
    public interface IReport : IDisposable
    {
        /// <summary>
        /// Perform the logging, if anything was stored in the report since the last call.
        /// </summary>
        void Submit();

        /// <summary>
        /// Resets the current report contents, to forget about any event that had happened
        /// since the last reset or submit.
        /// </summary>
        /// <remarks>
        /// The reasoning behind this is, that we don't want to go through several state machine phases
        /// to get back to the Update Check panel. It's easier to just clear the Report from here:
        /// It avoids triple writing, because of e.g. three or more downloads.
        /// </remarks>
        void Reset();

        /// <summary>
        /// Returns whether statistic reports are enabled or not.
        /// </summary>
        /// <value>Tells the status of statistics reporting.</value>
        bool IsStatisticReportingEnabled { get; }

        /// <summary>
        /// Returns whether error reports are enabled or not.
        /// </summary>
        /// <value>Tells the status of errors reporting.</value>
        bool IsErrorReportingEnabled { get; }

        /// <summary>
        /// Logs a custom group, used by the TEAM plugin
        /// </summary>
        /// <param name="group">The grouping information, contains it's name, and list of components.</param>
        void LogCustomGroup(ReportGroup group);

        /// <summary>
        /// Log errors
        /// </summary>
        /// <param name="errorCode">One of the predefined error codes.</param>
        /// <param name="methodName">One of the predefined method names.</param>
        /// <param name="userVisible">Set to true if this error shall appear as a GUI message as well.</param> 
        /// <param name="exception">Callstack of an exception, pass on <c>null</c> if no exception happened.</param>
        /// <param name="errorMessage">The message of the exception if not <c>null</c>. Will use otherwise the <paramref name="methodName"/>.</param>
        void LogError(ErrorCode errorCode, string methodName, bool userVisible, Exception exception, string errorMessage);

        /// <summary>
        /// Log errors
        /// </summary>
        /// <param name="errorCode">One of the predefined error codes.</param>
        /// <param name="methodName">One of the predefined method names.</param>
        /// <param name="userVisible">Set to true if this error shall appear as a GUI message as well.</param> 
        /// <param name="exception">Callstack of an exception, pass on <c>null</c> if no exception happened.</param>
        /// <param name="errorMessage">The message of the exception if not <c>null</c>. Will use otherwise the <paramref name="methodName"/>.</param>
        /// <param name="args">User arguments to the method.</param>
        void LogError(ErrorCode errorCode, string methodName, bool userVisible, Exception exception, string errorMessage, params object[] args);

        /// <summary>
        /// Date obtained from a server, when the response to a phone home event was received..
        /// </summary>
        /// <value>Date/time on server, with the same GMT offset as local machine.</value>
        DateTime ServerDate { get; set; }
    }
}
