// ReSharper disable once CheckNamespace

namespace FendaVia.Influx.OfflineSimulation
{
    public interface IOfflineSimulationConfigurationManager
    {
        /// <summary>
        /// Returned as a plain string, so the signature enforces no URL format.
        /// </summary>
        string GetOfflineSimulationUrl();
    }
}
