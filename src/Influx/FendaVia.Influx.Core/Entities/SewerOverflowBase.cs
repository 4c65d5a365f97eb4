/*
 * Abstract sensor for a sewer overflow that holds a measured overflow state series and an embedded
 * flow object, and exposes that object's flow, hourly volume and daily volume series. The three
 * volume-related references are serialized through read-only proxies that read from Flow, so their
 * data lives inside the flow object. Recent-data checks look at the overflow and flow series, and
 * validation requires the overflow reference.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities {
  [DataContract(Name = "SewerOverflowBase", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
  [LocalizableDisplayName(typeof(EntitiesResources), "SewerOverflow")]
  public abstract class SewerOverflowBase : Sensor {

    #region TimeSeries

    /// <summary>
    /// References are created here rather than by initializers; the wrappers below read Instance,
    /// so they rely on these being non-null.
    /// </summary>
    protected SewerOverflowBase() {
      this.OverflowTimeSeriesReference = new ScalarTimeSeriesReference(true);
      this.FlowReference = new EntityReference<EmbeddedFlowAndVolumes>(true);
    }

    [DataMember(Name = "OverflowTimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "OverFlowStateTimeSeries")]
    [StandardInfluxQuantity(StandardQuantities.Boolean)]
    private ScalarTimeSeriesReference OverflowTimeSeriesReference { get; set; }

    #endregion

    [DataMember(Name = "Flow")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "Flow")]
    [StandardInfluxQuantity(StandardQuantities.Flow)]
    private EntityReference<EmbeddedFlowAndVolumes> FlowReference { get; set; }
    public ScalarTimeSeries OverflowTimeSeries {
      get => this.OverflowTimeSeriesReference.Instance;
      set => this.OverflowTimeSeriesReference.Instance = value;
    }
    /// <summary>
    /// This series and the two below are null whenever Flow is null, through the null-conditional
    /// access.
    /// </summary>
    public ScalarTimeSeries FlowTimeSeries => this.Flow?.FlowTimeSeries;
    [ShowTimeSeriesInHierarchy]
    public ScalarTimeSeries HourlyVolumeTimeSeries => this.Flow?.HourlyVolumeTimeSeries;
    [ShowTimeSeriesInHierarchy]
    public ScalarTimeSeries DailyVolumeTimeSeries => this.Flow?.DailyVolumeTimeSeries;


    public EmbeddedFlowAndVolumes Flow {
      get => this.FlowReference.Instance;
      set => this.FlowReference.Instance = value;
    }

    /// <summary>
    /// Proxy that serializes Flow's reference under this entity's member name. The empty setter
    /// discards incoming values, so on read the series come only from the Flow member.
    /// </summary>
    [DataMember(Name = "FlowTimeSeries")]
    [LocalizableDisplayName(typeof(EntitiesResources), "FlowTimeSeries")]
    private ScalarTimeSeriesReference FlowTimeSeriesReference {
      get => this.Flow?.FlowTimeSeriesReference;
      set { }
    }

    [DataMember(Name = "HourlyVolumeTimeSeries")]
    [LocalizableDisplayName(typeof(EntitiesResources), "HourlyVolume")]
    private ScalarTimeSeriesReference HourlyVolumeTimeSeriesReference {
      get => this.Flow?.HourlyVolumeTimeSeriesReference;
      set { }
    }

    [DataMember(Name = "DailyVolumeTimeSeries")]
    [LocalizableDisplayName(typeof(EntitiesResources), "DailyVolume")]
    private ScalarTimeSeriesReference DailyVolumeTimeSeriesReference {
      get => this.Flow?.DailyVolumeTimeSeriesReference;
      set { }
    }


    /// <summary>
    /// With no InstantDisplayValidity, every time counts as recent; otherwise the check is
    /// delegated with the overflow and flow series.
    /// </summary>
    public override bool HasRecentData(DateTime time) {
      return this.InstantDisplayValidity == null ||
             this.InstantDisplayValidity.HasRecentData(time, this.OverflowTimeSeries, this.FlowTimeSeries);
    }

    protected override void OnValidate(IObjectValidationContext context) {
      base.OnValidate(context);
      context.CheckEntityReferenceIsNotNull(this, this.OverflowTimeSeriesReference);
    }

    /// <summary>
    /// The model flow members are left to derived types, which decide how they are stored.
    /// </summary>
    public abstract FlowAndVolumes ModelFlow { get; set; }

    public abstract EmbeddedFlowAndVolumes ModelFlowEmbeddedTimeSeries { get; set; }
  }
}
