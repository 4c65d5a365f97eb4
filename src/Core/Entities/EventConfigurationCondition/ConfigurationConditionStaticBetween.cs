using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities;

/// <summary>
/// ConfigurationConditionStaticBetween
/// </summary>
[DataContract(Namespace = WellKnownNames.EntitiesXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ConfigurationConditionStaticBetween))]
public class ConfigurationConditionStaticBetween : ConfigurationConditionStaticBetweenBase { }
