/*
 * A serializable container for a manually entered rainfall series: a collection of duration and
 * intensity elements, persisted with the configuration and shown under a localized name.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities.Rain
{
	[DataContract(Name = nameof(ManualProjectEntityRainfall), Namespace = InfluxNamespaces.Influx)]
	[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ManualProjectEntityRainfall))]
	public class ManualProjectEntityRainfall
	{
		#region Constructors

		[ExcludeFromCodeCoverage]
		public ManualProjectEntityRainfall()
		{
			// A new instance starts with an empty collection. A deserialized instance or a setter
			// can still leave the collection null, and RainProject checks for that case.
			ManualProjectEntityRainfallElements = new Collection<ManualProjectEntityRainfallElement>();
		}

		#endregion

		#region Properties & fields

		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ManualProjectEntityRainfall))]
		[DataMember]
		[ConfigurationPersistable]
		public Collection<ManualProjectEntityRainfallElement> ManualProjectEntityRainfallElements { get; set; }

		#endregion
	}
}
