namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Represents the simple task. A task is program that runs asynchronously.
    /// </summary>
    public interface ITask
    {
        /// <summary>
        /// Execute the task.
        /// </summary>
        /// <param name="context">The task execution context.</param>
        void Execute(IInfluxTaskExecutionContext context);
    }
}
