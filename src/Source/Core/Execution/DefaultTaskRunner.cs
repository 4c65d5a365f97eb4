using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Default <see cref="ITaskRunnerLauncher"/>, using Task.Run
    /// </summary>
    public class DefaultTaskRunner : ITaskRunnerLauncher
    {
        /// <summary>
        /// Runs a task by its reference.
        /// </summary>
        /// <param name="taskToExecute">The task to be executed</param>
        /// <param name="executionContext">The task's execution context</param>
        /// <param name="cancellationToken">Token for cancellation</param>
        public Task RunTaskAsync(ITask taskToExecute, IInfluxTaskExecutionContext executionContext, CancellationToken cancellationToken = default)
        {
            // Null arguments are rejected here, before anything is queued on the thread pool.
            ValidationHelper.IsNotNull(taskToExecute);
            ValidationHelper.IsNotNull(executionContext);
            // The token only stops the run if it is cancelled before scheduling. Once Execute
            // starts, stopping depends on the context's own token.
            return Task.Run(() => taskToExecute.Execute(executionContext), cancellationToken);
        }
    }
}
