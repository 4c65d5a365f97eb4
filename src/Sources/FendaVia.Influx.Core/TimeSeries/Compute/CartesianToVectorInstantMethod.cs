/*
 * Combines two scalar time series into one series of two-dimensional vectors, one sample per
 * requested instant. The X input becomes the vector's first component and the Y input its second.
 * Both inputs are stored as persisted entity references behind public properties. Validate checks
 * that both are set, OnInitializeDependencies registers them, and Compute reads their samples at
 * the requested time. If either input has no value at that time, Compute returns a missing sample;
 * otherwise the result's quality and validity are merged from both samples.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries;

[DataContract(Name = nameof(CartesianToVectorInstantMethod), Namespace = "http://schemas.vendor.example/influx/1.0.0")]
[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.CartesianToVectorInstantMethod))]
public class CartesianToVectorInstantMethod : InstantComputeMethodBase<Vector2D>
{
    /// <summary>
    /// Both references are created empty here, so the public properties can read and write Instance
    /// before any input has been assigned.
    /// </summary>
    public CartesianToVectorInstantMethod()
    {
        InputXTimeSeriesReference = new EntityReference<ScalarTimeSeries>();
        InputYTimeSeriesReference = new EntityReference<ScalarTimeSeries>();
    }

    public ScalarTimeSeries InputXTimeSeries
    {
        get => InputXTimeSeriesReference.Instance;
        set => InputXTimeSeriesReference.Instance = value;
    }

    public ScalarTimeSeries InputYTimeSeries
    {
        get => InputYTimeSeriesReference.Instance;
        set => InputYTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Serialized under the public property's name, so persisted configuration refers to
    /// InputXTimeSeries while the reference wrapper itself stays private.
    /// </summary>
    [DataMember(Name = nameof(InputXTimeSeries))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.InputX))]
    private EntityReference<ScalarTimeSeries> InputXTimeSeriesReference { get; set; }

    [DataMember(Name = nameof(InputYTimeSeries))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.InputY))]
    private EntityReference<ScalarTimeSeries> InputYTimeSeriesReference { get; set; }

    public override void Validate(IObjectValidationContext context)
    {
        base.Validate(context);

        context.CheckEntityReferenceIsNotNull(this, InputXTimeSeriesReference, InputYTimeSeriesReference);
    }

    public override DataSample<Vector2D> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
    {
        // This check runs before any Get call, so both samples read below have a value at this
        // time.
        if (dataSamples.HasMissingValues(time, InputXTimeSeries, InputYTimeSeries))
        {
            return InfluxDataSampleHelper.CreateMissing<Vector2D>(time);
        }

        DataSample<double> InputXSample = dataSamples.Get(InputXTimeSeries, time);
        DataSample<double> InputYSample = dataSamples.Get(InputYTimeSeries, time);

        // Quality comes from the configured DataSampleQualityMethod applied to both samples, and
        // validity is merged from both of them separately.
        DataSampleQuality computedQuality = ComputeMethodHelper.Compute(DataSampleQualityMethod, InputXSample, InputYSample);
        bool computedValidity = ComputeMethodHelper.GetMergedValidity(InputXSample, InputYSample);

        // For example, X = 3 and Y = 4 at this time give the vector (3, 4).
        var result = new Vector2D(InputXSample.Value, InputYSample.Value);

        return InfluxDataSampleHelper.CreateRaw(time, result, computedValidity, computedQuality);
    }

    protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
    {
        base.OnInitializeDependencies(entities, dependencies);

        dependencies.RegisterInputs(InputXTimeSeries, InputYTimeSeries);
    }
}
