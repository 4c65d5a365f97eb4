using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.Indicators;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Compute Instant indicator class.
    /// </summary>
    public sealed class InstantIndicatorComputer : IInstantIndicatorComputer
    {
        #region IInstantIndicatorComputer Members

        /// <summary>
        /// Instant Indicator Computation
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The computed indicator sample.</returns>
        public async Task<DataSample<double>> ComputeAsync(IInstantIndicatorContext context, CancellationToken cancellationToken = default)
        {
            // Samples Aggregation : for each source, samples are aggregated for each series
            SamplesAggregationStep samplesAggregationStep = new SamplesAggregationStep(context.SamplesAggregationComputer);

            // Series Aggregation : for each source, each series are aggregated to compute the source result
            SeriesAggregationStep seriesAggregationStep = new SeriesAggregationStep(context.SeriesAggregationComputer);

            // Sources Aggregation : sources's results are aggregated to compute the indicator's result
            ResultsAggregationStep instantResultsAggregationStep = new ResultsAggregationStep(context.ResultsAggregationComputer);

            // The three steps run in order, each awaiting the previous one. Samples are grouped by
            // instant, then series are combined per source, then the source results are reduced to
            // one sample.
            Dictionary<DateTime, List<TimeSeriesDataSample<double>>> aggregatedSourceSeriesDataSamples = await samplesAggregationStep.AggregateAsync(context, cancellationToken)
                                                                                                                                      .ConfigureAwait(false);

            // This step consumes the timestamp-keyed dictionary from the first step, and the
            // context is passed to every step again.
            IEnumerable<DataSample<double>> sourcesResult = await seriesAggregationStep.AggregateAsync(context, aggregatedSourceSeriesDataSamples, cancellationToken)
                                                                                       .ConfigureAwait(false);

            // Only this final step reduces to a single sample. ConfigureAwait(false) keeps
            // continuations off the caller's synchronization context.
            return await instantResultsAggregationStep.AggregateAsync(context, sourcesResult, cancellationToken)
                                                      .ConfigureAwait(false);
        }
        #endregion
    }
}
