/*
 * Extracts the X component of every vector in a spatial vector field, producing a scalar spatial
 * field of the same dimensions at each requested time. The single input is read through a
 * persisted entity reference, which Validate checks and OnInitializeDependencies registers.
 * Quality and validity are copied from the input sample unchanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries;

[DataContract(Name = nameof(SpatialVectorToUInstantMethod), Namespace = "http://schemas.vendor.example/influx/1.0.0")]
[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.SpatialVectorToUInstantMethod))]
public class SpatialVectorToUInstantMethod : InstantComputeMethodBase<SpatialField>
{
    public SpatialVectorToUInstantMethod()
    {
        InputTimeSeriesReference = new EntityReference<SpatialVector2DTimeSeries>();
    }

    public SpatialVector2DTimeSeries InputTimeSeries
    {
        get => InputTimeSeriesReference.Instance;
        set => InputTimeSeriesReference.Instance = value;
    }

    [DataMember(Name = nameof(InputTimeSeries))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.InputTimeSeries))]
    private EntityReference<SpatialVector2DTimeSeries> InputTimeSeriesReference { get; set; }

    public override void Validate(IObjectValidationContext context)
    {
        base.Validate(context);

        context.CheckEntityReferenceIsNotNull(this, InputTimeSeriesReference);
    }

    protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
    {
        base.OnInitializeDependencies(entities, dependencies);

        dependencies.RegisterInputs(InputTimeSeries);
    }

    public override DataSample<SpatialField> Compute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IInstantComputeContext computeContext)
    {
        // With no input value at this time, the result is a missing sample and the loops below
        // never run.
        if (inputDataSamples.HasMissingValues(time, InputTimeSeries))
        {
            return InfluxDataSampleHelper.CreateMissing<SpatialField>(time);
        }

        DataSample<SpatialVector2DField> inputSample = inputDataSamples.Get(InputTimeSeries, time);
        SpatialVector2DField inputValue = inputSample.Value;
        // The result has the same X, Y and Z lengths as the input, so every index used below is in
        // range for both fields.
        var result = new SpatialField(inputValue.XLength, inputValue.YLength, inputValue.ZLength);
        for (int x = 0; x < inputValue.XLength; x++)
        {
            for (int y = 0; y < inputValue.YLength; y++)
            {
                for (int z = 0; z < inputValue.ZLength; z++)
                {
                    // Empty vector cells are skipped, so the matching result cell keeps its
                    // initial state. A cell holding (2.5, -1) yields 2.5.
                    if (inputValue[x, y, z] != null)
                    {
                        result[x, y, z] = inputValue[x, y, z].X;
                    }
                }
            }
        }

        // There is only one input, so nothing is merged: the result carries the input's own
        // quality and validity.
        DataSampleQuality quality = inputSample.Quality;
        bool validity = inputSample.IsValid;

        return InfluxDataSampleHelper.CreateRaw(time, result, validity, quality);
    }
}
