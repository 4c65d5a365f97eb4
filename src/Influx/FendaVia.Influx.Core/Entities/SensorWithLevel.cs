/*
 * Adds water level and height measurements to a sensor, each paired with model series, a threshold
 * list and a color scale. Model level and model height can each come from an embedded or a
 * referenced series. At simulation start the embedded one is preferred, the choice is stored in
 * ModelLevelTimeSeries or ModelHeightTimeSeries, and each measured series is registered with its
 * model series through the combined time series registration service. Validation rejects two model
 * level sources, checks color scales against their thresholds and warns on mismatched quantities.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.AutoConfigurators;
using FendaVia.Influx.TimeSeries;
namespace FendaVia.Influx.Entities {

  [DataContract(Name = "SensorWithLevel", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
  public abstract class SensorWithLevel : Sensor, IThresholdColorScalable {
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "ZeroElevation")]
    public double ZeroElevation { get; set; }
    /// <summary>
    /// Thresholds for the height series, starting empty rather than null;
    /// GetTimeSeriesThresholdColorScaleDefinition pairs this list with HeightThresholdColorScale,
    /// and OnValidate checks that scale against it.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "HeightThresholds")]
    public Collection<SensorThreshold> HeightThresholds { get; set; } = new Collection<SensorThreshold>();
    /// <summary>
    /// Level counterpart of HeightThresholds, paired with LevelThresholdColorScale.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "LevelThresholds")]
    public Collection<SensorThreshold> LevelThresholds { get; set; } = new Collection<SensorThreshold>();
    #region TimeSeries

    /// <summary>
    /// Serialized as LevelTimeSeries, the same name as the public property and the string
    /// GetTimeSeriesThresholdColorScaleDefinition matches; its quantity attribute marks it as water
    /// elevation.
    /// </summary>
    [DataMember(Name = "LevelTimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "LevelTimeSeries")]
    [StandardInfluxQuantity(StandardQuantities.WaterElevation)]
    protected ScalarTimeSeriesReference LevelTimeSeriesReference { get; set; }
      = new ScalarTimeSeriesReference(true);


    /// <summary>
    /// Referenced source for the model level, used only when ModelLevelEmbeddedTimeSeries is null
    /// at simulation start. Having both set is a validation error. It carries no quantity
    /// attribute, so version validation warns when its quantity is not water elevation.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember(Name = "ModelLevelReferencedTimeSeries")]
    [LocalizableDisplayName(typeof(EntitiesResources), "ModelLevelReferencedTimeSeries")]
    protected ScalarTimeSeriesReference ModelLevelReferencedTimeSeriesReference { get; set; }
      = new ScalarTimeSeriesReference(false);
    /// <summary>
    /// Referenced source for the model height; as with the level pair, the embedded series takes
    /// precedence, and a quantity other than water column height draws a warning.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember(Name = "ModelHeightReferencedTimeSeries")]
    [LocalizableDisplayName(typeof(EntitiesResources), "ModelHeightReferencedTimeSeries")]
    protected ScalarTimeSeriesReference ModelHeightReferencedTimeSeriesReference { get; set; }
      = new ScalarTimeSeriesReference(false);

    /// <summary>
    /// Embedded model level source; when its Id and the referenced source's Id are both set,
    /// OnValidate adds DuplicateModelTimeSeries.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember(Name = "ModelLevelEmbeddedTimeSeries")]
    [StandardInfluxQuantity(StandardQuantities.WaterElevation)]
    [LocalizableDisplayName(typeof(EntitiesResources), "ModelLevelTimeSeries")]
    protected ScalarTimeSeriesReference ModelLevelEmbeddedTimeSeriesReference { get; set; }
      = new ScalarTimeSeriesReference(true);

    /// <summary>
    /// Optional color scale for the level series; when it is null, OnValidate skips the scale check
    /// and the definition carries a null scale.
    /// </summary>
    [DataMember(Name = "LevelThresholdColorScale")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "ThresholdScale")]
    protected EntityReference<ThresholdColorScale> LevelThresholdColorScaleReference { get; set; }
      = new EntityReference<ThresholdColorScale>(false);
    [DataMember(Name = "HeightThresholdColorScale")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "ThresholdScale")]
    protected EntityReference<ThresholdColorScale> HeightThresholdColorScaleReference { get; set; }
      = new EntityReference<ThresholdColorScale>(false);

    [DataMember(Name = "HeightTimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "Height")]
    [StandardInfluxQuantity(StandardQuantities.WaterColumnHeight)]
    protected ScalarTimeSeriesReference HeightTimeSeriesReference { get; set; }
      = new ScalarTimeSeriesReference(true);
    [DataMember(Name = "ModelHeightEmbeddedTimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "ModeledHeight")]
    [StandardInfluxQuantity(StandardQuantities.WaterColumnHeight)]
    protected ScalarTimeSeriesReference ModelHeightEmbeddedTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);
    /// <summary>
    /// This wrapper and the ones below read and write through the reference's Instance, so each
    /// reference must stay non-null; the property initializers above supply them.
    /// </summary>
    public ScalarTimeSeries LevelTimeSeries {
      get => this.LevelTimeSeriesReference.Instance;
      set => this.LevelTimeSeriesReference.Instance = value;
    }
    /// <summary>
    /// Resolved model level series, null until OnInitializeSimulation assigns it, and shown in the
    /// hierarchy in place of its two hidden sources.
    /// </summary>
    [ShowTimeSeriesInHierarchy]
    public ScalarTimeSeries ModelLevelTimeSeries { get; private set; }
    [ShowTimeSeriesInHierarchy]
    public ScalarTimeSeries ModelHeightTimeSeries { get; private set; }
    /// <summary>
    /// Hidden from the hierarchy because, when chosen, its series appears through
    /// ModelLevelTimeSeries.
    /// </summary>
    [HideTimeSeriesInHierarchy]
    public ScalarTimeSeries ModelLevelReferencedTimeSeries {
      get => this.ModelLevelReferencedTimeSeriesReference.Instance;
      set => this.ModelLevelReferencedTimeSeriesReference.Instance = value;
    }
    [HideTimeSeriesInHierarchy]
    public ScalarTimeSeries ModelHeightReferencedTimeSeries {
      get => this.ModelHeightReferencedTimeSeriesReference.Instance;
      set => this.ModelHeightReferencedTimeSeriesReference.Instance = value;
    }
    [HideTimeSeriesInHierarchy]
    public ScalarTimeSeries ModelLevelEmbeddedTimeSeries {
      get => this.ModelLevelEmbeddedTimeSeriesReference.Instance;
      set => this.ModelLevelEmbeddedTimeSeriesReference.Instance = value;
    }
    public ThresholdColorScale LevelThresholdColorScale {
      get => this.LevelThresholdColorScaleReference.Instance;
      set => this.LevelThresholdColorScaleReference.Instance = value;
    }
    public ThresholdColorScale HeightThresholdColorScale {
      get => this.HeightThresholdColorScaleReference.Instance;
      set => this.HeightThresholdColorScaleReference.Instance = value;
    }
    public ScalarTimeSeries HeightTimeSeries {
      get => this.HeightTimeSeriesReference.Instance;
      set => this.HeightTimeSeriesReference.Instance = value;
    }
    public ScalarTimeSeries ModelHeightEmbeddedTimeSeries {
      get => this.ModelHeightEmbeddedTimeSeriesReference.Instance;
      set => this.ModelHeightEmbeddedTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Maps a series name to its series, color scale and threshold list using ordinal,
    /// case-sensitive equality. For example, "HeightTimeSeries" yields HeightTimeSeries with
    /// HeightThresholdColorScale and HeightThresholds, while "heighttimeseries" or
    /// "ModelLevelTimeSeries" yields null. Being virtual, it can be overridden to handle further
    /// names.
    /// </summary>
    public virtual TimeSeriesThresholdColorScaleDefinition GetTimeSeriesThresholdColorScaleDefinition(string timeSeriesName) {
      if (timeSeriesName == "LevelTimeSeries")
        return new TimeSeriesThresholdColorScaleDefinition {
          TimeSeries = this.LevelTimeSeries, ThresholdColorScale = this.LevelThresholdColorScale, SensorThresholds = this.LevelThresholds
        };
      if (timeSeriesName == "HeightTimeSeries")
        return new TimeSeriesThresholdColorScaleDefinition {
          TimeSeries = this.HeightTimeSeries, ThresholdColorScale = this.HeightThresholdColorScale, SensorThresholds = this.HeightThresholds
        };
      return null;
    }
    #endregion

    protected override void OnValidate(IObjectValidationContext context) {
      base.OnValidate(context);
      // Tests the reference Ids rather than the series instances, so the error depends on both
      // sources being configured.
      if (this.ModelLevelEmbeddedTimeSeriesReference.Id != null) {
        if (this.ModelLevelReferencedTimeSeriesReference.Id != null) {
          context.AddError(EntitiesResources.DuplicateModelTimeSeries);
        }
      }
      // Each scale is checked only against its own threshold list, and only when that scale is
      // set.
      if (this.LevelThresholdColorScale != null) {
        this.LevelThresholdColorScale.ValidateScaleValues(context, this.LevelThresholds);
      }
      if (this.HeightThresholdColorScale != null) {
        this.HeightThresholdColorScale.ValidateScaleValues(context, this.HeightThresholds);
      }
    }

    /// <summary>
    /// Raises warnings rather than errors, and only for a referenced model series whose QuantityId
    /// is known.
    /// </summary>
    protected override void OnValidate(IConfigurationVersionObjectValidationContext context) {
      base.OnValidate(context);
      if (this.ModelLevelReferencedTimeSeries?.QuantityId is not null) {
        var waterElevationQuantity = context.GetQuantity(StandardQuantities.WaterElevation);
        // If the context has no water elevation quantity, the null-conditional yields null, any
        // non-null QuantityId differs from it, and the warning is still added.
        if (this.ModelLevelReferencedTimeSeries.QuantityId != waterElevationQuantity?.Id) {
          context.AddWarning(EntitiesResources.LevelTimeSeriesQuantityWarningMessage);
        }
      }

      if (this.ModelHeightReferencedTimeSeries?.QuantityId is not null) {
        var waterColumnHeightQuantity = context.GetQuantity(StandardQuantities.WaterColumnHeight);
        if (this.ModelHeightReferencedTimeSeries.QuantityId != waterColumnHeightQuantity?.Id) {
          context.AddWarning(EntitiesResources.HeightTimeSeriesQuantityWarningMessage);
        }
      }
    }


    protected override void OnInitializeSimulation(SimulationInitializationContext context) {
      base.OnInitializeSimulation(context);
      // The embedded source wins: with both set the embedded series is used, and with neither the
      // result is null. Both values must be assigned before the registrations below, which read
      // them.
      this.ModelLevelTimeSeries = this.ModelLevelEmbeddedTimeSeries ?? this.ModelLevelReferencedTimeSeries;
      this.ModelHeightTimeSeries = this.ModelHeightEmbeddedTimeSeries ?? this.ModelHeightReferencedTimeSeries;

      // Each measured series is registered with its resolved model series, level first and then
      // height.
      var service = context.ServiceProvider.GetService<ICombinedTimesSeriesRegistrationService>();
      service.Register(this.LevelTimeSeries, this.ModelLevelTimeSeries);
      service.Register(this.HeightTimeSeries, this.ModelHeightTimeSeries);

    }
  }
}
