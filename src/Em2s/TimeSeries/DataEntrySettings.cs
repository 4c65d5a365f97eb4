/*
 * Attached property on DataConnector carrying one serialized, configuration-persisted flag,
 * AllowManualDataEntry. Its display names are looked up in Em2sExtensionsResources.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace Lordetro.Em2s.Application.TimeSeries;

[LocalizableDisplayName(typeof(Em2sExtensionsResources), nameof(Em2sExtensionsResources.DataEntrySettings))]
[DataContract(Namespace = "http://schemas.em2s.example/application/1.0.0")]
public class DataEntrySettings : AttachedProperty<DataConnector>
{
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(Em2sExtensionsResources), nameof(Em2sExtensionsResources.AllowManualDataEntry))]
    public bool AllowManualDataEntry { get; set; }
}
