/*
 * Declares the parsed command-line options for the update service: a Parse method that takes the
 * raw arguments, plus read-only flags, strings and id lists that describe how the program was
 * launched. Only Report has a setter, so any other value can change only through the
 * implementation.
 */
using TELRAVIK.UpdateService.Common;
using System.Collections.Generic;

namespace TELRAVIK.UpdateService.UpdatePresentation
{
    public interface ICommandLine
    {
        IReport Report { get; set; }
        bool IsNewInstallAsk { get; }
        bool IsNewInstall { get; }
        bool IsUpdateServiceDetected { get; }
        int UpdateServiceVersionNumeric { get; }
        bool IsUpdateServiceRequested { get; }
        bool IsSilent { get; }
        bool IsRebootRequired { get; }
        bool IsCheckForUpdates { get; }
        bool IsScheduledTask { get; }
        bool IsStartupTask { get; }
        bool IsLogging { get; }
        bool IsUacRelaunch { get; }
        bool IsCheckForAll { get; }
        bool IsAutoInstall { get; }
        IEnumerable<string> AutoInstall { get; }
        string Locale { get; }
        string Lang { get; }
        string LogFilePath { get; }
        bool IsAutoSelfUpdate { get; }
        string AutoSelfUpdateId { get; }
        IEnumerable<string> InitiallyCheckedIds { get; }
        /// <summary>
        /// This is nullable, so readers must handle the case where it has no value.
        /// IUpdateServiceStarterView.RunMainWindow accepts the same nullable type.
        /// </summary>
        RelaunchLocation? RelaunchLocation { get; }
        bool SaveWork { get; }
        bool IsRecheck { get; }
        string PassThroughArgs { get; }
        bool ShowHiddenUpdates { get;  }
        void Parse(IEnumerable<string> args);
    }
}
