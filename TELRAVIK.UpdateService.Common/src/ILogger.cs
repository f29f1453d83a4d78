using System;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Wrapper for all our logging to Log File
    /// </summary>
    public interface ILogger : IDisposable
    {
        /// <summary>
        /// Returns if the log file is open or not.
        /// </summary>
        /// <remarks>
        /// When a call to <code>Open(string filename)</code> is successful the log will be open.
        /// When a call to <code>Close()</code> is successful the log will not be open.
        /// </remarks>
        bool IsLogOpen { get; }

        /// <summary>
        /// Returns the mini log
        /// </summary>
        string MiniLog { get; }

        /// <summary>
        /// Open the log file.
        /// </summary>
        /// <param name="filename">Log filename.</param>
        void Open(string filename);

        /// <summary>
        /// Close the log file.
        /// </summary>
        void Close();

        /// <summary>
        /// Write an informational message into the log file.
        /// </summary>
        /// <param name="information">The information.</param>
        void LogInfo(string information);

        /// <summary>
        /// Writes an informational message into the log file.
        /// </summary>
        /// <param name="information">The information.</param>
        /// <param name="args">User arguments to the string.</param>
        void LogInfo(string information, params object[] args);

        /// <summary>
        /// Logs the specified method name.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="information">The information.</param>
        void Log(string methodName, string information);

        /// <summary>
        /// Logs the specified method name.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="information">The information.</param>
        /// <param name="args">User arguments to the string.</param>
        void Log(string methodName, string information, params object[] args);
    }
}
