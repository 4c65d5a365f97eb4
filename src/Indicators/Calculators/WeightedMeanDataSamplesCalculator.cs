using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Weighted mean data samples calculator class.
    /// </summary>
    internal sealed class WeightedMeanDataSamplesCalculator : BasePeriodDataSamplesCalculator, IDataSamplesCalculator
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="WeightedMeanDataSamplesCalculator" /> class.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        public WeightedMeanDataSamplesCalculator(DateTime startTime, DateTime endTime) : base(startTime, endTime)
        {
        }

        /// <summary>
        /// Weighted mean calculation of the dataSamples.
        /// </summary>
        /// <param name="dataSamples">The data samples.</param>
        /// <returns>The {weighted} mean of the dataSamples.</returns>
        public double? Calculate(IEnumerable<DataSample<double>> dataSamples)
        {
            // The stored period bounds are passed along with the samples, so the same samples can
            // give different results for different periods. Null or empty input gives null.
            return AreDataSamplesValid(dataSamples) ? ScalarMathMethods.WeightedMean(startTime, endTime, dataSamples) : null;
        }
    }
}
