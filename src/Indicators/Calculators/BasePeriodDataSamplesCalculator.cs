using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    internal abstract class BasePeriodDataSamplesCalculator : BaseDataSamplesCalculator
    {
        protected readonly DateTime startTime;
        protected readonly DateTime endTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="BasePeriodDataSamplesCalculator" /> class.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        protected BasePeriodDataSamplesCalculator(DateTime startTime, DateTime endTime)
        {
            // The bounds go through ValidationHelper.IsGreaterThan before they are stored. Derived
            // calculators then use exactly the start and end they were built with.
            ValidationHelper.IsGreaterThan(endTime, startTime);

            this.startTime = startTime;
            this.endTime = endTime;
        }
    }
}
