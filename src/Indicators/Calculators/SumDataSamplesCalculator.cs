using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Sum data samples calculator.
    /// </summary>
    internal sealed class SumDataSamplesCalculator : BaseDataSamplesCalculator, IDataSamplesCalculator
    {
        /// <summary>
        /// Calculate sum from dataSamples.
        /// </summary>
        /// <param name="dataSamples">The data samples.</param>
        /// <returns>Sum of the dataSamples</returns>
        public double? Calculate(IEnumerable<DataSample<double>> dataSamples)
        {
            // Returns null for null or empty input, not zero, and missing samples throw. Example:
            // 1.5, 2.5, 3 give 7.
            return AreDataSamplesValid(dataSamples) ? (double?)dataSamples.Sum(e => e.Value) : null;
        }
    }
}
