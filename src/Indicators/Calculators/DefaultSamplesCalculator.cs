/*
 * Computes one value from a context's samples with an aggregation function fixed at construction.
 * It checks the samples itself, then hands them to the calculator that
 * DataSamplesCalculatorFactory picks for the context.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Default data samples calculator.
    /// </summary>
    public sealed class DefaultSamplesCalculator : ISamplesComputer
    {
        private readonly AggregationFunction aggregationFunctionType;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultSamplesCalculator"/> class.
        /// </summary>
        /// <param name="aggregationFunctionType">Type of the aggregation function.</param>
        /// <exception cref="System.TypeLoadException">aggregationFunctionType</exception>
        public DefaultSamplesCalculator(AggregationFunction aggregationFunctionType)
        {
            // The function is checked at construction, so an undefined value fails before any
            // computation.
            if (!Enum.IsDefined(typeof(AggregationFunction), aggregationFunctionType))
            {
                throw new TypeLoadException($"{nameof(aggregationFunctionType)} type is not defined.");
            }

            this.aggregationFunctionType = aggregationFunctionType;
        }

        #region Overrides of ISamplesComputer

        /// <summary>Computes the samples.</summary>
        /// <param name="context">The context.</param>
        /// <returns>The computed value.</returns>
        public double? ComputeSamples(IIndicatorComputationContext context)
        {
            ValidationHelper.IsNotNull(context, nameof(context));

            IEnumerable<DataSample<double>> dataSamples = context.Samples;

            // No samples means no value, and no calculator is looked up.
            if (dataSamples is null || !dataSamples.Any())
            {
                return null;
            }

            // The message names the first series, or a placeholder when the context has none; the
            // calculators repeat this check.
            if (dataSamples.Any(sample => sample.IsMissing))
            {
                throw new InvalidOperationException($@"A missing sample has been found for {context.Series.FirstOrDefault()?.Name ?? "{unknown serie's name}"}, computation is not possible");
            }

            // The lookup is repeated on each call, so period calculators get this context's start
            // and end times.
            return DataSamplesCalculatorFactory.GetSpecializedCalculator(context, this.aggregationFunctionType)
                                               .Calculate(dataSamples);
        }
        #endregion
    }
}
