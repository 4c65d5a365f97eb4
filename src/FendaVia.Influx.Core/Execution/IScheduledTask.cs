using FendaVia.Influx.Entities.Models;
using FendaVia.Em2s;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Represents a strongly typed scheduled task persisted in the influx entities store
    /// </summary>
    public interface IScheduledTask : ITask, IEntityBase
    {
        /// <summary>
        /// Gets the influx running options associates to the scheduled task
        /// </summary>
        InfluxSchedulerConfiguration InfluxScheduler { get; set; }
    }
}
