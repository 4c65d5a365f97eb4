/*
 * Defines a sensor threshold that also persists how event values are quantified, and sets that
 * method to Max on construction.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Events;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
	[DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
	[LocalizableDisplayName(typeof(EntitiesResources), "MeasureThreshold")]
	public class MeasureThreshold : SensorThreshold
	{
		public MeasureThreshold()
		{
			// Max is set only when an instance is built through this constructor; a configured
			// value overrides it.
			this.QuantificationMethod = EventConfigurationQuantificationMethod.Max;
		}

		#region Properties

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EventsResourcesUI), "QuantificationMethod")]
		public EventConfigurationQuantificationMethod QuantificationMethod { get; set; }

		#endregion
	}
}
