namespace FendaVia.Influx.Entities
{
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;

    /// <summary>
    /// Represents a longitudinal profile label.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.LongitudinalProfileLabel))]
    public class LongitudinalProfileLabel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LongitudinalProfileLabel"/> class.
        /// </summary>
        public LongitudinalProfileLabel()
        {
            // Label starts as an empty string, not null. A deserialized instance skips this
            // constructor, though.
            Label = string.Empty;
        }

        /// <summary>
        /// Gets or sets position.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Position))]
        public double Position { get; set; }

        /// <summary>
        /// Gets or sets label.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.LongitudinalProfileLabel))]
        public string Label { get; set; }
    }
}
