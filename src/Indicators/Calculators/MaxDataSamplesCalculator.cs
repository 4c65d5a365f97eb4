using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Max data samples calculator class.
    /// </summary>
    internal sealed class MaxDataSamplesCalculator : BaseDataSamplesCalculator, IDataSamplesCalculator
    {
        /// <summary>
        /// Calculate max from dataSamples.
        /// </summary>
        /// <param name="dataSamples">The data samples.</param>
        /// <returns>Max of the dataSamples.</returns>
        public double? Calculate(IEnumerable<DataSample<double>> dataSamples)
        {
            // Returns null for null or empty input, and missing samples throw. Example: values 3,
            // -1, 2 give 3.
            return AreDataSamplesValid(dataSamples) ? (double?)dataSamples.Max(e => e.Value) : null;
        }
    }
}
