/*
 * Exposes a base path and an optional simulation end time.
 */
using System;

namespace FendaVia.Influx.OfflineSimulation
{
    public interface ISimulatedContext
    {
        string BasePath { get; }
        DateTime? SimulationEndTime { get; }
    }
}
