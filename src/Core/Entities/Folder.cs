using System.Runtime.Serialization;

using FendaVia.Em2s;

namespace FendaVia.Influx.Entities;

/// <summary>
///     A folder of the configuration: a container that groups time series, stations, equipments, events and other
///     folders under a name.
/// </summary>
/// <seealso cref="Container" />
[DataContract(Name = "Folder", Namespace = WellKnownNames.EntitiesXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Container))]
public class Folder : Container { }
