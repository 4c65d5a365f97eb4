/*
 * Service that keeps simulations by integer Id and can also find them by name. It adds, removes
 * and lists simulations, and sets or clears user simulation status flags for one simulation Id.
 */
using FendaVia.Influx.Execution;
using FendaVia.Influx.Simulation;

namespace FendaVia.Influx
{
    public interface IInfluxSimulationManager : IService
    {
        void AddSimulation(IInfluxSimulation simulation);

        void RemoveSimulation(int simulationId);

        IInfluxSimulation GetSimulation(int id);

        IInfluxSimulation GetSimulationByName(string name);

        IInfluxSimulation[] GetSimulations();

        void UnsetSimulationStatus(int simulationId);

        void UnsetStatuses(int simulationId, IEnumerable<InfluxUserSimulationStatus> statusesFlagToUnset);

        void SetSimulationStatus(int simulationId, InfluxUserSimulationStatus statusFlagToSet);
    }
}
