/*
 * Holds one sample per time series at a single instant for a cross-series computation. Each pair
 * links a series to its sample. As in the period context, all pairs are kept when every sample is
 * valid and not missing. Otherwise only the pairs whose sample is not missing are kept, and
 * Quality is marked estimated. A sample can be looked up by series.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Indicators;

using System;
using System.Collections.Generic;
using System.Linq;

public sealed class IndicatorSeriesComputeContext : BaseIndicatorComputeContext, IIndicatorSeriesComputationContext
{
    /// <summary>
    /// In the filtered case this holds a lazy Where query, so each read re-runs the filter over the
    /// input.
    /// </summary>
    private IEnumerable<TimeSeriesDataSample<double>> seriesWithSamples;

    public IndicatorSeriesComputeContext(IEnumerable<TimeSeriesDataSample<double>> series, DateTime time)
    {
        this.Time = time;
        this.InitializeSamples(series);
    }

    public DateTime Time { get; }

    public IEnumerable<ITimeSeries> Series => this.seriesWithSamples?.Select<TimeSeriesDataSample<double>, ITimeSeries>(e => e.TimeSeries) ?? Array.Empty<ITimeSeries>();

    public override DateTime TimeForSamples => this.Time;

    public IEnumerable<DataSample<double>> Samples => this.seriesWithSamples.Select(s => s.DataSample);

    public DataSample<double> GetSample(ITimeSeries series)
    {
        // Series are compared by reference. The result is null when the series is absent or was
        // filtered out, and SingleOrDefault throws if the series appears in two pairs.
        return this.seriesWithSamples?.SingleOrDefault(e => e.TimeSeries == series)?.DataSample;
    }

    private void InitializeSamples(IEnumerable<TimeSeriesDataSample<double>> timeSeriesSamples)
    {
        // First attempt to get valid data only ...
        this.IsValid = timeSeriesSamples.All(e => e.DataSample.IsValidAndNotMissing());
        // An empty input passes All, so it is treated as valid.
        if (this.IsValid)
        {
            this.seriesWithSamples = timeSeriesSamples;
        }
        else
        {
            // if there are samples that are not missing, take them but with estimated
            this.seriesWithSamples = timeSeriesSamples.Where(e => e.DataSample.IsNotMissing());
        }

        // The filtered query is never null but may yield nothing. This check stops Quality from
        // being computed over no samples.
        if (this.seriesWithSamples?.Any() == true)
        {
            var samples = this.seriesWithSamples.Select(e => e.DataSample).ToArray();
            // With three series and one missing sample, two pairs are kept and Quality is marked
            // estimated.
            this.Quality = samples.ComputeDefaultDataSampleQualityMethod().WithEstimated(this.seriesWithSamples.Count() != timeSeriesSamples.Count());
        }
    }
}
