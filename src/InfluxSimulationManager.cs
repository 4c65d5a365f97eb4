/*
 * Keeps an in-memory registry of simulations keyed by id, and updates their persisted status flags
 * through a data context made for each call. The extension methods sit on top of the registry: one
 * lists scenario-type simulations to compare, ordered by display name; the others resolve a
 * simulation from the ambient InfluxAsyncQueryOptions, or point those options at a simulation
 * found by id or by scenario. The registry is filled by AddSimulation and emptied by Stop.
 */
using System.Collections.Concurrent;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Scenario;
using FendaVia.Influx.Simulation;
using FendaVia.Influx.SpecializedRepositories;
using InfluxSimulationType = FendaVia.Influx.InfluxSimulationType;

namespace FendaVia.Influx;

public static class InfluxSimulationManagerExtensions
{
    /// <summary>
    /// A simulation is dropped if any of its MultiScenarioIds matches the Id of an ignored
    /// scenario. The current simulation is excluded only when an id is passed.
    /// </summary>
    public static IOrderedEnumerable<IInfluxSimulation> GetSimulationsToCompare(this IInfluxSimulationManager manager, int? currentSimulationId = default, IEnumerable<MultiScenarioEntity>? scenariosToIgnore = null)
    {
        var query = manager.GetSimulations().Where(
            s => s.SimulationType == InfluxSimulationType.Scenario
                 && (!currentSimulationId.HasValue || s.Id != currentSimulationId));

        // With nothing to ignore, only the type and current-id filters apply.
        if (scenariosToIgnore == null || !scenariosToIgnore.Any())
        {
            return query.OrderBy(c => c.DisplayName);
        }

        var scenarioToIgnoreIds = scenariosToIgnore.Select(s => s.Id).ToList();

        return query
            .Where(simulation => !simulation.MultiScenarioIds.Any(id => scenarioToIgnoreIds.Contains(id)))
            .OrderBy(c => c.DisplayName);
    }

    public static IInfluxSimulation? GetSimulationFromCurrentContext(this IInfluxSimulationManager manager)
    {
        // Reads the ambient simulation id. When none is set, the result is null instead of a
        // lookup.
        if (InfluxAsyncQueryOptions.SimulationId.HasValue)
        {
            return manager.GetSimulation(InfluxAsyncQueryOptions.SimulationId.Value);
        }

        return null;
    }

    public static InfluxAsyncQueryOptionsScope ChangeAsyncQueryOptionsScopeUsingSimulationOrScenario(this IInfluxSimulationManager manager, int? simulationId, Guid? scenario)
    {
        // The scope is captured before anything is set, so the returned scope holds the options as
        // they were before this call.
        var scope = InfluxAsyncQueryOptions.Capture();

        // A simulation id wins over a scenario when both are given. When both are null, nothing is
        // set and the captured scope is returned.
        if (simulationId.HasValue)
        {
            var simulation = manager.GetSimulation(simulationId.Value);
            if (simulation == null)
            {
                throw new InvalidOperationException($"Simulation {simulationId.Value} not found");
            }

            InfluxAsyncQueryOptions.SetSimulation(simulation.Id);

            return scope;
        }

        if (scenario.HasValue)
        {
            // Takes the first simulation, in GetSimulations order, whose MultiScenarioIds contain
            // the scenario.
            var simulationOfScenario = manager.GetSimulations().FirstOrDefault(s => s.MultiScenarioIds.Contains(scenario.Value));
            if (simulationOfScenario == null)
            {
                throw new InvalidOperationException($"Scenario {scenario.Value} not found");
            }

            InfluxAsyncQueryOptions.SetSimulation(simulationOfScenario.Id);
        }

        return scope;
    }
}

public class InfluxSimulationManager : IInfluxSimulationManager, IService
{
    private readonly ISpecializedRepositoriesFactory specializedRepositoriesFactory;

    /// <summary>
    /// Concurrent map keyed by simulation Id, so registration and lookup can run from several
    /// threads.
    /// </summary>
    private readonly ConcurrentDictionary<int, IInfluxSimulation> simulations = new ConcurrentDictionary<int, IInfluxSimulation>();

    public InfluxSimulationManager(ISpecializedRepositoriesFactory specializedRepositoriesFactory)
    {
        this.specializedRepositoriesFactory = specializedRepositoriesFactory;
    }

    public void AddSimulation(IInfluxSimulation simulation)
    {
        // TryAdd fails on an existing id, so a second simulation with the same Id is rejected and
        // the first one is kept.
        if (!this.simulations.TryAdd(simulation.Id, simulation))
        {
            throw new InvalidOperationException($"The simulation {simulation.Id} already exists");
        }
    }

    public void RemoveSimulation(int simulationId)
    {
        // Removing an id that is not registered is a silent no-op.
        this.simulations.TryRemove(simulationId, out _);
    }

    public IInfluxSimulation GetSimulation(int id)
    {
        if (this.simulations.TryGetValue(id, out var result))
        {
            return result;
        }

        throw new InvalidOperationException($"The simulation {id} does not exist");
    }

    public IInfluxSimulation? GetSimulationByName(string name)
    {
        // Returns null when no display name matches. SingleOrDefault throws if two simulations
        // share the name.
        return this.simulations.Values.SingleOrDefault(simulation => simulation.DisplayName == name);
    }

    public IInfluxSimulation[] GetSimulations()
    {
        // Returns a snapshot array, so later adds and removes do not change an array already
        // returned.
        return this.simulations.Values.ToArray();
    }

    public void UnsetSimulationStatus(int simulationId)
    {
        using (var context = specializedRepositoriesFactory.CreateDataContext())
        {
            // Only the status flags are changed; other flags on the row stay as they are. A
            // simulation with no row is skipped without error, and more than one row for the id
            // throws.
            var mappedSimulation = context.InfluxUserSimulation.SingleOrDefault(e => e.SimulationId == simulationId);
            if (mappedSimulation != null)
            {
                mappedSimulation.Status = InfluxUserSimulationStatusFlagsHelper.UnSetSimulatedStatus(mappedSimulation.Status);
                context.SaveChanges();
            }
        }
    }

    public void UnsetStatuses(int simulationId, IEnumerable<InfluxUserSimulationStatus> statusesFlagToUnset)
    {
        using (var context = specializedRepositoriesFactory.CreateDataContext())
        {
            var mappedSimulation = context.InfluxUserSimulation.SingleOrDefault(e => e.SimulationId == simulationId);
            if (mappedSimulation != null)
            {
                mappedSimulation.Status = InfluxUserSimulationStatusFlagsHelper.UnsetStatuses(mappedSimulation.Status, statusesFlagToUnset);
                context.SaveChanges();
            }
        }
    }

    public void SetSimulationStatus(int simulationId, InfluxUserSimulationStatus statusFlagToSet)
    {
        using (var context = specializedRepositoriesFactory.CreateDataContext())
        {
            var mappedSimulation = context.InfluxUserSimulation.SingleOrDefault(e => e.SimulationId == simulationId);
            if (mappedSimulation != null)
            {
                mappedSimulation.Status = InfluxUserSimulationStatusFlagsHelper.SetStatus(mappedSimulation.Status, statusFlagToSet);
                context.SaveChanges();
            }
        }
    }

    public void Start()
    {
    }

    public void Stop()
    {
        // Clears every registered simulation. Persisted statuses are not touched.
        this.simulations.Clear();
    }
}
