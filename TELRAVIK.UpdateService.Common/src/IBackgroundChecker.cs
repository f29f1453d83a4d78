using System;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Schedules the update checks that run without the user.
    /// </summary>
    public interface IBackgroundChecker
    {
        bool ScheduleBackgroundChecking(bool enableChecking, OptionsScheduleDay scheduledFrequency, int hour);

        bool ScheduleSingleBackgroundCheck(OptionsScheduleDay day, int hour);

        bool ScheduleBackgroundRecheck(DateTime firstFailedCheck);
    }
}
