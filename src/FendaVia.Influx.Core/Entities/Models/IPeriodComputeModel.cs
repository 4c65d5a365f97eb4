using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Entities.Models
{
    /// <summary>
    /// Interface for a model which provides a period compute operation
    /// </summary>
    public interface IPeriodComputeModel
    {
        /// <summary>
        /// Gets the period compute model name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Builds a period compute signal
        /// </summary>
        /// <param name="computationInterval">Time interval</param>
        /// <param name="context">Execution context</param>
        /// <param name="task">Task</param>
        void Compute(InfluxPeriodInterval computationInterval, IInfluxTaskExecutionContext context, TaskProgress task);
    }
}
