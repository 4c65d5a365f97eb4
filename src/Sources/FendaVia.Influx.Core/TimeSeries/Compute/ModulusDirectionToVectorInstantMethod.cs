/*
 * Turns a scalar direction in degrees and a scalar modulus into one 2D vector per requested time.
 * Compute returns a missing sample when either input has no value at that time. Otherwise it
 * converts the direction to radians and projects the modulus onto X and Y, using the selected
 * Convention. The two inputs are persisted as entity references, checked by Validate and
 * registered in OnInitializeDependencies. The output's quality and validity are merged from both
 * input samples.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries;

[DataContract(Name = nameof(ModulusDirectionToVectorInstantMethod), Namespace = "http://schemas.vendor.example/influx/1.0.0")]
[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.ModulusDirectionToVectorInstantMethod))]
public class ModulusDirectionToVectorInstantMethod : InstantComputeMethodBase<Vector2D>
{
    public ModulusDirectionToVectorInstantMethod()
    {
        // Meteo is the default; every other Convention value falls to the else branch in Compute.
        Convention = ModulusDirectionToVectorConvention.Meteo;
        InputDirectionTimeSeriesReference = new EntityReference<ScalarTimeSeries>();
        InputModulusTimeSeriesReference = new EntityReference<ScalarTimeSeries>();
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.Convention))]
    public ModulusDirectionToVectorConvention Convention { get; set; }

    public ScalarTimeSeries InputDirectionTimeSeries
    {
        get => InputDirectionTimeSeriesReference.Instance;
        set => InputDirectionTimeSeriesReference.Instance = value;
    }

    public ScalarTimeSeries InputModulusTimeSeries
    {
        get => InputModulusTimeSeriesReference.Instance;
        set => InputModulusTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Serialized under the public property's name; the public property reads and writes through
    /// this private reference.
    /// </summary>
    [DataMember(Name = nameof(InputDirectionTimeSeries))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.InputDirectionTimeSeries))]
    private EntityReference<ScalarTimeSeries> InputDirectionTimeSeriesReference { get; set; }

    [DataMember(Name = nameof(InputModulusTimeSeries))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.InputModulusTimeSeries))]
    private EntityReference<ScalarTimeSeries> InputModulusTimeSeriesReference { get; set; }

    public override void Validate(IObjectValidationContext context)
    {
        base.Validate(context);

        context.CheckEntityReferenceIsNotNull(this, InputDirectionTimeSeriesReference, InputModulusTimeSeriesReference);
    }

    public override DataSample<Vector2D> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
    {
        // Tested before reading, so both Get calls below have a value at this time.
        if (dataSamples.HasMissingValues(time, InputDirectionTimeSeries, InputModulusTimeSeries))
        {
            return InfluxDataSampleHelper.CreateMissing<Vector2D>(time);
        }

        DataSample<double> InputDirectionSample = dataSamples.Get(InputDirectionTimeSeries, time);
        DataSample<double> InputModulusSample = dataSamples.Get(InputModulusTimeSeries, time);

        // Converts degrees to radians, so 180 becomes π.
        var directionRads = InputDirectionSample.Value * Math.PI / 180;

        double x, y;
        if (Convention == ModulusDirectionToVectorConvention.Meteo)
        {
            // The angle used is 1.5π minus the direction. Modulus 5 at direction 0 gives about (0,
            // -5), and at direction 90 about (-5, 0).
            x = InputModulusSample.Value * Math.Cos(1.5 * Math.PI - directionRads);
            y = InputModulusSample.Value * Math.Sin(1.5 * Math.PI - directionRads);
        }
        else
        {
            // The direction is used as the angle from the X axis. Modulus 5 at direction 0 gives
            // (5, 0), and at direction 90 about (0, 5).
            x = InputModulusSample.Value * Math.Cos(directionRads);
            y = InputModulusSample.Value * Math.Sin(directionRads);
        }

        var result = new Vector2D(x, y);

        // Quality and validity are each merged from both input samples, so both inputs contribute
        // to them.
        DataSampleQuality computedQuality = DataSampleQualityMethod.Compute(InputDirectionSample, InputModulusSample);

        bool computedValidity = ComputeMethodHelper.GetMergedValidity(InputDirectionSample, InputModulusSample);

        return InfluxDataSampleHelper.CreateRaw(time, result, computedValidity, computedQuality);
    }

    protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
    {
        base.OnInitializeDependencies(entities, dependencies);

        dependencies.RegisterInputs(InputDirectionTimeSeries, InputModulusTimeSeries);
    }
}
