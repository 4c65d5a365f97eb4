using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Average data samples calculator class.
    /// </summary>
    internal sealed class AverageDataSamplesCalculator : BaseDataSamplesCalculator, IDataSamplesCalculator
    {
        /// <summary>
        /// Compute average from this.
        /// </summary>
        /// <param name="dataSamples">The data samples.</param>
        /// <returns>Average of the dataSamples.</returns>
        public double? Calculate(IEnumerable<DataSample<double>> dataSamples)
        {
            // Returns null for null or empty input, and a missing sample throws. Example: values
            // 2, 4, 9 give 5.
            return AreDataSamplesValid(dataSamples) ? (double?)dataSamples.Average(e => e.Value) : null;
        }
    }
}
