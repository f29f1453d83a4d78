using System;
using System.Diagnostics.CodeAnalysis;

using Microsoft.Win32.TaskScheduler;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>Class for managing scheduled tasks.</summary>
    public class TaskScheduler : AstDisposable, ITaskScheduler
    {
        IContext context;
        /// <summary>TaskService instance for managing scheduled tasks.</summary>
        TaskService taskService;

        /// <summary>
        /// DateTime equal to OLE Automation date zero; NextRunTime can report this instead of a
        /// real time when no run is pending, so GetScheduledTaskInfo treats it like
        /// DateTime.MinValue and returns a null next execution date.
        /// </summary>
        static DateTime nextRunTimeWhenNotSet = new DateTime(1899, 12, 30);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="context">Service context.</param>
        public TaskScheduler(IContext context)
        {
            RefUtils.Validate(context, "context");
            this.context = context;
            this.taskService = new TaskService();
        }

        /// <summary>
        /// The next run time when it has not yet been set.
        /// </summary>
        public static DateTime NextRunTimeWhenNotSet
        {
            get
            {
                return nextRunTimeWhenNotSet;
            }
        }

        #region Interface methods

        /// <summary>Determine if a task with the given name is already scheduled.</summary>
        /// <param name="taskName">Name of the task to search for.</param>
        /// <returns>True if the task exists and is enabled, false otherwise.</returns>
        public bool IsTaskScheduled(string taskName)
        {
            // A task that exists but is disabled counts as not scheduled.
            using (Task task = taskService.FindTask(taskName, false))
                return task != null && task.Enabled;
        }

        /// <summary>
        /// Get scheduled task information for the given task.
        /// </summary>
        /// <remarks>This doesn't work for tasks that execute more frequently than once per day (e.g. a task that executes every 12 hours)</remarks>
        /// <param name="taskName">The name of the task.</param>
        /// <returns>
        /// Scheduled task information if the task is found and the details could be mined, null otherwise.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Return null if there was an error getting the task. The error will be logged and reported.")]
        public SchedulableTask GetScheduledTaskInfo(string taskName)
        {
            // Null or empty names return null without querying the scheduler.
            if (String.IsNullOrEmpty(taskName))
                { return null; }

            SchedulableTask taskInfo = null;
            Task task = this.taskService.FindTask(taskName, false);

            if (task != null)
            {
                taskInfo = new SchedulableTask()
                {
                    TaskName = task.Name,
                };

                try
                {
                    // Only the first action and first trigger are read. A task whose first action
                    // is not an ExecAction, or that has no actions or triggers, throws here and
                    // the method returns null after reporting the error.
                    using (ExecAction action = (ExecAction)task.Definition.Actions[0])
                    {
                        taskInfo.Executable = action.Path;
                        taskInfo.Arguments = action.Arguments ?? String.Empty;
                    }

                    // Any trigger type outside the four mapped here, including hourly or repeating
                    // ones, falls through to Weekly, so the reported frequency can differ from the
                    // real schedule.
                    TaskTriggerType triggerType = task.Definition.Triggers[0].TriggerType;

                    if (triggerType == TaskTriggerType.Time)
                        taskInfo.Frequency = ScheduledExecutionFrequency.Once;
                    else if (triggerType == TaskTriggerType.Daily)
                        taskInfo.Frequency = ScheduledExecutionFrequency.Daily;
                    else if (triggerType == Microsoft.Win32.TaskScheduler.TaskTriggerType.Weekly)
                        taskInfo.Frequency = ScheduledExecutionFrequency.Weekly;
                    else if (triggerType == TaskTriggerType.Monthly)
                        taskInfo.Frequency = ScheduledExecutionFrequency.Monthly;
                    else
                    {
                        // just assume weekly
                        Record.Log(context.Logger, "TaskScheduler.GetScheduledTaskInfo", "Task frequency was unknown, therefore assumed weekly");
                        taskInfo.Frequency = ScheduledExecutionFrequency.Weekly;
                    }

                    taskInfo.NextExecutionDate = task.NextRunTime;

                    // Both sentinels mean "no run pending"; callers such as
                    // GetNextTimeTaskIsScheduled see null rather than a 1899 or year-one date.
                    if (taskInfo.NextExecutionDate == DateTime.MinValue ||
                        taskInfo.NextExecutionDate == TaskScheduler.NextRunTimeWhenNotSet)
                    {
                        taskInfo.NextExecutionDate = null;
                    }
                }
                catch (Exception e)
                {
                    Record.ReportError(this.context.Report, ErrorCode.TaskScheduler, "TaskScheduler:GetScheduledTaskInfo", false, e, "Error mining task information");
                    return null;
                }
                finally
                {
                    // Runs on success, on the early null return from the catch block, and on
                    // exceptions, so the found task is always released once it was non-null.
                    task.Dispose();
                }
            }

            return taskInfo;
        }

        /// <summary>
        /// Delete a scheduled task.
        /// </summary>
        /// <param name="taskName">The fully resolved name of the task to delete.</param>
        /// <returns>True if the sheduled task was deleted, false otherwise.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Continue executing if there was an error deleting the task. The error will be logged and reported.")]
        public bool DeleteScheduledTask(string taskName)
        {
            try
            {
                using (Task task = taskService.FindTask(taskName, false))
                {
                    if (task != null)
                    {
                        // Deletes from the root folder only; the lookup above is non-recursive for
                        // the same reason. Missing tasks are not an error and the method still
                        // returns true.
                        taskService.RootFolder.DeleteTask(taskName, true);
                    }
                }
            }
            catch (Exception e)
            {
                // Elevation state and the command line are logged because deletion failures often
                // depend on the caller's privileges.
                Record.ReportError(this.context.Report, ErrorCode.TaskScheduler_DeleteTaskError, "TaskScheduler:DeleteScheduledTask", false, e,
                    "Error deleting scheduled task - {0} - {1}", OSUtils.IsElevated() ? "elevated" : "not elevated", Environment.CommandLine);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Schedule a task for execution.
        /// </summary>
        /// <param name="taskName">The name used to schedule the task.</param>
        /// <param name="exe">The executable to run.</param>
        /// <param name="args">Command line arguments that should be passed to the executable.</param>
        /// <param name="executionDate">The first date the task should be executed.</param>
        /// <param name="frequency">The frequency of the scheduled execution.</param>
        /// <returns>True if the scheduled task was published, false otherwise.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Continue executing if there was an error scheduling the task. The error will be logged and reported.")]
        public bool ScheduleTask(string taskName, string exe, string args,
            DateTime executionDate, ScheduledExecutionFrequency frequency)
        {
            bool result = false;

            Trigger trigger = null;
            ExecAction action = null;
            Microsoft.Win32.TaskScheduler.Task task = null;

            try
            {
                switch (frequency)
                {
                    case ScheduledExecutionFrequency.Once:
                        trigger = new TimeTrigger();
                        trigger.StartBoundary = executionDate;
                        break;

                    case ScheduledExecutionFrequency.Daily:
                        trigger = new DailyTrigger();
                        trigger.StartBoundary = executionDate;
                        break;

                    case ScheduledExecutionFrequency.Weekly:
                        // The weekly day comes from executionDate, so a start on a Tuesday repeats
                        // every Tuesday.
                        trigger = new WeeklyTrigger(SystemDayToSchedulerDay(executionDate.DayOfWeek));
                        trigger.StartBoundary = executionDate;
                        break;

                    case ScheduledExecutionFrequency.Monthly:
                        // Runs on the same day-of-month as executionDate in every month. For
                        // example, an executionDate of the 31st gives a trigger on day 31, which
                        // months with fewer days do not have.
                        trigger = new MonthlyTrigger(executionDate.Day, MonthsOfTheYear.AllMonths);
                        trigger.StartBoundary = executionDate;
                        break;

                    // Unknown frequencies are scheduled weekly, matching how GetScheduledTaskInfo
                    // reads unknown trigger types.
                    default:
                        // just assume weekly
                        trigger = new WeeklyTrigger(SystemDayToSchedulerDay(executionDate.DayOfWeek));
                        trigger.StartBoundary = executionDate;
                        break;
                }

                action = new ExecAction(exe, args, null);

                // Registers the task under the root folder with the interactive user's token, so
                // it runs only in that user's logged-on session. AddTask registers immediately;
                // the changes below need a second registration.
                task = taskService.AddTask(taskName, trigger, action, null, null, TaskLogonType.InteractiveToken, null);

                task.Enabled = true;

                // Run levels apply only on Vista and later; on earlier systems the default level
                // is kept.
                if (OSUtils.IsVistaOrLater())
                {
                    // run task as admin
                    task.Definition.Principal.RunLevel = TaskRunLevel.Highest;
                }

                // Without this call the Enabled and RunLevel changes stay in memory and the
                // registered task keeps the settings AddTask gave it.
                task.RegisterChanges();
                result = true;
            }
            catch (Exception e)
            {
                Record.ReportError(this.context.Report, ErrorCode.TaskScheduler_PublishTaskError, "TaskScheduler:ScheduleTask", false, e,
                    "Error publishing scheduled task - {0} - {1}", OSUtils.IsElevated() ? "elevated" : "not elevated", Environment.CommandLine);
            }
            finally
            {
                // Disposal happens whether or not registration succeeded; each object is checked
                // because the failure may occur before it is created.
                if (task != null)
                    { task.Dispose(); }

                if (trigger != null)
                    { trigger.Dispose(); }

                if (action != null)
                    { action.Dispose(); }
            }

            return result;
        }

        /// <summary>Get the next time the given task is scheduled to run.</summary>
        /// <param name="taskName">The name of the task.</param>
        /// <returns>The next time the task is scheduled to run.</returns>
        public DateTime? GetNextTimeTaskIsScheduled(string taskName)
        {
            // Inherits GetScheduledTaskInfo's rules: null for a missing task, empty name, read
            // error or unset next run time.
            SchedulableTask taskInfo = this.GetScheduledTaskInfo(taskName);

            if (taskInfo == null)
                { return null; }

            return taskInfo.NextExecutionDate;
        }
        #endregion

        #region AstDisposable overrides

        /// <summary>
        /// Dispose members
        /// </summary>
        protected override void DisposeMembers()
        {
            // Releases the scheduler connection before base cleanup; the service is not used after
            // disposal.
            AstDisposable.Dispose(this.taskService);
            base.DisposeMembers();
        }
        #endregion

        #region Private helpers

        /// <summary>
        /// Translates between the two enums explicitly instead of casting, because DaysOfTheWeek is
        /// a bit-flag enum whose values differ from DayOfWeek's 0-6 range.
        /// </summary>
        private static DaysOfTheWeek SystemDayToSchedulerDay(DayOfWeek day)
        {
            switch (day)
            {
                case DayOfWeek.Sunday:
                    return DaysOfTheWeek.Sunday;
                case DayOfWeek.Monday:
                    return DaysOfTheWeek.Monday;
                case DayOfWeek.Tuesday:
                    return DaysOfTheWeek.Tuesday;
                case DayOfWeek.Wednesday:
                    return DaysOfTheWeek.Wednesday;
                case DayOfWeek.Thursday:
                    return DaysOfTheWeek.Thursday;
                case DayOfWeek.Friday:
                    return DaysOfTheWeek.Friday;
                case DayOfWeek.Saturday:
                    return DaysOfTheWeek.Saturday;
            }

            // Reached only for values outside the seven defined DayOfWeek members.
            throw new ArgumentException("Invalid day of week specified", "day");
        }
        #endregion
    }
}
