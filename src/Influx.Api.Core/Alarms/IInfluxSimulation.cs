/*
 * Read-only description of one simulation: an integer Id used by IInfluxSimulationManager for
 * lookup, its type, scenario Guids, optional snapshot time and time mode, the factory, strategy
 * and container used to query its time series, and display flags.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx
{
    public interface IInfluxSimulation
    {
        int Id { get; }

        InfluxSimulationType SimulationType { get; }

        IReadOnlyList<Guid> MultiScenarioIds { get; }

        DateTime? SnapshotTime { get; }

        IInfluxSimulationTimeSeriesManagersFactory TimeSeriesManagersFactory { get; }

        InfluxSimulationModelsStrategy ModelsExecutionQueryStrategy { get; }

        TimeSeriesDataContainer TimeSeriesDataContainer { get; }

        TimeMode? TimeMode { get; }

        bool IsAlwaysDisplayed { get; }

        bool HideScenario { get; }

        int? ParentId { get; }

        string DisplayName { get; }
    }
}
