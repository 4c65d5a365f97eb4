/*
 * Builds endpoint names with zero-padded ids: 42 gives "simulation_00042", while 123456 gives
 * "simulation_123456".
 */
namespace FendaVia.Influx.OfflineSimulation
{
    public static class OfflineSimulationHelper
    {
        public static string GetSimulationEndpointName(int simulationId)
        {
            return $"simulation_{simulationId:00000}";
        }
    }
}
