using FendaVia.Influx.Execution;

namespace FendaVia.Influx.OfflineSimulation
{
    /// <summary>
    ///     Represents an offline simulation model.
    /// </summary>
    public interface IOfflineSimulationTask
    {
        /// <summary>Executes offline simulation.</summary>
        /// <param name="context">The offline simulation context.</param>
        void ExecuteOffline(IOfflineSimulationExecutionContext context);
    }
}
