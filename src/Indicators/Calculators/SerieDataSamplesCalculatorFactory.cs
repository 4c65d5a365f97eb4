using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Series data samples calculator factory class.
    /// </summary>
    public static class SerieDataSamplesCalculatorFactory
    {
        // This list doesn't include AggregationFunction.Integral and AggregationFunction.WeightedMean as the time series are punctual value and can't be integrated on a period.
        private static readonly Dictionary<AggregationFunction, IDataSamplesCalculator> calculators = new Dictionary<AggregationFunction, IDataSamplesCalculator>
        {
            { AggregationFunction.None,  new NoneDataSamplesCalculator() },
            { AggregationFunction.Sum,   new SumDataSamplesCalculator() },
            { AggregationFunction.Min,   new MinDataSamplesCalculator() },
            { AggregationFunction.Max,   new MaxDataSamplesCalculator() },
            { AggregationFunction.Avg,   new AverageDataSamplesCalculator() },
            { AggregationFunction.LastValue,   new LastValueDataSamplesCalculator() },
        };

        /// <summary>Creates the calculator.</summary>
        /// <param name="aggregationFunctionType">Type of the aggregation function.</param>
        /// <returns>The created specialized calculator for the requested type</returns>
        /// <exception cref="System.NotSupportedException">The aggregation function is not supported.</exception>
        public static IDataSamplesCalculator CreateCalculator(AggregationFunction aggregationFunctionType)
        {
            IDataSamplesCalculator calculator;
            // Integral and WeightedMean are defined values, so they pass the caller's
            // Enum.IsDefined check and only fail here with NotSupportedException. These instances
            // are shared by all calls and threads, and none of these calculators holds state.
            if (!calculators.TryGetValue(aggregationFunctionType, out calculator))
            {
                throw new NotSupportedException($"Aggregation Function : {aggregationFunctionType} does not exist.");
            }

            return calculator;
        }
    }
}
