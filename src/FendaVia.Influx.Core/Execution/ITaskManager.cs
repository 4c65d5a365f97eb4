using System;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Represents the task manager service.
    /// </summary>
    public interface ITaskManager
    {
        /// <summary>
        /// Gets a value indicating that the task manager is idle or at least one task has been launched or is executing.
        /// </summary>
        bool IsIdle { get; }

        /// <summary>
        /// Gets list of registered tasks
        /// </summary>
        TaskInformation[] GetTasks();

        /// <summary>
        /// Gets list of executing tasks
        /// </summary>
        TaskProcessInformation[] GetExecutingTasks();

        /// <summary>
        /// Cancel a task.
        /// </summary>
        /// <param name="id">Process id of the task to cancel.</param>
        void CancelTask(int id);

        /// <summary>
        /// Gets the task execution user options.
        /// </summary>
        /// <param name="id">The task ID</param>
        /// <returns>Returns the task execution options</returns>
        TaskServiceExecutionOptions GetTaskExecutionOptions(Guid id);

        /// <summary>
        /// Starts a new task.
        /// </summary>
        /// <param name="id">The task ID.</param>
        /// <param name="options">The execution options.</param>
        void StartNewTask(Guid id, TaskServiceExecutionOptions options);

        /// <summary>
        /// Starts the task manager service.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the task manager service.
        /// </summary>
        void Stop();
    }
}
