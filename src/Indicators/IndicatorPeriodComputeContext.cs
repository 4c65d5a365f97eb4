/*
 * Holds a time window and the samples in it for a period computation. Its constructor filters the
 * samples and derives IsValid and Quality from them. When every sample is valid and not missing,
 * all samples are kept. Otherwise only the samples that are not missing are kept, and Quality is
 * marked estimated.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Indicators;

using System;
using System.Collections.Generic;
using System.Linq;

public sealed class IndicatorPeriodComputeContext : BaseIndicatorComputeContext, IIndicatorPeriodComputationContext
{
    /// <summary>
    /// Remains null when some sample is invalid or missing and none are non-missing.
    /// </summary>
    private IEnumerable<DataSample<double>> samples;

    public IndicatorPeriodComputeContext(DateTime start, DateTime end, IEnumerable<DataSample<double>> samples)
    {
        this.StartTime = start;
        this.EndTime = end;
        this.InitializeSamples(samples);
    }

    /// <summary>
    /// Only this constructor sets Timeseries. The other leaves it null.
    /// </summary>
    public IndicatorPeriodComputeContext(DateTime start, DateTime end, IEnumerable<DataSample<double>> samples, ScalarTimeSeries series) : this(start, end, samples)
    {
        this.Timeseries = series;
    }

    public DateTime StartTime { get; }
    public DateTime EndTime { get; }
    public IEnumerable<DataSample<double>> Samples => this.samples;
    public ScalarTimeSeries Timeseries { get; }

    public IEnumerable<ITimeSeries> Series => this.Timeseries.AsEnumerable();

    public override DateTime TimeForSamples => this.StartTime;

    private void InitializeSamples(IEnumerable<DataSample<double>> samples)
    {
        // First attempt to get valid data only ...
        this.IsValid = samples.All(e => e.IsValidAndNotMissing());
        // All returns true for an empty input, so an empty sample set counts as valid and is
        // stored as it is.
        if (this.IsValid)
        {
            this.samples = samples;
        }
        else
        {
            // if there are samples that are not missing, take them
            var computablesamples = samples.Where(e => e.IsNotMissing()).ToArray();
            // When every sample is missing, samples stays null and Quality is not set.
            if (computablesamples.Length != 0)
            {
                this.samples = computablesamples;
            }
        }

        if (this.samples != null && this.samples.Any())
        {
            // The flag compares kept and received counts. With 10 samples received and 8
            // non-missing, Quality comes from those 8 and is marked estimated.
            this.Quality = this.samples.ToArray().ComputeDefaultDataSampleQualityMethod().WithEstimated(this.samples.Count() != samples.Count());
        }
    }
}
