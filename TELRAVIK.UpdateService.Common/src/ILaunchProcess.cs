namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Process launcher interface
    /// </summary>
    public interface ILaunchProcess
    {
        /// <summary>
        /// Launches a process and stores the output.
        /// </summary>
        /// <param name="exe">Name of executable</param>
        /// <param name="waitForFinish">Whether to wait for the process to finish</param>
        /// <param name="elevate">Whether to elevate the process</param>
        /// <param name="showWindow">Whether to show the application's main window or be headless. (Windows only)</param>
        /// <param name="allowEscapedQuotes">Whether to prevent the argument string from escaping quotes via "\"".</param>
        /// <returns>Exit code</returns>
        int Launch(string exe, string arguments, bool waitForFinish, bool elevate = false, bool showWindow = true, bool allowEscapedQuotes = true);

        /// <summary>
        /// Standard output from the process
        /// </summary>
        string Output { get; }

        /// <summary>
        /// Error output from the process
        /// </summary>
        string ErrorOutput { get; }
    }
}
