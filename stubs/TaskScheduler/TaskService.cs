// Stand-in for the Windows Task Scheduler service, with the types of the TaskScheduler package
// (Microsoft.Win32.TaskScheduler) that 005's TaskScheduler calls. The package reaches the service
// through COM and cannot start on any other system. This plain scheduler runs nothing: it holds no
// tasks and refuses to register one, since only Windows runs scheduled tasks.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Win32.TaskScheduler
{
    public sealed class TaskService : IDisposable
    {
        public TaskFolder RootFolder { get; } = new TaskFolder();

        /// <summary>No task is registered here, so none is found.</summary>
        public Task FindTask(string name, bool searchAllFolders) => null;

        /// <summary>
        /// Always throws NotSupportedException and registers nothing, unlike the library, which
        /// registers the task in the root folder and returns it.
        /// </summary>
        public Task AddTask(string path, Trigger trigger, Action action, string userId, string password, TaskLogonType logonType, string description)
        {
            throw new NotSupportedException("The Task Scheduler runs scheduled tasks only on Windows; \"" + path + "\" was not registered.");
        }

        public void Dispose()
        {
        }
    }

    public sealed class TaskFolder
    {
        public void DeleteTask(string name, bool exceptionOnNotExists)
        {
            // Deletes nothing. A true flag throws FileNotFoundException every time, whereas the
            // library throws it only when no task has that name.
            if (exceptionOnNotExists)
                throw new FileNotFoundException("No scheduled task is named \"" + name + "\".");
        }
    }

    public sealed class Task : IDisposable
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public TaskDefinition Definition { get; } = new TaskDefinition();
        public DateTime NextRunTime { get; set; }

        /// <summary>
        /// Always throws, whereas the library saves the changed definition with the Task Scheduler.
        /// </summary>
        public void RegisterChanges()
        {
            throw new NotSupportedException("The Task Scheduler runs scheduled tasks only on Windows.");
        }

        public void Dispose()
        {
        }
    }

    public sealed class TaskDefinition
    {
        public List<Action> Actions { get; } = new List<Action>();
        public List<Trigger> Triggers { get; } = new List<Trigger>();
        public TaskPrincipal Principal { get; } = new TaskPrincipal();
    }

    public sealed class TaskPrincipal
    {
        public TaskRunLevel RunLevel { get; set; }
    }

    public abstract class Action : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public sealed class ExecAction : Action
    {
        /// <summary>
        /// The working directory is ignored, unlike the library, which sets it on the action.
        /// </summary>
        public ExecAction(string path, string arguments, string workingDirectory)
        {
            Path = path;
            Arguments = arguments;
        }

        public string Path { get; set; }
        public string Arguments { get; set; }
    }

    public abstract class Trigger : IDisposable
    {
        protected Trigger(TaskTriggerType triggerType)
        {
            TriggerType = triggerType;
        }

        public TaskTriggerType TriggerType { get; }
        public DateTime StartBoundary { get; set; }

        public void Dispose()
        {
        }
    }

    public sealed class TimeTrigger : Trigger
    {
        public TimeTrigger() : base(TaskTriggerType.Time) { }
    }

    public sealed class DailyTrigger : Trigger
    {
        public DailyTrigger() : base(TaskTriggerType.Daily) { }
    }

    public sealed class WeeklyTrigger : Trigger
    {
        public WeeklyTrigger(DaysOfTheWeek daysOfWeek) : base(TaskTriggerType.Weekly)
        {
            DaysOfWeek = daysOfWeek;
        }

        public DaysOfTheWeek DaysOfWeek { get; set; }
    }

    public sealed class MonthlyTrigger : Trigger
    {
        public MonthlyTrigger(int dayOfMonth, MonthsOfTheYear monthsOfYear) : base(TaskTriggerType.Monthly)
        {
            DaysOfMonth = new[] { dayOfMonth };
            MonthsOfYear = monthsOfYear;
        }

        public int[] DaysOfMonth { get; set; }
        public MonthsOfTheYear MonthsOfYear { get; set; }
    }

    public enum TaskTriggerType { Time = 1, Daily = 2, Weekly = 3, Monthly = 4 }

    public enum TaskLogonType { InteractiveToken = 3 }

    public enum TaskRunLevel { LUA, Highest }

    [Flags]
    public enum DaysOfTheWeek : short { Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64 }

    [Flags]
    public enum MonthsOfTheYear : short { AllMonths = 0xFFF }
}
