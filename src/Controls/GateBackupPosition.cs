/*
 * Declares a data-contract entity with a localized display name that adds no members to
 * ScalarTimeSeriesWithInitialValue.
 */
using FendaVia.Em2s;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
	[DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
	[LocalizableDisplayName(typeof(EntitiesResources), "GateBackupPosition")]
	public class GateBackupPosition : ScalarTimeSeriesWithInitialValue
	{
	}
}
