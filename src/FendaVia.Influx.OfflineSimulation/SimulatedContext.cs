/*
 * Holds the simulation base path and an optional end time, neither of which can change. The
 * one-argument constructor leaves SimulationEndTime null, and the two-argument constructor chains
 * to it.
 */
using System;

namespace FendaVia.Influx.OfflineSimulation
{
    public sealed class SimulatedContext : ISimulatedContext
    {
        public SimulatedContext(string basePath)
        {
            BasePath = basePath;
        }

        public SimulatedContext(string basePath, DateTime? endTime) : this(basePath)
        {
            SimulationEndTime = endTime;
        }

        public string BasePath { get; }

        public DateTime? SimulationEndTime { get; }
    }
}
