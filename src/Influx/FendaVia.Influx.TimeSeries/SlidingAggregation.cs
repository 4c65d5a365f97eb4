using System;
using System.Linq;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// Windows overlap. With a ComputePeriod of 1 h and an AggregationPeriod of 1 day, the 10:00
    /// output aggregates the preceding 24 h.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SlidingAggregation")]
    public class SlidingAggregation : PeriodicAggregationBase
    {
        /// <summary>
        /// Gets or sets the aggregation period.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue(true)]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "AggregationPeriod")]
        public TimeSpan AggregationPeriod { get; set; } = TimeSpan.FromDays(1);

        /// <summary>
        /// When overridden, is used in order to know if the computation
        /// makes aggregation by blocks or sliding aggregation
        /// </summary>
        protected override bool IsSlidingAggregation => true;

        /// <summary>
        /// Called by the <see cref="ComputeMethodBase{T}"/> when the method should be initialized.
        /// </summary>
        /// <param name="configuration">The configuration</param>
        protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
        {
            // Outputs follow ComputePeriod, which is independent of AggregationPeriod, the length
            // of each window.
            configuration.SetupPeriod(this.ComputePeriod).InLocalTime(configuration.ServiceProvider.GetService<ITimeService>());

            // optionaly take the value just before the aggregation period to compute correctly
            // and include the beginning only in this case too
            if (this.RequireValuesOutsideTheInterval)
            {
                configuration.SetupInputWindow(this.InputTimeSeries).TakeBefore(this.AggregationPeriod).IncludeBeginningDataSample();
            }
            else
            {
                configuration.SetupInputWindow(this.InputTimeSeries).TakeBefore(this.AggregationPeriod);
            }
        }

        /// <summary>
        /// Computes the aggregation on the array of inputs
        /// </summary>
        /// <param name="time">The time</param>
        /// <param name="filteredData">The array of input data</param>
        /// <returns>The computed aggregation</returns>
        protected override double? ComputeAggregation(DateTime time, DataSample<double>[] filteredData)
        {
            switch (this.AggregationFunction)
            {
                case PeriodicAggregationFunction.Sum:
                    return filteredData.Sum(d => d.Value);
                case PeriodicAggregationFunction.Avg:
                    return filteredData.Average(d => d.Value);
                case PeriodicAggregationFunction.Min:
                    return filteredData.Min(d => d.Value);
                case PeriodicAggregationFunction.Max:
                    return filteredData.Max(d => d.Value);
                case PeriodicAggregationFunction.WeightedMean:
                    // These bounds match the TakeBefore(AggregationPeriod) input window, ending at
                    // the output time.
                    return ScalarMathMethods.WeightedMean(time - this.AggregationPeriod, time, filteredData);
                case PeriodicAggregationFunction.Integral:
                    // With continuity disabled, a zero threshold is passed.
                    return ScalarMathMethods.Integral(time - this.AggregationPeriod, time, filteredData, this.UseContinuityThreshold ? this.ContinuityThreshold : TimeSpan.Zero, IntegralOrder.Rectangle);
                case PeriodicAggregationFunction.Variation:
                    return ScalarMathMethods.Variation(time - this.AggregationPeriod, time, filteredData);
                default:
                    // Any aggregation function not listed here is rejected.
                    throw new NotSupportedException();
            }
        }
    }
}
