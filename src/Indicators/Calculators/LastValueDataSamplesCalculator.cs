using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// The last value data samples calculator class.
    /// </summary>
    internal sealed class LastValueDataSamplesCalculator : BaseDataSamplesCalculator, IDataSamplesCalculator
    {
        /// <summary>
        /// Calculate last value from dataSamples.
        /// </summary>
        /// <param name="dataSamples">The data samples.</param>
        /// <returns>Last value for the dataSamples.</returns>
        public double? Calculate(IEnumerable<DataSample<double>> dataSamples)
        {
            // Takes the last sample in enumeration order, not the latest timestamp. For values 5,
            // 8, 6 it returns 6. Empty input gives null.
            return AreDataSamplesValid(dataSamples) ? dataSamples.LastOrDefault()?.Value : null;
        }
    }
}
