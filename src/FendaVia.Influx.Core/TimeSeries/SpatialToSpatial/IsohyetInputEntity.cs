using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// An isohyet input given by an entity placed on the map (a rain gauge...): its position, and its time series named
    /// by property (e.g. "PrecipitationTimeSeries").
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.IsohyetInputEntity))]
    public class IsohyetInputEntity : IsohyetInputBase
    {
        public IsohyetInputEntity()
        {
            EntityReference = new EntityReference<InfluxEntity>();
        }

        public InfluxEntity Entity
        {
            get => EntityReference.Instance;
            set => EntityReference.Instance = value;
        }

        [DataMember(Name = nameof(Entity))]
        [ConfigurationPersistable]
        private EntityReference<InfluxEntity> EntityReference { get; set; }

        /// <summary>Gets or sets the name of the entity's time series property.</summary>
        [DataMember]
        [ConfigurationPersistable]
        public string TimeSeriesPropertyName { get; set; }

        public override Location GetLocation() => (Entity as ILocalizableEntity)?.Location;

        public override ScalarTimeSeries GetTimeSeries()
            => Entity == null || string.IsNullOrWhiteSpace(TimeSeriesPropertyName) ? null : Entity.GetScalarTimeSeriesByPropertyName(TimeSeriesPropertyName);
    }
}
