/*
 * Turns one scalar input time series into one aggregated double per compute period.
 * PeriodicAggregationBase holds the persisted settings, validates them, filters the input samples
 * and turns an aggregate into an output sample with a quality. PeriodicAggregation sets up the
 * period and input window and chooses the aggregation formula. Compute drops missing samples and
 * trims them to the period unless the function needs surrounding values. It then calls
 * ComputeAggregation and scales and offsets the result, or falls back to the replacement value or
 * a missing sample.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries;

[System.Runtime.Serialization.DataContractAttribute(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "PeriodicAggregation")]
public class PeriodicAggregation : PeriodicAggregationBase
{
    /// <summary>
    /// False makes Compute keep samples at or after the compute time, so the period runs forward
    /// from T.
    /// </summary>
    protected override bool IsSlidingAggregation => false;
    protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
    {
        // Periods are aligned in local time, using the time service taken from the configuration's
        // service provider.
        configuration.SetupPeriod(ComputePeriod).InLocalTime(configuration.ServiceProvider.GetService<ITimeService>());

        // when computing an aggregation at time T over a period P starting at time T,
        // include an input sample at T, because it is part of the period.
        // All other samples, i.e. those after T up to the end of the period,
        // which are always inside the period,
        // must be included as well.
        configuration.SetupNonNullInputWindow(InputTimeSeries)
            .TakeAfter(ComputePeriod - TimeSpan.FromSeconds(1)) //should work, since minute sampled time series are usual.
            .IncludeBeginningDataSample();
    }

    /// <summary>
    /// Compute only calls this with a non-empty array of non-missing samples. For example, with a
    /// period starting at 10:00 and samples 10:00=2 and 10:30=4, Sum gives 6 and Avg gives 3.
    /// </summary>
    protected override double? ComputeAggregation(DateTime time, DataSample<double>[] filteredData)
    {
        switch (AggregationFunction)
        {
            case PeriodicAggregationFunction.Sum:
                return filteredData.Sum(d => d.Value);
            case PeriodicAggregationFunction.Avg:
                return filteredData.Average(d => d.Value);
            case PeriodicAggregationFunction.Min:
                return filteredData.Min(d => d.Value);
            case PeriodicAggregationFunction.Max:
                return filteredData.Max(d => d.Value);
            case PeriodicAggregationFunction.WeightedMean:
                return ScalarMathMethods.WeightedMean(time, time + ComputePeriod, filteredData);
            case PeriodicAggregationFunction.Integral:
                // With the continuity threshold switched off, TimeSpan.Zero is passed in its
                // place.
                return ScalarMathMethods.Integral(time, time + ComputePeriod, filteredData, UseContinuityThreshold?ContinuityThreshold:TimeSpan.Zero, IntegralOrder.Rectangle, false);
            case PeriodicAggregationFunction.Variation:
                return ScalarMathMethods.Variation(time, time + ComputePeriod, filteredData);
            default:
                // An unhandled function value throws out of Compute.
                throw new NotSupportedException();
        }
    }
}

[System.Runtime.Serialization.DataContractAttribute(Name = "PeriodicAggregationBase", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "AggregationMethodBase")]
public abstract class PeriodicAggregationBase : PeriodicComputeMethodBase<double>
    {
    /// <summary>
    /// Defaults are a one-hour period, an average, identity scaling and the continuity threshold
    /// off.
    /// </summary>
    public PeriodicAggregationBase()
    {
        InputTimeSeriesReference = new ScalarTimeSeriesReference();
        ComputePeriod = TimeSpan.FromHours(1.0);
        DataOffset = 0.0;
        DataScale = 1.0;
        AggregationFunction = PeriodicAggregationFunction.Avg;
        ContinuityThreshold = new TimeSpan();
        UseContinuityThreshold = false;
    }

    /// <summary>
    /// Added after DataScale is applied, and only to a computed aggregate, never to
    /// MissingValueReplacement.
    /// </summary>
    [System.Runtime.Serialization.DataMemberAttribute]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "DataOffset")]
    public double DataOffset { get; set; }

    [System.Runtime.Serialization.DataMemberAttribute]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "DataScale")]
    public double DataScale { get; set; }

    /// <summary>
    /// Emitted unscaled with Suspect quality when no aggregate could be computed; null means a
    /// missing sample is emitted instead.
    /// </summary>
    [System.Runtime.Serialization.DataMemberAttribute]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "MissingValueReplacement")]
    public double? MissingValueReplacement { get; set; }

    [System.Runtime.Serialization.DataMemberAttribute]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "AggregationFunction")]
    public PeriodicAggregationFunction AggregationFunction { get; set; }

    [System.Runtime.Serialization.DataMemberAttribute]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "UseContinuityThreshold")]
    public bool UseContinuityThreshold { get; set; }

    /// <summary>
    /// Validated only when enabled and the function needs values outside the period; for Integral,
    /// a gap longer than this makes the result Suspect.
    /// </summary>
    [System.Runtime.Serialization.DataMemberAttribute]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "ContinuityThreshold")]
    public TimeSpan ContinuityThreshold { get; set; }

    [System.Runtime.Serialization.DataMemberAttribute]
    [ConfigurationPersistable]
    [PositiveValue(false)]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "ComputePeriod")]
    public TimeSpan ComputePeriod { get; set; }

    /// <summary>
    /// Reads and writes the instance held by InputTimeSeriesReference, which is the member that
    /// gets persisted.
    /// </summary>
    [ShowTimeSeriesInHierarchy]
    public ScalarTimeSeries InputTimeSeries
    {
        get => InputTimeSeriesReference.Instance;
        set => InputTimeSeriesReference.Instance = value;
    }

    [System.Runtime.Serialization.DataMemberAttribute(Name = "InputTimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(Entities.EntitiesResources), "TimeSeries")]
    private ScalarTimeSeriesReference InputTimeSeriesReference { get; set; }

    protected abstract bool IsSlidingAggregation { get; }
    protected abstract double? ComputeAggregation(DateTime time, DataSample<double>[] filteredData);
    /// <summary>
    /// These three functions work over the span from time to time plus ComputePeriod, so they get
    /// every non-missing sample in the window, including those outside the period.
    /// </summary>
    protected bool RequireValuesOutsideTheInterval => AggregationFunction is PeriodicAggregationFunction.WeightedMean or
        PeriodicAggregationFunction.Integral or
        PeriodicAggregationFunction.Variation;

    public override void Validate(IObjectValidationContext context)
    {
        base.Validate(context);
        context.CheckEntityReferenceIsNotNull(this, InputTimeSeriesReference);
        // Sum, Avg, Min and Max never check the threshold, even when UseContinuityThreshold is
        // set.
        if (RequireValuesOutsideTheInterval)
        {
            if (UseContinuityThreshold)
            {
                if (ContinuityThreshold <= TimeSpan.Zero) //a null continuity threshold is also invalid
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.ApplicationError, TimeSeriesResourcesUI.MissingContinuityThreshold));
                }
            }
        }
    }

    public override DataSample<double> Compute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IPeriodicComputeContext computeContext)
    {
        var originalData = inputDataSamples.Get(InputTimeSeries);
        // originalData is kept unfiltered because ComputeResultQuality looks for missing samples
        // in it.
        var filteredData = originalData.Where(d => d.IsNotMissing()).ToArray();
        // With T at 10:00 and a non-sliding aggregation, a sample at 09:59 is dropped and one at
        // 10:00 is kept; a sliding one keeps samples up to and including T instead.
        var dataWithoutContext = RequireValuesOutsideTheInterval
            ? filteredData
            : IsSlidingAggregation
                ? filteredData.Where(s => s.Time <= time).ToArray() 
                : filteredData.Where(s => s.Time >= time).ToArray();

        double? value = null;
        // An empty set skips the aggregation, so Average, Min and Max never see an empty sequence,
        // which would throw.
        if (dataWithoutContext.Length != 0)
        {
            value = ComputeAggregation(time, dataWithoutContext);
        }
        if (value != null)
        {
            var resultQuality = ComputeResultQuality(originalData, dataWithoutContext);
#pragma warning disable CS0618
            // Example: an average of 3 with DataScale 2 and DataOffset 1 gives 7. Validity is
            // merged from the samples that were aggregated.
            return DataSampleHelper.CreateRaw(time, value.Value * DataScale + DataOffset, dataWithoutContext.GetMergedValidity(), resultQuality);
#pragma warning restore CS0618
        }
        if (MissingValueReplacement != null)
        {
            return DataSampleHelper.CreateRaw(time, MissingValueReplacement.Value, true, DataSampleQuality.Suspect);
        }
        return DataSampleHelper.CreateMissing<double>(time);
    }

    protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
    {
        //in the case EntityReference is null, TimeSeries is disabled and no dependency is registered
        if (InputTimeSeries is not null)
        {
            dependencies.RegisterInputs(InputTimeSeries);
        }
        else
        {
            // Without an input, the owning time series is disabled rather than left computing with
            // no source.
            TimeSeries.IsDisabled = true;
        }
    }

    /// <summary>
    /// Quality comes from the samples actually used and is marked estimated if any double sample in
    /// the original input was missing.
    /// </summary>
    private DataSampleQuality ComputeResultQuality(IDataSample[] original, DataSample<double>[] filtered)
    {
        var originalDataQuality = DataSampleQualityMethod.Compute(filtered);
        var resultHasEstimates = original.OfType<DataSample<double>>().Any(d => !d.IsNotMissing());
        var resultQuality = originalDataQuality.WithEstimated(resultHasEstimates);

        // Example: with a 5-minute threshold, samples at 10:00 and 10:20 leave a 20-minute gap, so
        // the quality becomes Suspect and overrides the computed one.
        if (AggregationFunction == PeriodicAggregationFunction.Integral
            && UseContinuityThreshold
            && filtered.GetIntervalsBetweenSamples().Any(interval => interval > ContinuityThreshold))
        {
            resultQuality = DataSampleQuality.Suspect; 
        }

        return resultQuality;
    }
}
