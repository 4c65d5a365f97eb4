/*
 * Holds the name and task object that every registration has, and gives each registration a fresh
 * random Guid through which tasks are looked up.
 */
using System;

namespace FendaVia.Influx.Execution
{
    internal class TaskManagerRegistrationBase
    {
        public TaskManagerRegistrationBase(string name, ITask task)
        {
            this.Id = Guid.NewGuid();
            this.Name = name;
            this.TaskInstance = task;
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }

        public ITask TaskInstance { get; private set; }
    }
}
