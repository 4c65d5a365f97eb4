/*
 * Abstract base for plant entities that adds a persisted, localized external identifier to
 * InfluxEntity.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    [DataContract(Name = "PlantEntity", Namespace = "http://schemas.influx.example/influx/1.0.0")]
    public abstract class PlantEntity : InfluxEntity, IExternalReference
    {
        #region Properties

        /// <summary>
        /// Not checked here, so it may be null or empty.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "ExternalId")]
        public string ExternalId { get; set; }

        #endregion
    }
}
