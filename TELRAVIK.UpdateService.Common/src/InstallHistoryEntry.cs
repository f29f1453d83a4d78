using System;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// History entry for updates that were installed.
    /// </summary>
    public class InstallHistoryEntry
    {
        /// <summary>
        /// MetaSuite Install results as reported by the installer.
        /// </summary>
        private struct MetaSuiteResults
        {
            /// <summary>
            /// Matched against the upper-cased status string, so any casing of these words is
            /// accepted.
            /// </summary>
            public const string Success = "SUCCESS";
            public const string Canceled = "CANCELED";
            public const string Error = "ERROR";
        }

        /// <summary>
        /// Gets or sets the result state of the install
        /// </summary>
        public UpdateState ResultState { get; set; }

        /// <summary>
        /// Gets or sets the title of this install history entry.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the update ID for this install history entry.
        /// </summary>
        public string UpdateId { get; set; }

        /// <summary>
        /// Gets a value indicating whether the update was successfully installed.
        /// </summary>
        public bool Success
        {
            get { return ResultState == UpdateState.InstallationComplete; }
        }

        /// <summary>
        /// Gets a value indicating whether the update installation was manually canceled.
        /// </summary>
        public bool Canceled
        {
            get { return ResultState == UpdateState.InstallationCanceled; }
        }

        /// <summary>
        /// Gets a value indicating whether the update was attempted to be installed, but it failed.
        /// </summary>
        public bool Error
        {
            // True for every state other than complete or canceled, including states where no
            // install was attempted.
            get { return !Success && !Canceled; }
        }

        /// <summary>
        /// Gets the integer return code for the install history entry.
        /// </summary>
        public int ReturnCode
        {
            // 1602 for canceled, 0 for success, 1 for every other state.
            get
            {
                switch (ResultState)
                {
                    case UpdateState.InstallationCanceled:
                        return 1602;
                    case UpdateState.InstallationComplete:
                        return 0;
                    default:
                        return 1;
                }
            }
        }

        /// <summary>
        /// Sets the result state based on the setup.exe -StatusAPI string output.
        /// </summary>
        /// <param name="result">MetaSuite Installer result.</param>
        public void SetMetaSuiteResult(string result)
        {
            // A null or empty status counts as a failed install, not as unknown.
            if (string.IsNullOrEmpty(result))
            {
                ResultState = UpdateState.ErrorInstalling;
                return;
            }

            switch (result.ToUpperInvariant())
            {
                case MetaSuiteResults.Success:
                    ResultState = UpdateState.InstallationComplete;
                    break;

                case MetaSuiteResults.Canceled:
                    ResultState = UpdateState.InstallationCanceled;
                    break;

                case MetaSuiteResults.Error:
                // An unrecognised status is treated as an error.
                default:
                    ResultState = UpdateState.ErrorInstalling;
                    break;
            }
        }
    }
}
