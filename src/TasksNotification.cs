/*
 * Summary notification listing the task definitions that have at least one running instance. The
 * names are sorted, and a definition with several instances counts once. Equals compares only
 * these sorted name lists, element by element. The manager uses it to skip resending a summary
 * when the set of running tasks has not changed.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Execution
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class TasksNotification : Notification
    {
        internal TasksNotification(TaskInformation[] tasks)
        {
            this.RunningTasksCount = tasks.Count(t => t.RunningTasks.Length > 0);

            this.RunningTasksList = tasks.Where(t => t.RunningTasks.Length > 0).OrderBy(t => t.Name).Select(t => t.Name).ToArray();
        }

        [DataMember]
        public int RunningTasksCount { get; set; }

        [DataMember]
        public string[] RunningTasksList { get; set; }

        public bool Equals(TasksNotification task)
        {
            if (this.RunningTasksList.Length != task.RunningTasksList.Length)
            {
                return false;
            }

            for (int i = 0; i < this.RunningTasksList.Length; i++)
            {
                // Strings compare by value here, so the same names in the same order make the
                // notifications equal.
                if (this.RunningTasksList[i] != task.RunningTasksList[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
