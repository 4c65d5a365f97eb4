namespace FendaVia.Influx.Entities
{
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;

    /// <summary>
    /// External model file hotstartup copy
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "ExternalModelHotStartup")]
    public class ExternalModelHotStartup
    {
        /// <summary>
        /// Gets or sets the input data file name.
        /// </summary>
        /// <value>The input data file name.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Input")]
        [Required]
        public string Input { get; set; }

        /// <summary>
        /// Gets or sets the output data file name.
        /// </summary>
        /// <value>The output data file name.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Output")]
        [Required]
        public string Output { get; set; }
    }
}
