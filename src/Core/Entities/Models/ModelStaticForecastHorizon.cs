using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.ComponentModel.DataAnnotations;

namespace FendaVia.Influx.Entities.Models
{
    /// <summary>
    /// Gets a static value for the forecast horizon
    /// </summary>
    [DataContract(Namespace = Consts.ModelNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModelStaticForecastHorizon))]
    public class ModelStaticForecastHorizon : ModelForecastHorizonBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelStaticForecastHorizon"/> class.
        /// </summary>
        public ModelStaticForecastHorizon()
        {
            // A new instance starts with a three-hour horizon rather than a zero span.
            this.Forecast = TimeSpan.FromHours(3);
        }

        /// <summary>
        /// Gets or sets the forecast time
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [PositiveValue(true)]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Forecast))]
        public TimeSpan Forecast { get; set; }

        /// <inheritdoc />
        public override TimeSpan GetForecast(DateTime? time)
        {
            // The time argument is ignored, so every call returns the same configured span
            // whenever the forecast is requested.
            return this.Forecast;
        }
    }
}
