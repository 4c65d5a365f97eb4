using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Task information
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class TaskInformation
    {
        /// <summary>
        /// Unique identifier of the task
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Name of the process
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Indicates if the task might be run concurrently in several
        /// threads/processor/processes
        /// </summary>
        public bool AllowConcurrentExecution { get; set; }

        /// <summary>
        /// Indicates the can be manually scheduled by the user
        /// </summary>
        public bool IsUserSchedulable { get; set; }

        /// <summary>
        /// List of running processes
        /// </summary>
        [DataMember]
        public TaskProcessInformation[] RunningTasks { get; set; }

        /// <summary>
        /// Indicates if this task has running tasks
        /// </summary>
        public bool HasRunningTasks => RunningTasks != null && RunningTasks.Length != 0;

        /// <summary>
        /// The running tasks are taken from the caller, while the other values come from the
        /// registration and its configuration.
        /// </summary>
        internal TaskInformation(TaskManagerRegistration registration, TaskProcessInformation[] runningTasks)
        {
            this.Id = registration.Id;
            this.Name = registration.Name;
            // This flag and IsUserSchedulable lack DataMember, so they are not serialized and a
            // deserialized instance carries false for both.
            this.AllowConcurrentExecution = registration.Configuration.AllowConcurrentExecution;
            // Stored as given, without copying. A null or empty array makes HasRunningTasks false.
            this.RunningTasks = runningTasks;
            this.IsUserSchedulable = registration.Configuration.IsUserSchedulable;
        }
    }
}
