using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// None data samples calculator.
    /// </summary>
    internal sealed class NoneDataSamplesCalculator : IDataSamplesCalculator
    {
        /// <summary>
        /// Return the first data sample from dataSamples.
        /// </summary>
        /// <param name="dataSamples">The data samples.</param>
        /// <returns>First data samples from dataSamples.</returns>
        public double? Calculate(IEnumerable<DataSample<double>> dataSamples)
        {
            // Returns the first sample's value with no validation step. Empty input gives null.
            return dataSamples.FirstOrDefault()?.Value;
        }
    }
}
