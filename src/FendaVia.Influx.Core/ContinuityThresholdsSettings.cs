/*
 * Defines a setting item that switches a continuity threshold on or off and gives its duration. It
 * can sit in the global settings list or be wrapped in an attached setting on an entity.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx;

[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.ContinuityThresholdsSettings))]
[DataContract(Namespace = InfluxEntity.InfluxXmlNamespace)]
[ExcludeFromCodeCoverage]
public class ContinuityThresholdsSettings : InfluxSettingItem
{
    public ContinuityThresholdsSettings()
    {
       // Only the duration gets a default of one hour. ActivateContinuityThreshold keeps its
       // default of false, so a freshly created item starts with the threshold off.
       ContinuityThresholdDuration = TimeSpan.FromHours(1);
    }

   [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.ActivateContinuityThreshold))]
    public bool ActivateContinuityThreshold { get; set; }

    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.ContinuityThresholdDuration))]
    public TimeSpan ContinuityThresholdDuration { get;set;}
}
