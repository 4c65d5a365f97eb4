/*
 * A pumping station level that holds one fixed numeric value. It is a concrete subclass of the
 * level base, and its value is serialized by data contract and persisted with the configuration.
 */
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Core;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Represents fixed value level for computing pumping station time series.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [global::System.Runtime.Serialization.DataContract(Name = $"{nameof(PumpingStationFixedValueLevel)}", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [global::FendaVia.Em2s.LocalizableDisplayName(typeof(EntitiesResources), "PumpingStationFixedValueLevel")]
    public class PumpingStationFixedValueLevel : PumpingStationLevelBase
    {
        /// <summary>
        /// The value is nullable but marked Required, so an unset value is flagged by annotation
        /// validation instead of silently becoming zero.
        /// </summary>
        [global::System.Runtime.Serialization.DataMember]
        [ConfigurationPersistable]
        [global::FendaVia.Em2s.LocalizableDisplayName(typeof(EntitiesResources), "Value")]
        [global::System.ComponentModel.DataAnnotations.Required]
        public double? LevelValue { get; set; }
    }
}
