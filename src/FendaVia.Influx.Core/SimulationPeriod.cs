/*
 * Expresses a simulation period as separate year, month and day counts, each persisted, localized
 * and marked with PositiveValue.
 */
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx;

[LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.SimulationPeriod))]
[DataContract(Namespace = InfluxEntity.InfluxXmlNamespace)]
public class SimulationPeriod
{
    /// <summary>
    /// The three parts are independent integers that this class does not normalise. For example, 14
    /// months stays 14 months rather than becoming one year and two months.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.SimulationPeriod_Years))]
    [PositiveValue]
    public int Years { get; set; }

    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.SimulationPeriod_Months))]
    [PositiveValue]
    public int Months { get; set; }

    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.SimulationPeriod_Days))]
    [PositiveValue]
    public int Days { get; set; }
}
