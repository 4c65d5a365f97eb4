/*
 * Maps each aggregation function to a delegate that builds its aggregator type, filled by chained
 * RegisterAggregator calls before any GetAggregator call. GetAggregator looks up the delegate,
 * builds an aggregator and gives it the factory's default value, so every aggregator from one
 * factory shares that value.
 */
using System;
using System.Collections.Generic;

namespace FendaVia.Influx
{
    /// <summary>
    /// Creates the aggregator registered for an aggregation function (a new one for each use: an aggregator keeps its
    /// period).
    /// </summary>
    public class SingleDoubleValueResultDataSamplesAggregatorFactory
    {
        private readonly Dictionary<AggregationFunction, Func<SingleDoubleValueResultDataSamplesAggregatorBase>> aggregators =
            new Dictionary<AggregationFunction, Func<SingleDoubleValueResultDataSamplesAggregatorBase>>();

        /// <param name="defaultAggregatedValue">The value of an aggregation over no sample.</param>
        public SingleDoubleValueResultDataSamplesAggregatorFactory(double? defaultAggregatedValue = null)
        {
            DefaultAggregatedValue = defaultAggregatedValue;
        }

        public double? DefaultAggregatedValue { get; }

        public SingleDoubleValueResultDataSamplesAggregatorFactory RegisterAggregator<TAggregator>(AggregationFunction aggregationFunction)
            where TAggregator : SingleDoubleValueResultDataSamplesAggregatorBase, new()
        {
            // The lambda defers construction so each lookup gets its own instance; registering the
            // same function again replaces the earlier type.
            aggregators[aggregationFunction] = () => new TAggregator();
            return this;
        }

        public ISingleDoubleValueResultDataSamplesAggregator GetAggregator(AggregationFunction aggregationFunction)
        {
            if (!aggregators.TryGetValue(aggregationFunction, out var create))
            {
                // An unregistered function throws instead of returning null, so callers need no
                // null check.
                throw new NotSupportedException("No aggregator is registered for " + aggregationFunction + ".");
            }

            var aggregator = create();
            // Set after construction because the new() constraint allows no constructor arguments;
            // a null default is passed on as is.
            aggregator.DefaultValue = DefaultAggregatedValue;
            return aggregator;
        }
    }
}
