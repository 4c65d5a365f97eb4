using System;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Identifies a time series tracker: the task owning it, in one simulation.
    /// </summary>
    public readonly record struct TrackerKey(Guid OwnerId, int SimulationId);
}
