using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Class that launches a process to execute an executable.
    /// </summary>
    public sealed class LaunchProcess : ILaunchProcess
    {
        #region Private Members

        private string output = string.Empty;
        private string errorOutput = string.Empty;

        #endregion Private Members

        #region Public Properties

        /// <summary>
        /// Gets the output.
        /// </summary>
        ///
        public string Output
        {
            get
            {
                return this.output;
            }

            set
            {
                this.output = value;
            }
        }

        /// <summary>
        /// Gets the error output.
        /// </summary>
        ///
        public string ErrorOutput
        {
            get
            {
                return this.errorOutput;
            }

            set
            {
                this.errorOutput = value;
            }
        }

        #endregion Public Properties

        #region Methods

        /// <summary>
        /// Launches the specified executable.
        /// </summary>
        /// <param name="exe">Path to the executable to launch.</param>
        /// <param name="arguments">The command-line arguments to pass to the executable.</param>
        /// <param name="waitForFinish">When executing the process, the caller should wait for the process to finish executing.</param>
        /// <param name="elevate">When capturing output, the process should be elevated.</param>
        /// <param name="showWindow">Should show a window when launching the exe.</param>
        /// <param name="allowEscapedQuotes">When true, the argument will automatically handle escaped quotes. Otherwise the argument will pass a true string with errors to the call.</param>
        /// <returns>The exit code associated with the execution of the launched process.</returns>
        /// <remarks>
        /// When capturing output, set the <paramref name="waitForFinish"/>
        /// parameter to <c>true</c> otherwise the output is not guaranteed
        /// to be written.
        /// </remarks>
        public int Launch(string exe, string arguments, bool waitForFinish, bool elevate = false, bool showWindow = true, bool allowEscapedQuotes = true)
        {
            // Output is captured only when waiting and not elevating. The runas verb needs shell
            // execute, and shell execute cannot redirect the standard streams.
            Process process = null;

            // check to see if a version of windows supports elevation and the user has selected to elevate
            elevate &= OSUtils.IsVistaOrLater();

            // check to see if we are going to proxy out or directly execute the update service application
            bool captureOutput = waitForFinish && !elevate;

            try
            {
                // Handle escaped quotes correctly.
                // Currently all parameters are passed in as strongly typed arguments
                // In order to pass in a literal string ("\"") specifically (user string typed in a text box)
                // that string must be escaped with backslashs inorder to be passed to the called exe or batch file.
                if (!allowEscapedQuotes)
                {
                    // A backslash is inserted before each escaped quote, and a run of backslashes
                    // toggles inEscape, so only an odd-length run escapes the quote. Example: a\"b
                    // becomes a\\"b, while a\\"b is left as is. When this flag is false, arguments
                    // must not be null.
                    bool inEscape = false;
                    for (int i = 0; i < arguments.Length; ++i)
                    {
                        if (arguments[i] == '\\')
                        {
                            // If we've encountered two escapes in a row, this is the first one, not an escape for a quote
                            inEscape = !inEscape;
                        }
                        else if (arguments[i] == '"' && inEscape)
                        {
                            // An escape for a quote needs to have another escape inserted automatically
                            arguments = arguments.Insert(i, @"\");
                            inEscape = false;
                            // Steps over the inserted backslash so the same quote is not examined
                            // again.
                            ++i;
                        }
                        else
                        {
                            // A normal character not preceeded by an escape
                            inEscape = false;
                        }
                    }
                }

                process = LaunchProcess.SetupForLaunch(exe, arguments);
                // This replaces the exe directory set in SetupForLaunch, so the child starts in
                // the caller's current directory.
                process.StartInfo.WorkingDirectory = Directory.GetCurrentDirectory();

                //Don't create a window if we are waiting for its completion
                if (waitForFinish)
                    process.StartInfo.CreateNoWindow = true;

                if (elevate)
                {
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.Verb = "runas";
                }
                else if (captureOutput)
                {
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    // The handlers append to the existing fields and nothing here resets them.
                    // Output from several launches on one instance therefore accumulates.
                    process.OutputDataReceived += this.ProcessOutputDataReceived;
                    process.ErrorDataReceived += this.ProcessErrorDataReceived;
                }

                if (!showWindow)
                {
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                // Without waiting, 0 is returned at once whatever the child does. It is also 0
                // when Start reports that no new process was started.
                if (process.Start())
                {
                    if (waitForFinish)
                    {
                        if (captureOutput)
                        {
                            // Asynchronous reading must start after Start and before WaitForExit,
                            // so the child cannot stall on a full pipe.
                            process.BeginOutputReadLine();
                            process.BeginErrorReadLine();
                        }
                        process.WaitForExit();
                        return process.ExitCode;
                    }
                }
                return 0; // success
            }
            finally
            {
                // Only the handle is released here; a child launched without waiting keeps
                // running.
                AstDisposable.Dispose(process);
            }
        }

        private void ProcessErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Data is null when the stream ends, so the final call appends a lone newline.
            this.errorOutput = this.errorOutput + e.Data + "\n";
        }

        private void ProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            this.output = this.output + e.Data + "\n";
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "If there is an exception while setting the working directory, it is not fatal.")]
        private static Process SetupForLaunch(string exe, string arguments)
        {
            Process process = AstDisposable.Create<Process>(
                newProcess =>
                {
                    newProcess.StartInfo.FileName = exe;
                    newProcess.StartInfo.Arguments = arguments;
                    return newProcess;
                });

            // when properly terminating the process running the exe, we need the working directory
            // of the process to be the exe's diretory.
            try
            {
                // A failure resolving the directory is swallowed and the working directory is left
                // unset here.
                process.StartInfo.WorkingDirectory = new FileInfo(exe).Directory.FullName;
            }
            catch
            {
                // if we are unable to read the path to the exe, just continue on. I don't want to failure
                // the process when we really don't need to.
            }

            return process;
        }

        #endregion Methods
    }
}
