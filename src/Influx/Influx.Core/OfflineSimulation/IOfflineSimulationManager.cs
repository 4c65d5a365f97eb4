#region Using Directives

using FendaVia.Influx.Execution;
using FendaVia.Influx.Simulation;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

#endregion

namespace FendaVia.Influx.OfflineSimulation
{
    /// <summary>
    ///     Describes an execution manager that can manage offline simulation.
    /// </summary>
    public interface IOfflineSimulationManager
    {
        /// <summary>
        ///     Gets the earliest and latest time step from time series referenced by the simulation.
        /// </summary>
        /// <param name="simulationId">The simulation to run.</param>
        /// <returns>An object containing simulation start time and simulation end time.</returns>
        IntervalTime GetSimulationPeriod(int simulationId);

         /// <summary>
        ///     Gets the earliest and latest time step for simulation calculation including initialization from time series referenced by the simulation.
        /// </summary>
        /// <param name="simulationId">The simulation to run.</param>
        /// <returns>An object containing simulation start time and simulation end time.</returns>
        IntervalTime GetSimulationPeriodWithInitialization(int simulationId);
    }
}
