using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Integral data samples calculator class.
    /// </summary>
    internal sealed class IntegralDataSamplesCalculator : BasePeriodDataSamplesCalculator, IDataSamplesCalculator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntegralDataSamplesCalculator"/> class.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        public IntegralDataSamplesCalculator(DateTime startTime, DateTime endTime) : base(startTime, endTime)
        {
        }

        /// <summary>
        /// Integral the specified data samples.
        /// </summary>
        /// <param name="dataSamples">The data samples.</param>
        /// <returns>The integral.</returns>
        public double? Calculate(IEnumerable<DataSample<double>> dataSamples)
        {
            // Integrates over the stored startTime to endTime window using rectangle order, not
            // over the span of the samples. Null or empty input gives null, and missing samples
            // throw.
            return this.AreDataSamplesValid(dataSamples) ? ScalarMathMethods.Integral(this.startTime, this.endTime, dataSamples, default(TimeSpan), IntegralOrder.Rectangle, true) : null;
        }
    }
}
