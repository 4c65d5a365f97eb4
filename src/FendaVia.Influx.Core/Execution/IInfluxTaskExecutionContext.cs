using System;
using System.Threading;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Represents a task execution context.
    /// </summary>
    public interface IInfluxTaskExecutionContext
    {
        /// <summary>
        /// Sends a cancellation signal from the task context.
        /// </summary>
        CancellationToken CancellationToken { get; }

        /// <summary>
        /// Gets the model execution repository.
        /// </summary>
        IModelExecutionRepository ModelExecutionRepository { get; }

        /// <summary>
        /// Gets the influx entity store.
        /// </summary>
        IExecutionEntityStore EntityStore { get; }

        /// <summary>
        /// Gets the influx current simulation.
        /// </summary>
        InfluxExecutionSimulation Simulation { get; }

        /// <summary>
        /// Gets the compute dispatcher factory to start time series computation.
        /// </summary>
        IComputeDispatcherFactory ComputeDispatcherFactory { get; }

        /// <summary>
        /// Gets all services provider that can be extracted from the context.
        /// </summary>
        Em2s.IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// Gets the progress of the task
        /// </summary>
        TaskProgress Progress { get; }

        /// <summary>
        /// Gets the runtime parameters of the task.
        /// </summary>
        object Parameters { get; }

        /// <summary>
        /// Gets a value determining if the current task is a startup task or not.
        /// </summary>
        /// <remarks>A startup task is a task that is executed at the start of the application. Background tasks are not startup tasks.</remarks>
        bool IsStartupTask { get; }

        /// <summary>
        /// Gets the current time.
        /// </summary>
        DateTime CurrentTime { get; }

        /// <summary>
        /// Gets a value determining if the task has been cancelled by the user or not.
        /// </summary>
        bool IsUserCancelled { get; }

        /// <summary>
        /// Gets the triggers of the task
        /// </summary>
        ITaskTrigger[] Triggers { get; }
    }
}
