using FendaVia.Em2s;
using FendaVia.Influx.Entities;

// ReSharper disable once CheckNamespace
namespace FendaVia.Influx.Execution
{
    /// <summary>
    ///     Task that allow triggering when timeseries value change for a period.
    /// </summary>
    public interface ITriggeredTask : ITask, IEntityBase
    {
        /// <summary>
        ///     If set to true, the system will running task immediatly even if conditions are not reached. This is valid only for
        ///     the first schedule run.
        /// </summary>
        bool RunImmediatelyAfterStartup { get; }

        /// <summary>
        /// Settable, unlike TimeSeriesTrigger and RunImmediatelyAfterStartup, so the scheduler
        /// configuration can be replaced after creation.
        /// </summary>
        InfluxSchedulerConfiguration InfluxScheduler { get; set; }

        TimeSeriesTriggerConfiguration TimeSeriesTrigger { get; }
    }
}
