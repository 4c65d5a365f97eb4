/*
 * Combines, for each time, the per-series samples produced by SamplesAggregationStep into one
 * sample, using the base ComputeSamples with an IndicatorSeriesComputeContext. A time with a
 * single sample passes it through unchanged. A time with a null or empty list yields a missing
 * sample at that time. The output has one sample per dictionary key, in the dictionary's
 * enumeration order.
 */
using FendaVia.Em2s;
using FendaVia.Influx.TimeSeries;
using FendaVia.Em2s.TimeSeries;

using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Defines the indicator Compute steps aggregating data between several time series attached to a different instance of an entity (i.e IInfluxEntity).
    /// </summary>
    internal sealed class SeriesAggregationStep : AggregationStep
    {
        /// <summary>
        /// Creates a new instance of the <see cref="SeriesAggregationStep"/> class.
        /// </summary>
        public SeriesAggregationStep(ISamplesComputer samplesComputation)
            :base(samplesComputation)
        {
        }

        public async Task<IEnumerable<DataSample<double>>> AggregateAsync(
                                                                        IIndicatorContext context,
                                                                        Dictionary<DateTime, List<TimeSeriesDataSample<double>>> timeSamples,
                                                                        CancellationToken cancellationToken = default
                                                                        )
        {
            context.IsNotNull(nameof(context));
            timeSamples.IsNotNull(nameof(timeSamples));

            return await Task.Run(() =>
                {
                    var allTimeAndSeriesAggregatedSamples = new List<DataSample<double>>();
                    foreach (var timeSample in timeSamples)
                    {
                        // The result starts as a missing sample at the key's time, so it is kept
                        // as is when the list is null or empty.
                        DataSample<double> sample = timeSample.Key.CreateMissing<double>();
                        List<TimeSeriesDataSample<double>> listToAgregate = timeSample.Value;
                        if (listToAgregate is not null)
                        {
                            if (listToAgregate.Count == 1)
                            {
                                // A single series needs no combining, so its sample is reused as
                                // it is and ComputeSamples and the validation functions are not
                                // applied to it.
                                sample = listToAgregate[0].DataSample;
                            }
                            else if (listToAgregate.Count > 1)
                            {
                                var series = new IndicatorSeriesComputeContext(listToAgregate, timeSample.Key);
                                // Two or more samples are combined under the context's validation
                                // functions, and the key time is passed so the result is placed at
                                // that time.
                                sample = ComputeSamples(series, context.ValidationFunctions);
                            }
                        }
                        allTimeAndSeriesAggregatedSamples.Add(sample);
                    }
                    return allTimeAndSeriesAggregatedSamples;
                }, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
