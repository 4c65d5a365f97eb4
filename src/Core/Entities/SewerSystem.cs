using System.Runtime.Serialization;

using FendaVia.Em2s;

namespace FendaVia.Influx.Entities;

/// <summary>
/// Sewer system
/// </summary>
/// <seealso cref="Container" />
[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SewerSystem))]
public class SewerSystem : Container { }
