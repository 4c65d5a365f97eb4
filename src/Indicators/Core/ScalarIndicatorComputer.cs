using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Scalar indicator computer.
    /// </summary>
    public sealed class ScalarIndicatorComputer : IScalarIndicatorComputer
    {
        #region Implementation of IScalarIndicatorComputer

        /// <summary>Computes the asynchronous.</summary>
        /// <param name="context">The context.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The computed indicator samples.</returns>
        public async Task<IEnumerable<DataSample<double>>> ComputeAsync(IScalarIndicatorContext context, CancellationToken cancellationToken = default)
        {
            // Instant Aggregation : for each source, points at each instant is aggregated for each time series
            SamplesAggregationStep instantAggregationStep = new SamplesAggregationStep(context.SamplesAggregationComputer);

            // Series Aggregation : for each source and each instant, samples points at each instant are aggregated to compute the source result
            SeriesAggregationStep seriesAggregationStep = new SeriesAggregationStep(context.SeriesAggregationComputer);

            // Runs the same first two steps as the instant computer but omits the results step.
            Dictionary<DateTime, List<TimeSeriesDataSample<double>>> instantDataSamples = await instantAggregationStep.AggregateAsync(context, cancellationToken)
                                                                                                                       .ConfigureAwait(false);

            // A sequence of source results is returned instead of one combined sample.
            return await seriesAggregationStep.AggregateAsync(context, instantDataSamples, cancellationToken)
                                              .ConfigureAwait(false);
        }
        #endregion
    }
}
