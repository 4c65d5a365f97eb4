using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities.Models
{
    /// <summary>
    /// Gets a raw for <see cref="ModelDynamicForecastHorizon" />
    /// </summary>
    [DataContract(Namespace = Consts.ModelNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModelDynamicForecastHorizonInput))]
    public class ModelDynamicForecastHorizonInput
    {
        /// <summary>
        /// Gets or sets the value of the condition
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ConditionValue))]
        public double ConditionValue { get; set; }

        /// <summary>
        /// Gets or sets the forecast horizon in hours
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ForecastInHours))]
        public double ForecastInHours { get; set; }
    }
}
