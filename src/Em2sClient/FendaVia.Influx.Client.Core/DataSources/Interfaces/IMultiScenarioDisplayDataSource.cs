/*
 * Settable flag with which a data source switches multi-scenario display on or off.
 */
namespace FendaVia.Influx.Client;

public interface IMultiScenarioDisplayDataSource
{
    bool MultiScenarioDisplay { get; set; }
}
