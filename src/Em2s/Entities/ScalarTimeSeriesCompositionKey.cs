/*
 * Attached property on ScalarTimeSeries holding one string, CompositionKey. It is serialized as a
 * data contract, marked ConfigurationPersistable, and given display names from
 * Em2sExtensionsResources.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application.Entities;

[LocalizableDisplayName(typeof(Em2sExtensionsResources), nameof(Em2sExtensionsResources.ScalarTimeSeriesCompositionKey))]
[DataContract(Namespace = "http://schemas.em2s.example/application/1.0.0")]
public class ScalarTimeSeriesCompositionKey : AttachedProperty<ScalarTimeSeries>
{
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(Em2sExtensionsResources), nameof(Em2sExtensionsResources.ScalarTimeSeriesCompositionKey_CompositionKey))]
    public string CompositionKey { get; set; }
}
