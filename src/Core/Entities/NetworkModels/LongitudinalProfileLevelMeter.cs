/*
 * Places a sensor at a numeric position along a longitudinal profile. The sensor is held in an
 * entity reference that the public LevelMeter property wraps.
 */
namespace FendaVia.Influx.Entities
{
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;

    /// <summary>
    /// Represents the longitudinal profile level meter.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.LongitudinalProfileLevelMeter))]
    public class LongitudinalProfileLevelMeter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LongitudinalProfileLevelMeter"/> class.
        /// </summary>
        public LongitudinalProfileLevelMeter()
        {
            // The reference is created up front, so the LevelMeter accessors can dereference it
            // without a null check.
            LevelMeterReference = new EntityReference<Sensor>();
        }

        /// <summary>
        /// Gets or sets position.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Position))]
        public double Position { get; set; }

        /// <summary>
        /// Gets or sets level meter.
        /// </summary>
        public Sensor? LevelMeter
        {
            get
            {
                return LevelMeterReference.Instance;
            }

            set
            {
                LevelMeterReference.Instance = value;
            }
        }

#pragma warning disable SA1202 // Elements should be ordered by access: data contract must be grouped here
        /// <summary>
        /// This is persisted under the contract name "WaterLevelTimeSeries", even though it holds a
        /// Sensor reference. Changing that name changes the serialized member, and stored data
        /// under the old name would no longer bind to it.
        /// </summary>
        [DataMember(Name = "WaterLevelTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.LevelMeter))]
        private EntityReference<Sensor> LevelMeterReference { get; set; }
#pragma warning restore SA1202 // Elements should be ordered by access
    }
}
