/*
 * Plant entity for a station at a location that exposes a communication failure series and a major
 * faults series. Each series is stored in a private reference created in the constructor and is
 * read or written through that reference's Instance.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.AutoConfigurators;
namespace FendaVia.Influx.Entities {
  [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
  [LocalizableDisplayName(typeof(EntitiesResources), "Station")]
  public class Station : PlantEntity, ILocalizableEntity {
    public Station() {
      this.CommunicationFailureTimeSeriesReference =
        new ScalarTimeSeriesReference(true);

      this.HasMajorFaultsTimeSeriesReference = new ScalarTimeSeriesReference(true);
    }
    [DataMember(Name = "Location")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "Location")]
    public Location Location { get; set; }
    /// <summary>
    /// The wrappers assume the constructor-created references are present; if a reference were
    /// replaced with null, reading or writing the wrapper would throw.
    /// </summary>
    public ScalarTimeSeries HasMajorFaultsTimeSeries {
      get => this.HasMajorFaultsTimeSeriesReference.Instance;
      set => this.HasMajorFaultsTimeSeriesReference.Instance = value;
    }

    public ScalarTimeSeries CommunicationFailureTimeSeries {
      get => this.CommunicationFailureTimeSeriesReference.Instance;
      set => this.CommunicationFailureTimeSeriesReference.Instance = value;
    }
    /// <summary>
    /// Carries no StandardInfluxQuantity attribute, unlike HasMajorFaultsTimeSeriesReference, which
    /// is tagged Boolean.
    /// </summary>
    [DataMember(Name = "CommunicationFailureTimeSeries")]
    [LocalizableDisplayName(typeof(EntitiesResources), "CommunicationFailureTimeSeries")]
    [ConfigurationPersistable]
    private ScalarTimeSeriesReference CommunicationFailureTimeSeriesReference {
      get; set;
    }
    [ConfigurationPersistable]
    [DataMember(Name = "HasMajorFaultsTimeSeries")]
    [LocalizableDisplayName(typeof(EntitiesResources), "HasMajorFaultsTimeSeries")]
    [StandardInfluxQuantity(StandardQuantities.Boolean)]
    private ScalarTimeSeriesReference HasMajorFaultsTimeSeriesReference { get; set; }
  }
}
