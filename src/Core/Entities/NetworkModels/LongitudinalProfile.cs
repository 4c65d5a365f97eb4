namespace FendaVia.Influx.Entities
{
    using System.Collections.ObjectModel;
    using System.Reflection.Metadata;
    using System.Runtime.Serialization;
    using System.Security.Principal;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;

    /// <summary>
    /// Represents a longitudinal profile.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.LongitudinalProfile))]
    public class LongitudinalProfile : InfluxEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LongitudinalProfile"/> class.
        /// </summary>
        public LongitudinalProfile()
        {
            // The collections start empty rather than null. DataContract deserialization does not
            // run constructors, so a member missing from stored data can still come back null.
            Sections = new ();
            LevelMeters = new ();
            Labels = new ();
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use relative water level.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.UseRelativeWaterLevel))]
        public bool UseRelativeWaterLevel { get; set; }

        /// <summary>
        /// Gets or sets sections.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Sections))]
        public Collection<LongitudinalProfileSection> Sections { get; set; }

        /// <summary>
        /// Gets or sets level meters.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.LevelMeters))]
        public Collection<LongitudinalProfileLevelMeter> LevelMeters { get; set; }

        /// <summary>
        /// Gets or sets labels.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.LongitudinalProfileLabels))]
        public Collection<LongitudinalProfileLabel> Labels { get; set; }
    }
}
