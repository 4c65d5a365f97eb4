using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Min data samples calculator.
    /// </summary>
    internal sealed class MinDataSamplesCalculator : BaseDataSamplesCalculator, IDataSamplesCalculator
    {
        /// <summary>
        /// Calculate min from dataSamples.
        /// </summary>
        /// <param name="dataSamples">The data samples.</param>
        /// <returns>Min of the dataSamples.</returns>
        public double? Calculate(IEnumerable<DataSample<double>> dataSamples)
        {
            // Returns null for null or empty input, and missing samples throw. Example: values 3,
            // -1, 2 give -1.
            return AreDataSamplesValid(dataSamples) ? (double?)dataSamples.Min(e => e.Value) : null;
        }
    }
}
