/*
 * Creates, replaces or deletes one recurring update-check task or a one-time retry task in the
 * system task scheduler, each of which runs the current update-service executable with fixed
 * arguments. Every public method opens a TaskScheduler over the shared context, changes the task,
 * then reads back the task's next run time into the options' NextScheduledCheck so that stored
 * value follows the scheduler. GetExecutionDate turns a day-and-hour choice into the first
 * matching future time, plus a random offset of up to 59 minutes.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace TELRAVIK.UpdateService.Common
{
    public class BackgroundChecker : IBackgroundChecker
    {
        /// <summary>
        /// Only the context is validated. The options must also be non-null, because every
        /// scheduling path writes NextScheduledCheck to it.
        /// </summary>
        IContext context;
        IUpdateOptions options;

        public BackgroundChecker(IContext context, IUpdateOptions options)
        {
            RefUtils.Validate(context, nameof(context));
            this.context = context;
            this.options = options;
        }

        /// <summary>
        /// Command-line arguments that every scheduled task passes to the executable it launches.
        /// </summary>
        const string ScheduledTaskArguments = "-c -task";

        public bool ScheduleBackgroundChecking(bool enableChecking, OptionsScheduleDay scheduledFrequency, int hour)
        {
            bool success = false;
            using (var scheduler = new TaskScheduler(this.context))
            {
                if (enableChecking)
                {
                    // Any choice other than EveryDay makes a weekly task, anchored on the weekday
                    // that GetExecutionDate picks.
                    ScheduledExecutionFrequency frequency = (scheduledFrequency == OptionsScheduleDay.EveryDay) ? ScheduledExecutionFrequency.Daily : ScheduledExecutionFrequency.Weekly;
                    DateTime executionDate = GetExecutionDate(DateTime.Now, scheduledFrequency, hour);
                    success = scheduler.ScheduleTask("NIUpdateServiceCheckTask", this.context.CurrentUpdateServiceExe, ScheduledTaskArguments, executionDate, frequency);
                }
                else
                {
                    success = scheduler.DeleteScheduledTask("NIUpdateServiceCheckTask");
                }
                // Read back after creating or deleting the task, so the stored next check reflects
                // what the scheduler actually holds.
                this.options.NextScheduledCheck = scheduler.GetNextTimeTaskIsScheduled("NIUpdateServiceCheckTask");
            }
            return success;
        }

        public bool ScheduleSingleBackgroundCheck(OptionsScheduleDay day, int hour)
        {
            bool success = false;
            using (var scheduler = new TaskScheduler(this.context))
            {
                // A single check has no every-day meaning, so EveryDay is treated as Sunday.
                DateTime executionDate = GetExecutionDate(DateTime.Now, (day == OptionsScheduleDay.EveryDay) ? OptionsScheduleDay.Sunday : day, hour);
                success = scheduler.ScheduleTask("NIUpdateServiceCheckTask", this.context.CurrentUpdateServiceExe, ScheduledTaskArguments, executionDate, ScheduledExecutionFrequency.Once);
                this.options.NextScheduledCheck = scheduler.GetNextTimeTaskIsScheduled("NIUpdateServiceCheckTask");
            }
            return success;
        }

        public bool ScheduleBackgroundRecheck(DateTime firstFailedCheck)
        {
            bool success = false;
            using (var scheduler = new TaskScheduler(this.context))
            {
                // The regular check task is consulted here, while the retry is registered under a
                // separate task name.
                var existingAlarm = scheduler.GetNextTimeTaskIsScheduled("NIUpdateServiceCheckTask");
                if (existingAlarm.HasValue)
                {
                    var existingWait = existingAlarm.Value - DateTime.Now;
                    // A regular check due within a day, or whose time has already passed (negative
                    // wait), makes a retry unnecessary. The method returns true without scheduling
                    // anything or updating NextScheduledCheck.
                    if (existingWait.TotalDays <= 1)
                    {
                        return true;
                    }
                }

                var duration = DateTime.Now - firstFailedCheck;
                DateTime scheduledTime = DateTime.Now;
                // Backoff grows with the time since the first failure: under 3 minutes retries in
                // 5 minutes, under an hour retries in 1 hour, otherwise in 1 day. For example, a
                // first failure 20 minutes ago gives now plus 1 hour.
                if (duration.TotalMinutes < 3)
                {
                    scheduledTime += TimeSpan.FromMinutes(5);
                }
                else
                {
                    if (duration.TotalHours < 1)
                    {
                        scheduledTime += TimeSpan.FromHours(1);
                    }
                    else
                    {
                        scheduledTime += TimeSpan.FromDays(1);
                    }
                }

                success = scheduler.ScheduleTask("NIUpdateServiceRetryCheckTask", this.context.CurrentUpdateServiceExe, ScheduledTaskArguments, scheduledTime, ScheduledExecutionFrequency.Once);
                this.options.NextScheduledCheck = scheduler.GetNextTimeTaskIsScheduled("NIUpdateServiceRetryCheckTask");
            }
            return success;
        }

        static DateTime GetExecutionDate(DateTime currentDate, OptionsScheduleDay targetDay, int targetHour)
        {
            // Truncates to the start of the current hour, e.g. 14:37:12.500 becomes 14:00:00.000.
            DateTime targetDate = currentDate;
            targetDate = targetDate.AddMinutes(-targetDate.Minute);
            targetDate = targetDate.AddSeconds(-targetDate.Second);
            targetDate = targetDate.AddMilliseconds(-targetDate.Millisecond);

            // An hour equal to the current one also rolls to the next day, so the result is always
            // in the future. For example, at 14:00 with a target of 9, it adds 24 - 5 = 19 hours,
            // giving 09:00 the next day.
            if (targetDate.Hour >= targetHour)
            {
                targetDate = targetDate.AddHours(24 - (targetDate.Hour - targetHour));
            }
            else
            {
                targetDate = targetDate.AddHours(targetHour - targetDate.Hour);
            }

            if (targetDay != OptionsScheduleDay.EveryDay)
            {
                // Compares the integer values of the enum and DayOfWeek, using the date already
                // moved by the hour step. For example, Thursday (4) with a target value of 1 adds
                // 7 - 3 = 4 days. On the same day, 0 days are added.
                if ((int)targetDate.DayOfWeek > (int)targetDay)
                {
                    targetDate = targetDate.AddDays(7 - ((int)targetDate.DayOfWeek - (int)targetDay));
                }
                else
                {
                    targetDate = targetDate.AddDays((int)targetDay - (int)targetDate.DayOfWeek);
                }
            }

            // Add a random number of minutes to spread out load on servers
            Random random = new Random();
            // Adds 0 to 59 minutes, so the returned time can lie up to just under an hour after
            // the requested hour.
            targetDate = targetDate.AddMinutes(random.Next(60));

            return targetDate;
        }
    }
}
