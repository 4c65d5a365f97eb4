using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Classe décrivant la configuration d'un instrument de mesure du niveau d'eau.
    /// </summary>
    [DataContract(Namespace = Consts.NamespaceUriV1)]
    [LocalizableDisplayName(typeof(EntitiesResources), "LevelMeter")]
    public class SewerLevelmeter
    {
        public SewerLevelmeter()
        {
            // Created empty so LevelMeter can be read and set before any sensor is bound.
            LevelMeterReference = new EntityReference<SensorWithLevel>();
        }

        /// <summary>
        /// The property describes the position of the instrument along the gutter.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        public double Position { get; set; }

        /// <summary>
        /// The property describes the instrument.
        /// </summary>
        public SensorWithLevel LevelMeter
        {
            get => LevelMeterReference.Instance;
            set => LevelMeterReference.Instance = value;
        }

        /// <summary>
        /// Private, but persisted and serialized under "LevelMeter". LevelMeter reads and writes
        /// through it, and RequiredEntityReference marks the sensor as mandatory.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = "LevelMeter")]
        [LocalizableDisplayName(typeof(EntitiesResources), "LevelMeter")]
        [RequiredEntityReference]
        private EntityReference<SensorWithLevel> LevelMeterReference { get; set; }
    }
}
