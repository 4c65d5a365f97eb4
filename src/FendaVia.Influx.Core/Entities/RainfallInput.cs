/*
 * Abstract base for named rainfall inputs. It carries the export flag and a query type that
 * decides whether the input feeds observed raw rain, forecast raw rain or both.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities
{
    [DataContract(Name = nameof(RainfallInput), Namespace = "http://schemas.influx.example/influx/1.0.0")]
    public abstract class RainfallInput
    {
        /// <summary>
        /// Derived inputs override this to opt into recomputation; the base returns false.
        /// </summary>
        public virtual bool EnableRecompute => false;

        [DataMember]
        [Required]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Name))]
        public string Name { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ExportAssignations))]
        public bool ExportAssignations { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RawRainQuery))]
        public RainfallInputQueryType RawRainQuery { get; set; }

        public bool IsUsedForObservedRawRain()
        {
            // ObservedAndForecast counts as observed, so such an input answers true here and in
            // IsUsedForForecastRawRain.
            return RawRainQuery == RainfallInputQueryType.Observed || RawRainQuery == RainfallInputQueryType.ObservedAndForecast;
        }

        public bool IsUsedForForecastRawRain()
        {
            return RawRainQuery == RainfallInputQueryType.Forecast || RawRainQuery == RainfallInputQueryType.ObservedAndForecast;
        }
    }
}
