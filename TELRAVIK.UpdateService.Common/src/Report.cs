using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Runtime.InteropServices;
using TELRAVIK.UpdateService.Common.Win32;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Encapsulates communications to diagnostic reporting tools.
    /// </summary>
    public class Report : PipelineBase, IReport
    {
        /// <summary>
        /// If the report fails, all subsequent calls to create a report within our process are
        /// still attempted to reduce false negatives. This flag is used to only report the
        /// failure once to reduce noise.
        /// </summary>
        int pipelineId;
        /// <summary>
        /// Set only while ReportResult is logging a failure, so a pipeline error raised by that
        /// same LogError call returns early instead of recursing.
        /// </summary>
        bool reportingCheckedResult = false;

        bool statisticReportingEnabled = true;
        bool errorReportingEnabled = true;
        bool reportingToPipelineEnabled = true;
        bool reportingToFileEnabled = true;
        string reportFileName = string.Empty;
        DateTime serverDate = DateTime.UtcNow;
        DateTime localDate = DateTime.UtcNow;

        SafeLibraryHandle reportLibrary;

        /// <summary>
        /// The date and time of the time source. It is calculated by adding the
        /// local time to the initial time source's testampt.
        /// </summary>
        public DateTime ServerDate
        {
            get
            {
                // Elapsed local UTC time since the setter ran is added to the server stamp.
                // Example: set to 12:00:00 and read 90 s later gives 12:01:30.
                TimeSpan timeDifference = DateTime.UtcNow.Subtract(localDate);
                return serverDate.Add(timeDifference);
            }
            set
            {
                // Both fields are stamped together so the offset starts at zero when the value is
                // set.
                serverDate = value;
                localDate = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Loads the reporting library and opens the report for the Update Service.
        /// </summary>
        /// <param name="context">The services of the Update Service</param>
        public Report(IContext context) : base(context)
        {
            RefUtils.Validate(context, nameof(context));
            context.Report = this;

            // Loaded here, ahead of the first P/Invoke in Reset, so the DllImport calls resolve
            // against this library.
            reportLibrary = WebPipelineLoader.LoadDll("niwsrp.dll");

            // The flags and the file name must be copied before SetupLogFile and Reset, because
            // both read them.
            reportingToFileEnabled = context.IsReportingToFileEnabled;
            reportingToPipelineEnabled = context.IsReportingToPipelineEnabled;
            reportFileName = context.ReportFile;

            if (reportingToFileEnabled)
            {
                SetupLogFile();
            }

            // First time initilization of the report
            Reset();
        }

        /// <summary>
        /// Allow derivatives to do resource cleanup within our dispose pattern.
        /// </summary>
        protected override void DisposeResources()
        {
            base.DisposeResources();

            //TELRAVIK Subsystem
            if (reportingToPipelineEnabled)
            {
                SafeNativeMethods.WsReportClose(pipelineId, false);
            }

            // The library is freed after WsReportClose, because the native close lives inside it.
            if (reportLibrary != null && !reportLibrary.IsClosed)
            {
                reportLibrary.Close();
            }
        }

        #region HealthClient Status, etc.

        protected override int _Submit(uint maxHits, uint timeout)
        {
            return SafeNativeMethods.WsReportLaunchSubmitProcess(pipelineId, timeout);
        }

        protected override int _Check(uint wait)
        {
            return SafeNativeMethods.WsReportCheck(pipelineId, wait);

        }

        protected override int _Reset()
        {
            return SafeNativeMethods.WsReportReset(pipelineId);
        }

        protected override int _Cancel()
        {
            return SafeNativeMethods.WsReportCancel(pipelineId);
        }

        #endregion

        #region IReport Members

        /// <summary>
        /// Submits the report.
        /// </summary>
        public void Submit()
        {
            // The maxHits argument is not used by _Submit; only the 60000 ms timeout reaches the
            // native call.
            _Submit(uint.MaxValue, 60000);
        }

        /// <summary>
        /// Reset report pipelineid. 
        /// </summary>
        public void Reset()
        {
            // Entire reporting to this healthclient is disabled if the first call fails.
            if (reportingToPipelineEnabled)
            {
                // If there is a pipelineId, close it.
                if (pipelineId != 0)
                {
                    // The old id is closed without submitting before a new one is opened, so at
                    // most one pipeline id is held at a time.
                    ReportResult(SafeNativeMethods.WsReportClose(pipelineId, false));
                }

                // Open a connection to the reporting pipeline.   This creates a pipelineId.
                reportingToPipelineEnabled = ReportResult(
                    SafeNativeMethods.WsReportOpen2(
                        "TELRAVIK Update Service",
                        Context.UpdateServiceVersionLong.ToString(),
                        string.Empty, // Application library name
                        string.Empty, // Application library version
                        LocaleUtils.CurrentLocaleString,
                        1,
                        out pipelineId));
            }
        }

        #endregion

        #region IStatisticReporting Members
        /// <summary>
        /// Gets a value indicating whether the UpdateService has
        /// Statistic Reporting enabled.
        /// </summary>
        public bool IsStatisticReportingEnabled
        {
            // Either sink is enough, but the statistic switch must also be on.
            get { return (reportingToPipelineEnabled || reportingToFileEnabled) && statisticReportingEnabled; }
        }
        #endregion

        #region IErrorReporting Members
        /// <summary>
        /// Gets a value indicating whether the UpdateService has
        /// Error Reporting enabled.
        /// </summary>
        public bool IsErrorReportingEnabled
        {
            get { return (reportingToPipelineEnabled || reportingToFileEnabled) && errorReportingEnabled; }
        }
        #endregion

        #region private functions
        /// <summary>
        /// Check the current status on whether reporting is enabled.
        /// </summary>
        /// <returns>true if it enabled.</returns>
        private bool IsReportingEnabled()
        {
            // True when at least one sink and at least one kind of reporting are on; the Query
            // overrides use this to skip the backing queue.
            return (reportingToPipelineEnabled || reportingToFileEnabled)
                && (statisticReportingEnabled || errorReportingEnabled);
        }

        /// <summary>
        /// Logs an error for any return value of the reporting library that denotes a failure.
        /// </summary>
        /// <param name="returnValue">HealthClient  return value</param>
        /// <returns>the true if there was no error.</returns>
        private bool ReportResult(int returnValue)
        {
            // No Error
            if (returnValue == 0 ||
                 pipelineId == 0 ||           // Report wasn't opened.  Can't log error.
                 reportingCheckedResult)      // We're already reporting the error.  Don't report multiple times.
            {
                return true;
            }

            reportingCheckedResult = true;
            // LogError goes back through LogCustomGroup and WsReport calls, which land here again;
            // the flag set just above stops that loop after one level.
            LogError(ErrorCode.Report_PipelineError, "Report Error", false, null, "Error Code 0x{0}", returnValue.ToStringInvariant("x"));
            // Cleared again so a later, unrelated failure is still logged once.
            reportingCheckedResult = false;

            return false;
        }

        /// <summary>
        /// Checks whether the user provided a valid group object
        /// </summary>
        /// <param name="group">A group object to check</param>
        /// <returns>Whether group was valid</returns>
        private static bool IsGroupValid(ReportGroup group)
        {
            // An empty name or a group with no entries is rejected; a null group throws on the
            // Name access, and the calling LogCustomGroup does not catch it.
            if (group.Name == null || String.IsNullOrEmpty(group.Name) || (!group.Entries.Any()))
            {
                return false;
            }

            foreach (ReportEntry entry in group.Entries)
            {
                // Entries are only checked for a name; a null or empty Value passes.
                if (String.IsNullOrEmpty(entry.Name))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Logs a custom group to the TELRAVIK Test Report.
        /// </summary>
        /// <param name="group">Group to log to the TELRAVIK Test Report.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "IsGroupValid validates that the group is not null")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Do not want reporting exceptions to halt execution.")]
        public void LogCustomGroup(ReportGroup group)
        {
            if (IsReportingEnabled())
            {
                // Validate the group before use.
                if (!IsGroupValid(group))
                {
                    LogError(ErrorCode.Report_LogGroupError, "Report Error", false, null, "Invalid report group object");
                    return;
                }

                // Each group report needs a group ID. This gets assigned by the Healthclient
                // after we create a group report and pass in the group name. However, the group
                // report membership function requires us to pass by reference. C#'s solution
                // is an out parameteter. We're still declaring the variable here so that we can
                // pass it in by reference.
                int groupId = 0; 
                    
                try
                {
                    // Build Log File
                    if (reportingToFileEnabled)
                    {
                        WriteToLogFile(StringUtils.FormatInvariant("\n{0} - {1}", group.Name, DateTime.Now));
                    }

                    // NIUpdateService Report
                    if (reportingToPipelineEnabled)
                    {
                        // A failed group create is logged through ReportResult but does not throw,
                        // so entries are still added using whatever groupId came back.
                        ReportResult(SafeNativeMethods.WsReportCreateGroup(
                            pipelineId, group.Name, out groupId));
                    }
                }
                catch
                {
                    // If publishing the group fails, don't publish the individual entries, since
                    // they will not be correctly tagged on the server. Not logging an
                    // error here since it could lead to an infinite recursive loop.
                    return;
                }

                // Stops at the first entry that throws, so later entries are lost, but earlier
                // ones were already written.
                foreach (ReportEntry entry in group.Entries)
                {
                    try
                    {
                        // Build Log File
                        if (reportingToFileEnabled)
                        {
                            WriteToLogFile(StringUtils.FormatInvariant("\t{0} = {1}", entry.Name, entry.Value));
                        }

                        // NIUpdateService Report
                        if (reportingToPipelineEnabled)
                        {
                            ReportResult(
                                SafeNativeMethods.WsReportAddGroupEntry(
                                    pipelineId, groupId, entry.Name, entry.Value));
                        }
                    }
                    catch
                    {
                        // Return on failure. Not logging an error here since it could lead to an
                        // infinite recursive loop.
                        return;
                    }
                    }
                }
        }

        /// <summary>
        /// Sets up the log file to which debugging records will be written.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Do not want reporting exceptions to halt execution.")]
        void SetupLogFile()
        {
            if (reportingToFileEnabled)
            {
                try
                {
                    // Create the log directory if it doesn't already exist
                    FileInfo logFile = new FileInfo(reportFileName);
                    // FileInfo.Directory is derived from the path; an empty or relative name
                    // resolves against the current directory or throws, and that ends in the catch
                    // below.
                    if (!logFile.Directory.Exists)
                    {
                        logFile.Directory.Create();
                    }

                    // Write the header onto the log file
                    File.AppendAllText(reportFileName, "-----------------------------------------\r\n");
                    // DateTime.Now is formatted with the current culture, unlike the invariant
                    // entry lines.
                    File.AppendAllText(reportFileName, DateTime.Now + "\r\n");
                    File.AppendAllText(reportFileName, "-----------------------------------------\r\n");
                }
                catch
                {
                    // If the log file setup fails, don't try it again.
                    reportingToFileEnabled = false;
                }
            }
        }

        /// <summary>
        /// Appends a string to the user log file.
        /// </summary>
        /// <param name="text">text to append.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Do not want reporting exceptions to halt execution.")]
        void WriteToLogFile(string text)
        {
            if (reportingToFileEnabled)
            {
                try
                {
                    // Each call opens and closes the file, so no handle is held between writes.
                    File.AppendAllText(reportFileName, text + "\r\n");
                }
                catch
                {
                    // Ignore error. Report errors to file. 
                }
            }
        }


        /// <summary>
        /// Submits the backing queue if reporting is enabled.
        /// </summary>
        /// <param name="maxHits">Max number of hits to accept in queue</param>
        /// <param name="timeout">When will the thread exit if items exist in the queue that can't be submitted</param>
        /// <returns>Whether the queue was submitted successfully</returns>
        public override bool QuerySubmit(uint maxHits, uint timeout)
        {
            // When reporting is off, the queue counts as submitted and complete so callers do not
            // block.
            return IsReportingEnabled() ? base.QuerySubmit(maxHits, timeout) : true;
        }

        /// <summary>
        /// Resets the backing queue
        /// </summary>
        public override void QueryReset()
        {
            if (IsReportingEnabled())
            {
                base.QueryReset();
            }
        }

        /// <summary>
        /// Checks if the queue is complete
        /// </summary>
        /// <param name="wait">timeout</param>
        /// <returns>whether the backing queue is complete</returns>
        public override bool QueryCheck(uint wait)
        {
            return IsReportingEnabled() ? base.QueryCheck(wait) : true;
        }

        /// <summary>
        /// Cancel the OneWayPipeline pipeline of work.
        /// </summary>
        public override void QueryCancel()
        {
            if (IsReportingEnabled())
            {
                base.QueryCancel();
            }
        }


        #endregion

        #region IErrorReporting Members

        /// <summary>
        /// Logs an error to the TELRAVIK Test Report.
        /// </summary>
        /// <param name="errorCode">code of error.</param>
        /// <param name="methodName">name of the method containing the error.</param>
        /// <param name="userVisible">whether or not the user saw this error.</param>
        /// <param name="exception">error exception.</param>
        /// <param name="errorMessage">message for the error.</param>
        /// <remarks>
        /// This method does double duty. It creates a Report Entry containing
        /// all of the error information and calls LogCustomGroup in the hopes
        /// of the information being logged to the report. It also
        /// writes the error and the message to the log.
        /// </remarks>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Don't allow exceptions to be thrown from here")]
        public void LogError(ErrorCode errorCode, string methodName, bool userVisible, Exception exception,
            string errorMessage)
        {
            try
            {
                // Only errorReportingEnabled is checked here; whether a sink is on is checked
                // later in LogCustomGroup.
                if (errorReportingEnabled)
                {
                    // Create the Error Report that will be submitted to the report (NITE or HealthClient)
                    ReportGroup errorGroupReport = new ReportGroup(errorGroupNameString);
                    // The enum value is written as an invariant decimal number, not as its name.
                    errorGroupReport.AddEntry(errorEntryErrorCode, Convert.ToUInt32(errorCode, CultureInfo.InvariantCulture).ToStringInvariant());
                    errorGroupReport.AddEntry(errorEntryNameString, methodName);
                    errorGroupReport.AddEntry(errorEntryMessageString, errorMessage);


                    // Check if there is an exception, if so build up the Exception Messages & StackTrace
                    if (exception != null)
                    {
                        // Display exception messages for a max number of 2 inner exceptions
                        String exceptionMessages = exception.Message;
                        // The outer message plus at most two inner messages: the loop runs for
                        // levels 1 and 2 and stops at 3.
                        int innerExceptionLevel = 1;
                        for (Exception innerException = exception.InnerException;
                             innerException != null && innerExceptionLevel < 3;
                             innerException = innerException.InnerException, innerExceptionLevel++)
                        {
                            exceptionMessages += "\n--- Inner Exception: ---\n";
                            exceptionMessages += innerException.Message;
                        }

                        errorGroupReport.AddEntry(errorEntryExceptionString, exceptionMessages);

                        if (exception.StackTrace != null)
                        {
                            errorGroupReport.AddEntry(errorEntryStackTraceString, exception.StackTrace);
                        }
                    }

                    errorGroupReport.AddEntry(errorEntryUserVisibleString, userVisible ? "1" : "0");

                    // Any exception from building or sending the group is swallowed, so the log
                    // line below is still written.
                    LogCustomGroup(errorGroupReport);
                }
            }
            catch
            {
            }

            // Runs even when error reporting is off, so the log file always gets the error.
            AddErrorToLog(methodName, errorMessage, exception);
        }

        /// <summary>
        /// Logs an error to the TELRAVIK Test Report.
        /// </summary>
        /// <param name="errorCode">code of error.</param>
        /// <param name="methodName">name of the method containing the error.</param>
        /// <param name="userVisible">whether or not the user saw this error.</param>
        /// <param name="exception">error exception.</param>
        /// <param name="errorMessage">message for the error.</param>
        /// <param name="args">message format arguments.</param>
        public void LogError(ErrorCode errorCode, string methodName, bool userVisible, Exception exception,
            string errorMessage,
            params object[] args)
        {
            // An errorMessage holding braces with no matching args makes FormatInvariant throw
            // before the guarded overload runs.
            LogError(errorCode, methodName, userVisible, exception, StringUtils.FormatInvariant(errorMessage, args));
        }


        /// <summary>
        /// Adds an error to the update service log file. This overload does not display the exception
        /// to the log file.
        /// </summary>
        /// <param name="methodName">name of the method containing the error.</param>
        /// <param name="errorMessage">error message.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Don't allow exceptions to be thrown from here.")]
        void AddErrorToLog(string methodName, string errorMessage)
        {
            // Without a logger the error is dropped here; the file and pipeline paths above are
            // not affected.
            if (this.Logger == null)
            {
                // Don't have a logger (happens in tests), can't write anywhere so just leave.
                return;
            }
            try
            {
                this.Logger.LogInfo(string.Empty);
                this.Logger.Log("***ERROR", StringUtils.FormatInvariant("{0}: {1}", methodName, errorMessage));
                this.Logger.LogInfo(string.Empty);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds an error to the update service log file. This overload also adds
        /// the exception information to the log file.
        /// </summary>
        /// <param name="methodName">name of the method containing the error.</param>
        /// <param name="errorMessage">error message.</param>
        /// <param name="exception">exception to go with the error message.</param>
        void AddErrorToLog(string methodName, string errorMessage, Exception exception)
        {
            if (exception == null)
            {
                AddErrorToLog(methodName, errorMessage);
            }
            else
            {
                // The whole exception text, including inner exceptions and stack, goes into one
                // log line.
                AddErrorToLog(methodName, StringUtils.FormatInvariant("{0}  Exception information: {1}", errorMessage, exception.ToString()));
            }
        }

        #endregion

        #region PInvoke

        /// <summary>
        /// The entry names of the error group as it appears in the report and the log file.
        /// </summary>
        static string errorGroupNameString = "error";
        static string errorEntryNameString = "errorName";
        static string errorEntryMessageString = "errorMessage";
        static string errorEntryExceptionString = "errorException";
        static string errorEntryStackTraceString = "errorStackTrace";
        static string errorEntryUserVisibleString = "errorUserVisible";
        static string errorEntryErrorCode = "code";

        /// <summary>
        /// Native methods linking to importent functions in niwsrp.dll by reference.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        static class SafeNativeMethods
        {
            internal const string dllName = "niwsrp.dll";
            const CallingConvention callingConvention = CallingConvention.Cdecl;
            const CharSet charSet = CharSet.Unicode;
            /// <summary>
            /// Marshals bool as a single byte to match the native signature, not the 4-byte Win32
            /// BOOL default.
            /// </summary>
            const UnmanagedType boolType = UnmanagedType.U1;


            /// <summary>
            /// Strings go in as UTF-16 with cdecl, and ExactSpelling stops any lookup of A/W
            /// suffixed names.
            /// </summary>
            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet,
                CallingConvention = callingConvention)]
            internal static extern int WsReportOpen2(
                string swApp,
                string swAppVer,
                string swLib,
                string swLibVer,
                string locale, // Use NULL to specify the default locale for the process.
                uint options, // WsReport_OpenOptions
                out int id
                );


            [DllImport(SafeNativeMethods.dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet,
                CallingConvention = callingConvention)]
            internal static extern int WsReportClose(
                int id,
                [MarshalAs(boolType)] bool submitReportOnClose
                );


            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet,
                CallingConvention = callingConvention)]
            internal static extern int WsReportCreateGroup(
                int id,
                string groupName,
                out int groupId);


            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet,
                CallingConvention = callingConvention)]
            internal static extern int WsReportAddGroupEntry(
                int id,
                int groupId,
                string entryName,
                string entryValue);


            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet,
                CallingConvention = callingConvention)]
            internal static extern int WsReportLaunchSubmitProcess(
                int id,
                uint timeout // msec
                );


            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet,
                CallingConvention = callingConvention)]
            internal static extern int WsReportReset(
                int id
                );


            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet,
                CallingConvention = callingConvention)]
            internal static extern int WsReportCancel(
                int id
                );


            [DllImport(dllName, SetLastError = false, ExactSpelling = true, CharSet = charSet,
                CallingConvention = callingConvention)]
            internal static extern int WsReportCheck(
                int id,
                uint wait
                );
        }

        #endregion
    }
}
