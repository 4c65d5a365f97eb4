/*
 * Builds a field of 2D vectors at each requested time from two spatial fields, one holding
 * directions in degrees and one holding magnitudes. Compute first returns a missing sample if
 * either input has no value at that time. It then requires both fields to have equal dimensions
 * and converts each grid cell on its own, using the selected Convention. Cells where either input
 * is empty are skipped and keep whatever the new result field holds initially. The inputs are
 * persisted as entity references, checked in Validate and registered in OnInitializeDependencies.
 * The output's quality and validity are merged from both input samples.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries;

[DataContract(Name = nameof(ModulusDirectionToSpatialVectorInstantMethod), Namespace = "http://schemas.vendor.example/influx/1.0.0")]
[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(ModulusDirectionToSpatialVectorInstantMethod))]
public class ModulusDirectionToSpatialVectorInstantMethod : InstantComputeMethodBase<SpatialVector2DField>
{
    public ModulusDirectionToSpatialVectorInstantMethod()
    {
        // Meteo is the default; any other Convention value takes the plain trigonometric branch in
        // Compute.
        Convention = ModulusDirectionToVectorConvention.Meteo;
        InputDirectionTimeSeriesReference = new EntityReference<SpatialTimeSeries>();
        InputModulusTimeSeriesReference = new EntityReference<SpatialTimeSeries>();
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.Convention))]
    public ModulusDirectionToVectorConvention Convention { get; set; }

    public SpatialTimeSeries InputDirectionTimeSeries
    {
        get => InputDirectionTimeSeriesReference.Instance;
        set => InputDirectionTimeSeriesReference.Instance = value;
    }

    public SpatialTimeSeries InputModulusTimeSeries
    {
        get => InputModulusTimeSeriesReference.Instance;
        set => InputModulusTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Persisted under the public property's name; this private reference is what Validate checks
    /// and what the public property reads through.
    /// </summary>
    [DataMember(Name = nameof(InputDirectionTimeSeries))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.InputDirectionTimeSeries))]
    private EntityReference<SpatialTimeSeries> InputDirectionTimeSeriesReference { get; set; }

    [DataMember(Name = nameof(InputModulusTimeSeries))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.InputModulusTimeSeries))]
    private EntityReference<SpatialTimeSeries> InputModulusTimeSeriesReference { get; set; }

    public override void Validate(IObjectValidationContext context)
    {
        base.Validate(context);

        context.CheckEntityReferenceIsNotNull(this, InputDirectionTimeSeriesReference, InputModulusTimeSeriesReference);
    }

    public override DataSample<SpatialVector2DField> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
    {
        if (dataSamples.HasMissingValues(time, InputDirectionTimeSeries, InputModulusTimeSeries))
        {
            return InfluxDataSampleHelper.CreateMissing<SpatialVector2DField>(time);
        }

        DataSample<SpatialField> inputDirectionSample = dataSamples.Get(InputDirectionTimeSeries, time);
        DataSample<SpatialField> inputModulusSample = dataSamples.Get(InputModulusTimeSeries, time);

        SpatialField direction = inputDirectionSample.Value;
        SpatialField modulus = inputModulusSample.Value;

        // Fields of different sizes raise an exception instead of producing a missing sample, so
        // the error reaches the caller of Compute.
        if (!direction.DimensionsAreEqual(modulus))
        {
            throw new InvalidOperationException(TimeSeriesResources.MismatchDimensionCount);
        }

        // The result takes its sizes from the direction field, which after the check above match
        // the modulus field.
        SpatialVector2DField result = new SpatialVector2DField(direction.XLength, direction.YLength, direction.ZLength);

        for (int x = 0; x < direction.XLength; x++)
        {
            for (int y = 0; y < direction.YLength; y++)
            {
                for (int z = 0; z < direction.ZLength; z++)
                {
                    double? directionValue = direction[x, y, z];
                    double? modulusValue = modulus[x, y, z];
                    // A cell is filled only when both values are present; otherwise the result
                    // cell is left untouched.
                    if (directionValue.HasValue && modulusValue.HasValue)
                    {
                        // Converts degrees to radians, so 90 becomes π/2.
                        var directionRads = directionValue.Value * Math.PI / 180;
                        // Meteo uses the angle 1.5π minus the direction. With modulus 10,
                        // direction 0 gives about (0, -10) and direction 90 gives about (-10, 0).
                        if (Convention == ModulusDirectionToVectorConvention.Meteo)
                        {
                            var xValue = modulusValue.Value * Math.Cos(1.5 * Math.PI - directionRads);
                            var yValue = modulusValue.Value * Math.Sin(1.5 * Math.PI - directionRads);
                            result[x, y, z] = new Vector2D(xValue, yValue);
                        }
                        else
                        {
                            // Here the direction is used directly as the angle from the X axis, so
                            // modulus 10 at direction 90 gives about (0, 10).
                            var xValue = modulusValue.Value * Math.Cos(directionRads);
                            var yValue = modulusValue.Value * Math.Sin(directionRads);
                            result[x, y, z] = new Vector2D(xValue, yValue);
                        }
                    }
                }
            }
        }

        // Quality and validity describe the whole sample rather than single cells, and both are
        // merged from the two input samples.
        DataSampleQuality computedQuality = DataSampleQualityMethod.Compute(inputDirectionSample, inputModulusSample);

        bool computedValidity = ComputeMethodHelper.GetMergedValidity(inputDirectionSample, inputModulusSample);

        return InfluxDataSampleHelper.CreateRaw(time, result, computedValidity, computedQuality);
    }

    protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
    {
        base.OnInitializeDependencies(entities, dependencies);

        dependencies.RegisterInputs(InputDirectionTimeSeries, InputModulusTimeSeries);
    }
}
