/*
 * Gives out the calculator for an aggregation function over a given period. The Integral and
 * WeightedMean calculators are built with the period's start and end times; the others do not use
 * them.
 */
using FendaVia.Em2s;
using FendaVia.Influx.TimeSeries;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Period data samples calculator factory class.
    /// </summary>
    public static class PeriodDataSamplesCalculatorFactory
    {
        /// <summary>
        /// Each thread has its own dictionary, so the rebuild in one call and the lookup that
        /// follows cannot be interleaved with a rebuild for another period on another thread.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<AggregationFunction, IDataSamplesCalculator> calculators;

        /// <summary>Creates the calculator.</summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="aggregationFunctionType">Type of the aggregation function.</param>
        /// <returns>The created specialized calculator for the requested type</returns>
        /// <exception cref="System.NotSupportedException">The aggregation function is not supported.</exception>
        public static IDataSamplesCalculator CreateCalculator(DateTime startTime, DateTime endTime, AggregationFunction aggregationFunctionType)
        {
            // endTime must be later than startTime, so equal times fail before anything is built.
            ValidationHelper.IsGreaterThan(endTime, startTime);
            // The dictionary is rebuilt on every call because two of its entries hold the period;
            // a calculator already returned keeps its own times.
            InitializeFactory(startTime, endTime);

            IDataSamplesCalculator calculator;
            // A function with no entry in the dictionary throws NotSupportedException.
            if (!calculators.TryGetValue(aggregationFunctionType, out calculator))
            {
                throw new NotSupportedException($"Aggregation Function : {aggregationFunctionType} does not exist.");
            }

            return calculator;
        }

        private static void InitializeFactory(DateTime startTime, DateTime endTime)
        {
            calculators = new Dictionary<AggregationFunction, IDataSamplesCalculator>
            {
                { AggregationFunction.None,  new NoneDataSamplesCalculator() },
                { AggregationFunction.Sum,   new SumDataSamplesCalculator() },
                { AggregationFunction.Min,   new MinDataSamplesCalculator() },
                { AggregationFunction.Max,   new MaxDataSamplesCalculator() },
                { AggregationFunction.Avg,   new AverageDataSamplesCalculator() },
                { AggregationFunction.LastValue,   new LastValueDataSamplesCalculator() },
                { AggregationFunction.Integral,  new IntegralDataSamplesCalculator(startTime, endTime) },
                { AggregationFunction.WeightedMean, new WeightedMeanDataSamplesCalculator(startTime, endTime) },

            };
        }
    }
}
