/*
 * Prepares a simulation from a SimulationInitializationContext in one call.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx
{
    public interface ISimulationInitialization
    {
        void InitializeSimulation(SimulationInitializationContext context);
    }
}
