using System.Runtime.Serialization;

using FendaVia.Em2s;

namespace FendaVia.Influx.Entities;

/// <summary>
///     Abstract container entity
/// </summary>
/// <seealso cref="InfluxEntity" />
[DataContract(Name = "Container", Namespace = WellKnownNames.EntitiesXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Container))]
public abstract class Container : InfluxEntity { }
