/*
 * Wraps one setting item with a name and an on/off flag so it can be attached to an entity. The
 * settings service returns the wrapped item only when Enable is true.
 */
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx;

[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.AttachedSetting))]
[DataContract(Namespace = InfluxEntity.InfluxXmlNamespace)]
public class AttachedSetting
{
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Name))]
    public string? Name { get; set; }

    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.EnableAttachedSetting))]
    public bool Enable { get; set; }

    /// <summary>
    /// The settings service matches on the exact runtime type of this item. An attachment whose
    /// Setting is null is skipped during lookup.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.AttachedSetting))]
    public InfluxSettingItem? Setting { get; set; }
}
