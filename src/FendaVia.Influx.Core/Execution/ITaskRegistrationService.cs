namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Provides capability to register tasks.
    /// </summary>
    public interface ITaskRegistrationService
    {
        /// <summary>
        /// Register a background task.
        /// </summary>
        /// <param name="name">Name of the task.</param>
        /// <param name="task">Task instance.</param>
        void RegisterBackgroundTask(string name, ITask task);

        /// <summary>
        /// Register a task.
        /// </summary>
        /// <param name="name">Name of the task.</param>
        /// <param name="task">Task instance.</param>
        /// <param name="configuration">Configuration of the task.</param>
        void RegisterTask(string name, ITask task, TaskConfiguration configuration);

        /// <summary>
        /// Gets the collection of the registered task.
        /// </summary>
        internal TaskManagerRegistrationBase[] GetTasks();
    }
}
