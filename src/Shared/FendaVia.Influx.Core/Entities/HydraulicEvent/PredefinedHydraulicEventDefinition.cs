/*
 * Abstract hydraulic event definition that adds a persisted Order value.
 */
using FendaVia.Configuration;
using FendaVia.Em2s.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities.HydraulicEvent
{
	[ExcludeFromCodeCoverage]
	[DataContract(Namespace = Constants.ConfigurationNamespace, Name = "PredefinedHydraulicEventDefinition")]
	public abstract class PredefinedHydraulicEventDefinition : HydraulicEventDefinition
	{
		/// <summary>
		/// No DataMember attribute, so under the DataContract this property is not serialized, even
		/// though it is marked ConfigurationPersistable.
		/// </summary>
		[ConfigurationPersistable]
		public int Order { get; set; }
	}
}
