/*
 * Instant compute method that turns a storage tank's volume into a fraction of the tank's maximum
 * volume. Dependency setup registers the tank's volume series as an input, validation reports a
 * tank that has none, and Compute reads that series at each requested time.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;
namespace FendaVia.Influx.Entities {
  [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
  [LocalizableDisplayName(typeof(EntitiesResources), "StoragePercentageMethod")]
  public class StoragePercentageMethod : InstantComputeMethodBase<double> {
    [ConfigurationPersistable]
    [RequiredEntityReference]
    [DataMember(Name = "StorageTank")]
    [LocalizableDisplayName(typeof(EntitiesResources), "StorageTank")]
    private EntityReference<StorageTank> StorageTankReference { get; set; }
      = new EntityReference<StorageTank>(false);
    public StorageTank StorageTank {
      get => this.StorageTankReference.Instance;
      set => this.StorageTankReference.Instance = value;
    }

    /// <summary>
    /// Divides volume by MaximumVolume, which gives a fraction rather than a percentage. A volume
    /// of 150 against 200 gives 0.75 and stays valid, while 250 against 200 gives 1.25 and is
    /// flagged invalid but is still returned with the input's quality.
    /// </summary>
    public override DataSample<double> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context) {
      // A non-positive maximum or an absent volume series throws instead of yielding a sample,
      // which also keeps the division below away from zero.
      if (this.StorageTank.MaximumVolume <= 0 || this.StorageTank.VolumeTimeSeries == null) {
        throw new InvalidOperationException(EntitiesResources.StoragePercentageMethodComputeInvalid);
      }
      // Missing input yields a missing sample before any value is read.
      if (dataSamples.HasMissingValues(time, this.StorageTank.VolumeTimeSeries)) {
        return InfluxDataSampleHelper.CreateMissing<double>(time);
      }
      var volumeSample = dataSamples.Get(this.StorageTank.VolumeTimeSeries, time);
      var isValid = volumeSample.Value <= this.StorageTank.MaximumVolume && volumeSample.IsValid;
      double result = volumeSample.Value / this.StorageTank.MaximumVolume;
      return InfluxDataSampleHelper.CreateRaw(time, result, isValid, volumeSample.Quality);
    }

    protected override void OnInitializeDependencies(
      IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies) {
      base.OnInitializeDependencies(entities, dependencies);
      // Registers no input when the tank or its volume series is absent.
      if (this.StorageTank?.VolumeTimeSeries != null) {
        dependencies.RegisterInputs(this.StorageTank.VolumeTimeSeries);
      }
    }

    protected override void OnValidate(ICollection<ObjectValidationError> errors) {
      base.OnValidate(errors);

      // No further check is made without a tank; only the volume series of a present tank is
      // reported.
      if (this.StorageTank == null) {
        return;
      }

      if (this.StorageTank.VolumeTimeSeries == null) {
        errors.Add(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.StoragePercentageMethodVolumeTimeSeriesMissing));
      }
    }
  }
}
