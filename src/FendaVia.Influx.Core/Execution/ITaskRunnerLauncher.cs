using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Represents the launcher that creates process
    /// </summary>
    public interface ITaskRunnerLauncher
    {
        /// <summary>
        /// Runs a task in a process task.
        /// </summary>
        /// <param name="taskToExecute">Task to execute.</param>
        /// <param name="executionContext">Execution context.</param>
        /// <param name="cancellationToken">Cancellation token to manually cancel the task.</param>
        /// <returns>Task</returns>
        Task RunTaskAsync(ITask taskToExecute, IInfluxTaskExecutionContext executionContext, CancellationToken cancellationToken = default);
    }
}
