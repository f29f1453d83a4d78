using System;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Provides a POD class that defines a task that can be scheduled to be invoked on a regular basis.
    /// </summary>
    public class SchedulableTask
    {
        /// <summary>
        /// Creates a new instance of the SchedulableTask class.
        /// </summary>
        public SchedulableTask()
        {
        }

        /// <summary>
        /// Gets or sets the next datetime the task will be run on.
        /// </summary>
        public DateTime? NextExecutionDate { get; set; }

        /// <summary>
        /// Gets or sets the frequency at which the update service should be scheduled to run.
        /// </summary>
        public ScheduledExecutionFrequency Frequency { get; set; }

        /// <summary>
        /// Gets or sets the executable which will be scheduled to run.
        /// </summary>
        public string Executable { get; set; }

        /// <summary>
        /// Gets or sets the parameters to the executable which will be scheduled to run.
        /// </summary>
        public string Arguments { get; set; }

        /// <summary>
        /// Gets or sets the scheduled task name.
        /// </summary>
        public string TaskName { get; set; }
    }
}
