using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace TELRAVIK.UpdateService.Common
{
    //This class is used to launch URLs from the UI.
    //It will report an error using Report if it is unable to process the URL.
    public class UrlLauncher : IUrlLauncher
    {
        private IReport report;

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="report">Report object to use for error reporting.</param>
        public UrlLauncher(IReport report)
        {
            this.report = report;
        }

        /// <summary>
        /// Launches the needed browser to display the given URL.
        /// Handles all exceptions by reporting an error.
        /// </summary>
        /// <param name="url">URL to launch</param>
        /// <returns>Wether the URL was successfully launched</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported.")]
        public bool LaunchUrl(string url)
        {
            // Only absolute URLs with an http or https scheme are started; everything
            // else returns false without reporting an error.
            Uri uri;
            if (url != null && Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                try
                {
                    using (Process launchProcess = new Process())
                    {
                        launchProcess.StartInfo.FileName = url;
                        // The URL is started as a shell file name, which hands it to the default
                        // handler for the scheme.
                        return launchProcess.Start();
                    }
                }
                catch (Exception e)
                {
                    // Start failures are reported with a message box and turn into false, so
                    // callers never see an exception.
                    Record.ReportError(report, ErrorCode.UrlLauncher, "UrlLauncher.LaunchUrl", true /* displayMsgBox */, e, "Unable to launch URL: {0}", new object[] { url });
                    return false;
                }
            }

            return false;
        }
    }
}
