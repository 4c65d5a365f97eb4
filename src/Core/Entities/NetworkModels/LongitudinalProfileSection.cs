namespace FendaVia.Influx.Entities
{
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;

    /// <summary>
    /// Represents the longitudinal profile section.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.LongitudinalProfileSection))]
    public class LongitudinalProfileSection
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LongitudinalProfileSection"/> class.
        /// </summary>
        public LongitudinalProfileSection()
        {
            // Both ends are non-null on a new section. Deserialization does not run this
            // constructor, so stored data must carry both ends.
            Upstream = new();
            Downstream = new();
        }

        /// <summary>
        /// Gets or sets length.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.InvertLevel))]
        public double Length { get; set; }

        /// <summary>
        /// Gets or sets upstream section end.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Upstream))]
        public LongitudinalProfileSectionEnd Upstream { get; set; }

        /// <summary>
        /// Gets or sets downstream section end.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Downstream))]
        public LongitudinalProfileSectionEnd Downstream { get; set; }
    }
}
