/*
 * Configuration entity that groups a return period, rain detection settings and a PCA model used
 * for weather-type classification; the model is held through an entity reference.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RainClassification))]
    public class RainClassification : InfluxEntity
    {
        public RainClassification()
        {
            // Only the reference wrapper is created here; ReturnPeriod and RainDetection stay null
            // until they are set or deserialized.
            PCAModelReference = new EntityReference<PCAModel>();
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ReturnPeriod))]
        public ReturnPeriod ReturnPeriod { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RainDetection))]
        public RainDetection RainDetection { get; set; }

        public PCAModel PCAModel
        {
            get => PCAModelReference.Instance;
            set => PCAModelReference.Instance = value;
        }

        /// <summary>
        /// Serialized under the name PCAModel, so the stored form uses the public property name
        /// while PCAModel reads and writes through this reference.
        /// </summary>
        [DataMember(Name = nameof(PCAModel))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PCAModel))]
        private EntityReference<PCAModel> PCAModelReference { get; set; }
    }
}
