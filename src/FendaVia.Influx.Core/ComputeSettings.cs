/*
 * Holds the smallest computation period as a settings entity, serialized through a data contract,
 * with the base class requiring that only one such entity exists.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx;

[LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.ComputeSettings))]
[DataContract(Namespace = InfluxEntity.InfluxXmlNamespace)]
public class ComputeSettings : InfluxSettingsEntity
{
    public ComputeSettings()
    {
        // The 15-minute default falls inside the range declared below, which reads as
        // days.hours:minutes:seconds and runs from five minutes to one hour.
        InternalSmallestComputationPeriod = TimeSpan.FromMinutes(15);
    }

    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.InternalSmallestComputationPeriod))]
    [Range(typeof(TimeSpan), "0.00:05:00", "0.01:00:00")]
    public TimeSpan InternalSmallestComputationPeriod { get; set; }
}
