namespace FendaVia.Influx.Entities.Models.HydraulicDiagnostic
{
    /// <summary>
    /// Represents steady flow validator
    /// </summary>
    public interface ISteadyFlowMetricsValidator
    {
        /// <summary>
        /// Validate steady flow
        /// </summary>
        /// <param name="volumes">Steady flow</param>
        void Validate(SteadyFlowMetrics volumes);
    }
}
