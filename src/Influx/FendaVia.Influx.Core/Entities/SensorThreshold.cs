/*
 * Extends Threshold with a color id string and a GenerateEvent flag, both saved with the
 * configuration and carried in the data contract.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
namespace FendaVia.Influx.Entities {
  [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
  [LocalizableDisplayName(typeof(EntitiesResources), "SensorThreshold")]
  public class SensorThreshold : Threshold {

    /// <summary>
    /// Serialized under its property name, since the DataMember sets no Name.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(EntitiesResources), "ThresholdScaleId")]
    public string ThresholdScaleColorId { get; set; }

    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(EntitiesResources), "GenerateEvent")]
    public bool GenerateEvent { get; set; }
  }
}
