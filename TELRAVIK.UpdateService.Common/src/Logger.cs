using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Threading;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// This class is a simple logger that logs information to a file.
    /// </summary>
    public class Logger : AstDisposable, ILogger
    {
        #region Private Members

        /// <summary>
        /// The time is captured when the entry is created. The message is formatted only in
        /// ToString, so MiniLog reformats stored entries each time it is read.
        /// </summary>
        private struct LogEntry
        {
            public DateTime Date { get; }

            public string MethodName { get; }

            public string Information { get; }

            public object[] Args { get; }

            public LogEntry(string methodName, string information, object[] args)
            {
                Date = DateTime.Now;
                MethodName = methodName;
                Information = information;
                Args = args;
            }

            public override string ToString()
            {
                // Invariant formatting keeps log lines identical whatever the user's locale.
                // Without args the information is written verbatim, so braces in a plain message
                // need no escaping.
                return FormattableString.Invariant($"[{Date:yyyy-MM-dd HH:mm:ss.fff}] {(string.IsNullOrEmpty(MethodName) ? string.Empty : MethodName + ": ")}{(Args == null || Args.Length == 0 ? Information : StringUtils.FormatInvariant(Information, Args))}");
            }
        }

        private StreamWriter stream = null;
        /// <summary>
        /// Only the latest 20 entries are kept, whether or not a file is open.
        /// </summary>
        private const int miniLogMaxSize = 20; //Queue have O(1) time complexity for enqueuing/dequeuing
        private Queue<LogEntry> miniLog = new Queue<LogEntry>(miniLogMaxSize);

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether the log file is open.
        /// </summary>
        /// <value>True if the log file is open, otherwise false.</value>
        ///
        public bool IsLogOpen
        {
            get
            {
                return stream != null;
            }
        }

        /// <summary>
        /// Gets the mini log for this logger.
        /// </summary>
        /// <value>The mini log.</value>
        public string MiniLog => string.Join(Environment.NewLine, miniLog);

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Opens the specified log file.
        /// </summary>
        /// <param name="filename">The name of the log file.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "If there is an error opening the log then continue without logging.")]
        public virtual void Open(string filename)
        {
            void _Open(string path)
            {
                // AppendText appends to an existing file and creates it if missing.
                stream = File.AppendText(path);
            }

            // A second Open is ignored and the first file stays open.
            if (IsLogOpen)
            {
                return;
            }

            try
            {
                _Open(filename);
            }
            catch
            {
                // If the requested file cannot be opened, a sibling with "-Alt" before the
                // extension is tried, for example us.log becomes us-Alt.log. If that also fails,
                // nothing is written to file, but the mini log still records entries.
                try
                {
                    string fullLogPath = Path.GetFullPath(filename);
                    string directory = Path.GetDirectoryName(fullLogPath);
                    string name = Path.GetFileNameWithoutExtension(fullLogPath);
                    string extension = Path.GetExtension(fullLogPath);

                    _Open(FormattableString.Invariant($"{Path.Combine(directory, name)}-Alt{extension}"));
                }
                catch
                {
                    stream = null;
                }
            }

            if (IsLogOpen)
            {
                // The header goes through WriteLine, so its lines also fill mini-log slots.
                WriteHorizontalBar();
                LogInfo("Northwind Update Service");
                WriteHorizontalBar();
                {
                    LogInfo("Command-line: {0}", string.IsNullOrEmpty(Environment.CommandLine) ? "<None>" : Environment.CommandLine);
                    LogInfo("Version: {0}", Assembly.GetExecutingAssembly().GetName().Version);
                    LogInfo("User locale: {0} {1}", Thread.CurrentThread.CurrentUICulture.Name, Thread.CurrentThread.CurrentUICulture.LCID);
                    LogInfo("Update Service language: {0}", LocaleUtils.CurrentSupportedLocaleString);
                    LogInfo("Elevated: {0}", OSUtils.IsElevated());
                }
            }
        }

        /// <summary>
        /// Disposes the resources held by this class.
        /// </summary>
        protected override void DisposeResources()
        {
            // Explicity called by the user to close the log file.
            base.DisposeResources();
            // A later Close does nothing because the stream has already been set to null.
            Close();
        }

        /// <summary>
        /// Closes and cleans up any resources held by the logger.
        /// </summary>
        /// <remarks>
        /// Subclasses should override DisposeResources instead of this method
        /// </remarks>
        public virtual void Close()
        {
            if (IsLogOpen)
            {
                // The closing bar and two blank lines separate this session from the next one
                // appended to the same file.
                WriteHorizontalBar();
                stream.WriteLine(string.Empty);
                stream.WriteLine(string.Empty);
                stream.Flush();
                stream.Close();
                stream.Dispose();
                stream = null;
            }
        }

        /// <summary>
        /// Appends to the current log file the input parameter for general information.
        /// </summary>
        /// <param name="information">The string that will be input into the log.</param>
        public void LogInfo(string information)
        {
            WriteLine(new LogEntry(null, information, null));
        }

        /// <summary>
        /// Appends to the current log file the input parameter for general information.
        /// </summary>
        /// <param name="information">The string that will be input into the log.</param>
        /// <param name="args">The additional arguments.</param>
        public void LogInfo(string information, params object[] args)
        {
            WriteLine(new LogEntry(null, information, args));
        }

        /// <summary>
        /// Appends to the current log file the input parameter for the debug information.
        /// </summary>
        /// <param name="methodName">The name of the method for which the log capture is occurring.</param>
        /// <param name="information">The string that is for debug information.</param>
        public void Log(string methodName, string information)
        {
            WriteLine(new LogEntry(methodName, information, null));
        }

        /// <summary>
        /// Appends to the current log file the input parameter for the debug information.
        /// </summary>
        /// <param name="methodName">The name of the method for which the log capture is occurring.</param>
        /// <param name="information">The string that is for debug information.</param>
        /// <param name="args">The additional arguments.</param>
        public void Log(string methodName, string information, params object[] args)
        {
            WriteLine(new LogEntry(methodName, information, args));
        }

        #endregion Public Methods

        #region Private Methods

        private void WriteHorizontalBar()
        {
            LogInfo("----------------------------------------------------------------------");
        }

        private void WriteLine(LogEntry entry)
        {
            if (IsLogOpen)
            {
                stream.WriteLine(entry.ToString());
                // Flushing each line keeps the file current even if the process ends without
                // Close.
                stream.Flush();
            }

            // Dequeuing before enqueuing keeps the queue at 20 entries at most.
            if (miniLog.Count >= miniLogMaxSize)
                miniLog.Dequeue();
            miniLog.Enqueue(entry);
        }

        #endregion Private Methods
    }
}
