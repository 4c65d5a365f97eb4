namespace FendaVia.Influx.Entities
{
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;

    /// <summary>
    /// External Model file format.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "ExternalModelFileFormat")]
    public class ExternalModelFileFormat
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalModelFileFormat"/> class.
        /// </summary>
        public ExternalModelFileFormat()
        {
            // With these defaults a row reads like "time,1.5,Valid". If DecimalSeparator equals
            // DataSeparator, values can no longer be told apart from columns.
            this.DateTimeFormat = "MM/dd/yyyy HH:mm:ss";
            this.DecimalSeparator = ".";
            this.DataSeparator = ",";
        }

        /// <summary>
        /// Gets or sets the data separator.
        /// </summary>
        /// <value>The data separator.</value>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "DataSeparator")]
        public string DataSeparator { get; set; }

        /// <summary>
        /// Gets or sets the decimal separator.
        /// </summary>
        /// <value>The decimal separator.</value>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "DecimalSeparator")]
        public string DecimalSeparator { get; set; }

        /// <summary>
        /// Gets or sets the date time format.
        /// </summary>
        /// <value>The date time format.</value>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "DateTimeFormat")]
        public string DateTimeFormat { get; set; }
    }
}
