/*
 * Collects task registrations in the order they are made. RegisterTask adds trigger-driven tasks
 * with a configuration, and RegisterBackgroundTask adds tasks run once for the life of the
 * manager. GetTasks returns a copy of the list.
 */
using System.Collections.Generic;

namespace FendaVia.Influx.Execution
{
    internal class TaskRegistrationService : ITaskRegistrationService
    {
        private readonly List<TaskManagerRegistrationBase> tasks;

        public TaskRegistrationService()
        {
            this.tasks = new List<TaskManagerRegistrationBase>();
        }

        public void RegisterBackgroundTask(string name, ITask task)
        {
            this.tasks.Add(new TaskManagerBackgroundRegistration(name, task));
        }

        public void RegisterTask(string name, ITask task, TaskConfiguration configuration)
        {
            this.tasks.Add(new TaskManagerRegistration(name, task, configuration));
        }

        public TaskManagerRegistrationBase[] GetTasks()
        {
            return this.tasks.ToArray();
        }
    }
}
