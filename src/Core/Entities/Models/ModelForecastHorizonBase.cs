using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities.Models
{
    /// <summary>
    /// Models the way a forecast horizon value is generated
    /// </summary>
    [DataContract(Namespace = Consts.ModelNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ForecastHorizon))]
    public abstract class ModelForecastHorizonBase
    {
        /// <summary>
        /// Gets the forecast horizon
        /// </summary>
        /// <param name="time">The time above which the forecast must be calculated</param>
        /// <returns>The forecast</returns>
        public abstract TimeSpan GetForecast(DateTime? time = null);
    }
}
