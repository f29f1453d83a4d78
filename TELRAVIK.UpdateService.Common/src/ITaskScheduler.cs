using System;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// How often a scheduled task repeats.
    /// </summary>
    public enum ScheduledExecutionFrequency
    {
        /// <summary>
        /// Runs a single time at the execution date.
        /// </summary>
        Once,
        /// <summary>
        /// Repeats every day.
        /// </summary>
        Daily,
        /// <summary>
        /// Repeats every week.
        /// </summary>
        Weekly,
        /// <summary>
        /// Repeats every month.
        /// </summary>
        Monthly
    }

    /// <summary>
    /// Interface for calling into a cross platform scheduling library
    /// </summary>
    /// <remarks>
    /// The need for this system is to be able to call into scheduler code that might
    /// exist on one of multiple platforms
    /// </remarks>
    public interface ITaskScheduler : IDisposable
    {
        /// <summary>
        /// Tells whether a task is scheduled in the task scheduler
        /// </summary>
        /// <param name="taskName">Name of the task to check</param>
        /// <returns>Whether the task exists or not</returns>
        bool IsTaskScheduled(string taskName);

        /// <summary>
        /// Gets the scheduled task information, DateTimeMin means there is no scheduled time for that task in
        /// the task scheduler
        /// </summary>
        /// <param name="taskName">Name of the task to check</param>
        /// <returns>Information about the task we're asking for, or null if it doesn't exist</returns>
        SchedulableTask GetScheduledTaskInfo(string taskName);

        /// <summary>
        /// Removes any task with name taskName from the scheduled tasks
        /// </summary>
        /// <param name="taskName">Name of the task to delete</param>
        bool DeleteScheduledTask(string taskName);

        /// <summary>
        /// Sets up a scheduled task that will run once, or daily, weekly or monthly
        /// </summary>
        /// <param name="taskName">Name of the task to create</param>
        /// <param name="exe">Executable pathname</param>
        /// <param name="args">Command-line arguments to the executable</param>
        /// <param name="executionDate">Start date/Next run date, if different</param>
        /// <param name="frequency">Frequency daily/weekly/monthly options</param>
        bool ScheduleTask(string taskName, string exe, string args, DateTime executionDate,
            ScheduledExecutionFrequency frequency);

        /// <summary>
        /// Gets the next time the task is scheduled to be run
        /// </summary>
        /// <remarks>Used mainly in cross-platform implementations, Windows uses ITaskScheduler->GetNextRunTime()</remarks>
        DateTime? GetNextTimeTaskIsScheduled(string taskName);
    }
}
