using System.Collections.Generic;
using System.Linq;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Outcome of IUpdateEngine.CheckForUpdates.
    /// </summary>
    public enum CheckForUpdatesResult
    {
        Success,
        Failure,
        PartialFailure,
        PartialFailureCredentialsProblems,
        PartialSuccess_UpdateRequired,
        PartialSuccess_MissingSecondarySource
    }

    /// <summary>
    /// Outcome of IUpdatePlugin.DownloadCatalog.
    /// </summary>
    public enum DownloadCatalogResult
    {
        Success,
        Failure,
        NetworkAccessError
    }

    /// <summary>
    /// The updates a plugin parsed from its catalogs, with what was left out.
    /// </summary>
    public class CatalogParseResult
    {
        public CatalogParseResult(IEnumerable<Update> updates, int rejectedUpdateCount, bool catalogContainedInvalidUpdates, bool updatesRemovedDueToUSMinVersion)
        {
            Updates = updates.ToList();
            RejectedUpdateCount = rejectedUpdateCount;
            CatalogContainedInvalidUpdates = catalogContainedInvalidUpdates;
            UpdatesRemovedDueToUSMinVersion = updatesRemovedDueToUSMinVersion;
        }

        public IEnumerable<Update> Updates { get; private set; }

        public int RejectedUpdateCount { get; private set; }

        /// <summary>
        /// Some updates were removed (incompatible, or without a plugin).
        /// </summary>
        public bool CatalogContainedInvalidUpdates { get; private set; }

        /// <summary>
        /// Some updates need a newer update service.
        /// </summary>
        public bool UpdatesRemovedDueToUSMinVersion { get; private set; }
    }

    /// <summary>
    /// How an update was shown, for the statistics report (IUpdateStatistics.LogDisplayedUpdate).
    /// </summary>
    public class DisplayStatistics
    {
        public DisplayStatistics(bool shown, bool enabled, bool serviceRequired)
        {
            Shown = shown;
            Enabled = enabled;
            ServiceRequired = serviceRequired;
            Message = string.Empty;
            NotificationIds = new List<string>();
        }

        public bool Enabled { get; set; }
        public bool Shown { get; set; }
        public bool ServiceRequired { get; set; }
        public bool Error { get; set; }
        public bool Warning { get; set; }
        public string Message { get; set; }
        public ICollection<string> NotificationIds { get; private set; }
    }
}
