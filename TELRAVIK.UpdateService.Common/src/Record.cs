using System;
using System.Collections.Generic;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Logging and error reporting that tolerates a missing logger or report.
    /// </summary>
    public static class Record
    {
        public static void Log(ILogger logger, string methodName, string information, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                logger?.Log(methodName, information);
            }
            else
            {
                logger?.Log(methodName, information, args);
            }
        }

        public static void LogInfo(ILogger logger, string information, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                logger?.LogInfo(information);
            }
            else
            {
                logger?.LogInfo(information, args);
            }
        }

        /// <summary>
        /// Reports an error; addtolog is passed on as the report's userVisible flag.
        /// </summary>
        public static void ReportError(IReport report, ErrorCode errorCode, string methodName, bool addtolog, Exception innerException, string message, params object[] parameters)
        {
            report?.LogError(errorCode, methodName, addtolog, innerException, message, parameters);
        }

        /// <summary>
        /// The same call under the argument names the presenters use.
        /// </summary>
        public static void ReportError(IReport report, ErrorCode errorCode, string methodName, bool fatal, Exception exception, string comment)
        {
            ReportError(report, errorCode, methodName, fatal, exception, comment, new object[0]);
        }

        /// <summary>
        /// Records that an update was dropped from the results: in the log (addToLog), and as a
        /// "RemovedUpdate" group in the report (addToReport).
        /// </summary>
        public static void ReportRemovedUpdate(IContext context, Update update, string reason, bool addToLog = true, bool addToReport = false)
        {
            if (context == null || update == null)
            {
                return;
            }

            if (addToLog)
            {
                Log(context.Logger, "Record.ReportRemovedUpdate", "Removed update {0} ({1}): {2}", update.NameForLogging, update.Id, reason);
            }

            if (addToReport && context.Report != null)
            {
                var group = new ReportGroup("RemovedUpdate");
                group.AddEntry("updateId", update.Id);
                group.AddEntry("reason", reason);
                context.Report.LogCustomGroup(group);
            }
        }

        public static void ReportRemovedUpdates(IContext context, IEnumerable<Update> updates, string reason, bool addToLog = true, bool addToReport = false)
        {
            foreach (var update in RefUtils.EmptyIfNull(updates))
            {
                ReportRemovedUpdate(context, update, reason, addToLog, addToReport);
            }
        }
    }
}
