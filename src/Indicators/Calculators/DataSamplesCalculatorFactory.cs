/*
 * Chooses the calculator for an aggregation function from the kind of computation context. A
 * period context gets a calculator built for its start and end times, a series context gets one
 * from a fixed set, and any other context throws.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Class for calculation data samples.
    /// </summary>
    public static class DataSamplesCalculatorFactory
    {
        /// <summary>Gets the specialized calculator.</summary>
        /// <param name="indicatorComputationContext">The indicator computation context.</param>
        /// <param name="aggregationFunctionType">Type of the aggregation function.</param>
        /// <returns>The IData samples calculator.</returns>
        /// <exception cref="TypeLoadException">aggregationFunctionType type is not defined.</exception>
        public static IDataSamplesCalculator GetSpecializedCalculator(IIndicatorComputationContext indicatorComputationContext, AggregationFunction aggregationFunctionType)
        {
            ValidationHelper.IsNotNull(indicatorComputationContext, nameof(indicatorComputationContext));

            // Values outside the enum are rejected here with TypeLoadException; defined values
            // that the chosen factory lacks throw NotSupportedException there instead.
            if (!Enum.IsDefined(typeof(AggregationFunction), aggregationFunctionType))
            {
                throw new TypeLoadException($"{nameof(aggregationFunctionType)} type is not defined.");
            }

            // Period is tested first, so a context implementing both interfaces goes to the period
            // factory, which alone supports Integral and WeightedMean.
            if (indicatorComputationContext is IIndicatorPeriodComputationContext periodCalculatorContext)
            {
                return PeriodDataSamplesCalculatorFactory.CreateCalculator(periodCalculatorContext.StartTime,
                                                                           periodCalculatorContext.EndTime,
                                                                           aggregationFunctionType);
            }
            else
            {
                return indicatorComputationContext is IIndicatorSeriesComputationContext ? SerieDataSamplesCalculatorFactory.CreateCalculator(aggregationFunctionType)
                    : throw new NotImplementedException("Cannot find the specified calculator");
            }
        }
    }
}
