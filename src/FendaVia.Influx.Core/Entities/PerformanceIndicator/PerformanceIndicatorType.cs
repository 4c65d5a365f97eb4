namespace FendaVia.Influx.Entities.PerformanceIndicator
{
    /// <summary>
    /// Enumeration describing the coverage of the metrology for the computation of the performance indicators
    /// </summary>
    public enum PerformanceRatio
    {
        /// <summary>
        /// Low metrology coverage
        /// </summary>
        Low,

        /// <summary>
        /// Medium metrology coverage
        /// </summary>
        Medium,

        /// <summary>
        /// High metrology coverage
        /// </summary>
        High,
    }
}
