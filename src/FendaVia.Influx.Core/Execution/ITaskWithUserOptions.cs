using FendaVia.Influx.Execution.TasksManagement;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Represents the influx task with the ability to provide a user parameters to process or custom business validation.
    /// </summary>
    public interface ITaskWithUserOptions : ITask
    {
        /// <summary>
        /// Gets the default user run options for this task.
        /// </summary>
        TaskUserParameters GetUserRunDefaultOptions();
    }
}
