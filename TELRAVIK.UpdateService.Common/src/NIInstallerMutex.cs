using System.Diagnostics.CodeAnalysis;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// NIinstaller global mutex class.
    /// </summary>
    public class NIInstallerMutex : GlobalMutex
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NIInstallerMutex"/> class.
        /// </summary>
        /// <param name="logger">Log file.</param>
        /// <param name="report">Report file for errors.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Do not want an exception here to prevent Update Service from running.")]
        public NIInstallerMutex(ILogger logger, IReport report)
            : base("_NIMetaInstallerMutex", logger, report)
        {
        }
    }
}
