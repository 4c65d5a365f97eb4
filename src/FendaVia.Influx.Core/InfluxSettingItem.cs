/*
 * Serves as the common base for every setting item kept in global or attached settings, giving
 * each one a persisted name.
 */
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx;

[DataContract(Name = nameof(InfluxSettingItem), Namespace = InfluxEntity.InfluxXmlNamespace)]
public abstract class InfluxSettingItem
{
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Name))]
    public string? Name { get; set; }
}
