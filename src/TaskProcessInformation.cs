/*
 * Serializable snapshot of one running task instance, built by the task manager under its lock
 * from the instance id, its registration, its start time and its root progress. Percentage and
 * Operation are copied as values. SubTasks refers to the live progress bag, so its contents keep
 * changing after the snapshot is taken. TaskInstance is kept internal and carries no DataMember,
 * so it is not serialized.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Execution
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class TaskProcessInformation
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public bool IsUserCancellable { get; set; }

        [DataMember]
        public double Percentage { get; set; }

        [DataMember]
        public string Operation { get; set; }

        [DataMember]
        public ConcurrentBag<TaskProgress> SubTasks { get; set; }

        internal TaskProcessInformation(int id, TaskManagerRegistration registration, DateTime startTime, TaskProgress taskProgress)
        {
            this.Id = id;
            this.Name = registration.Name;
            // The manager records start times with DateTime.Now, so this converts local time to
            // UTC.
            this.StartTime = startTime.ToUniversalTime();
            // Cancellability is taken from the registration's IsUserSchedulable flag.
            this.IsUserCancellable = registration.Configuration.IsUserSchedulable;
            this.TaskInstance = registration.TaskInstance;
            this.Percentage = taskProgress.Percentage;
            this.Operation = taskProgress.Operation;
            this.SubTasks = taskProgress.SubTasks;
        }

        internal ITask TaskInstance { get; private set; }
    }
}
