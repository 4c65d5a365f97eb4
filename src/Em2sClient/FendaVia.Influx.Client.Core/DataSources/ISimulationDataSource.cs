/*
 * Lets a data source carry a nullable simulation ID, and defines the property name
 * "__simulationID" as a shared constant.
 */
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Client;

public interface ISimulationDataSource
{
    int? SimulationId { get; set; }
}

public static class SimulationDataSourceConstants
{
    public const string SimulationIdPropertyName = "__simulationID";
}
