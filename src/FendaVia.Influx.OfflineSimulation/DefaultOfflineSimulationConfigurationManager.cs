/*
 * A default configuration manager that gives no offline simulation address, returning an empty
 * string.
 */
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.OfflineSimulation
{
    [ExcludeFromCodeCoverage]
    public class DefaultOfflineSimulationConfigurationManager : IOfflineSimulationConfigurationManager
    {
        public string GetOfflineSimulationUrl()
        {
            return string.Empty;
        }
    }
}
