/*
 * Holds the enums for download mode, schedule day and search type, together with the interface for
 * user options such as scheduled checking, update selection, stored version, periodic-failure
 * dates, main window placement and download mode.
 */
using System;
using System.Drawing;

namespace TELRAVIK.UpdateService.Common
{
    public enum OptionsDownloadMode
    {
        Install = 0,
        Save = 1,
        Coupled = 2,
        Decoupled = 3,
        /// <summary>
        /// DownloadAndInstall aliases Install (0), and DownloadOnly and WhenInstalling both alias
        /// Save (1). Never jumps to 5, so no member has the value 4.
        /// </summary>
        DownloadAndInstall = Install,
        DownloadOnly = Save,
        WhenInstalling = Save,
        Never = 5,
    }

    public enum OptionsScheduleDay
    {
        Sunday = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
        /// <summary>
        /// Sunday through Saturday carry the same numbers 0 to 6 as System.DayOfWeek, and EveryDay
        /// takes the next number, 7.
        /// </summary>
        EveryDay = 7
    }

    public enum OptionsUpdateSearchType
    {
        All = 0,
        Critical = 1,
        NonCritical = 2,
        None = 3,
        AskBeforeCheckingForUpdates = 4,
        /// <summary>
        /// CheckForAll and Drivers equal All (0), CheckForCriticalAndInformational equals Critical
        /// (1), and DriversAndInstalled and FromWeb equal NonCritical (2); Normal then restarts the
        /// numbering at 9.
        /// </summary>
        CheckForAll = All,
        CheckForCriticalAndInformational = Critical,
        Drivers = All,
        DriversAndInstalled = NonCritical,
        FromWeb = NonCritical,
        Normal = 9,
        Software = 10,
        SoftwareAndInstalled = 11,
        Unknown = 12,
    }

    /// <summary>
    /// Update service's user options interface
    /// </summary>
    public interface IUpdateOptions
    {
        void ClearScheduledTaskName();
        bool ScheduledChecking { get; set; }
        OptionsScheduleDay ScheduleDay { get; set; }
        Int32 ScheduleHour { get; set; }
        OptionsUpdateSearchType UpdateSelection { get; set; }
        void ClearHiddenUpdatesList();
        AstVersion Version { get; set; }
        /// <summary>
        /// Nullable dates allow an unset check or failure time to be held as null rather than as a
        /// sentinel date.
        /// </summary>
        DateTime? NextScheduledCheck { get; set; }
        DateTime? FirstPeriodicFailure { get; set; }
        DateTime? NextPeriodicFailureWarning { get; set; }
        Rectangle MainWindowBounds { get; set; }
        bool MainWindowMaximized { get; set; }
        OptionsDownloadMode DownloadMode { get; set; }
    }
}
