/*
 * Plant entity for a spillover at a location, holding a measured spillover series and a model
 * spillover series. Both are stored as private references and exposed through wrapper properties,
 * and validation requires only the measured one.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.AutoConfigurators;
namespace FendaVia.Influx.Entities {
  [DataContract(Name = "Spillover", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
  [LocalizableDisplayName(typeof(EntitiesResources), "Spillover")]
  public class Spillover : PlantEntity, ILocalizableEntity {
    /// <summary>
    /// The measured reference is created with true and the model one with the parameterless
    /// constructor; the wrappers read Instance, so both must be set here.
    /// </summary>
    public Spillover() {
      this.SpilloverTimeSeriesReference =
        new ScalarTimeSeriesReference(true);
      this.ModelSpilloverTimeSeriesReference
        = new ScalarTimeSeriesReference();
    }
    [DataMember(Name = "Location")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "Location")]
    public Location Location { get; set; }
    #region TimeSeries
    [DataMember(Name = "SpilloverTimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "SpilloverTimeSeries")]
    [StandardInfluxQuantity(StandardQuantities.Boolean)]
    private ScalarTimeSeriesReference SpilloverTimeSeriesReference {
      get;
      set;
    }
    /// <summary>
    /// Tagged as a flow quantity, unlike the boolean measured series, and shown in the hierarchy
    /// through its wrapper.
    /// </summary>
    [DataMember(Name = "ModelSpilloverTimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "ModelSpilloverTimeSeries")]
    [StandardInfluxQuantity(StandardQuantities.Flow)]
    private ScalarTimeSeriesReference ModelSpilloverTimeSeriesReference {
      get;
      set;
    }
    public ScalarTimeSeries SpilloverTimeSeries {
      get => this.SpilloverTimeSeriesReference.Instance;
      set => this.SpilloverTimeSeriesReference.Instance = value;
    }
    [ShowTimeSeriesInHierarchy]
    public ScalarTimeSeries ModelSpilloverTimeSeries {
      get => this.ModelSpilloverTimeSeriesReference.Instance;
      set => this.ModelSpilloverTimeSeriesReference.Instance = value;
    }
    #endregion

    /// <summary>
    /// A missing model spillover reference is not reported; only the measured reference is checked.
    /// </summary>
    protected override void OnValidate(IObjectValidationContext context) {
      base.OnValidate(context);
      context.CheckEntityReferenceIsNotNull(this, this.SpilloverTimeSeriesReference);
    }
  }
}
