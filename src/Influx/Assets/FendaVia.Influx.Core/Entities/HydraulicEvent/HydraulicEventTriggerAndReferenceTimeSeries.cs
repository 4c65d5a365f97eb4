/*
 * Holds a trigger series, a reference series and an area id together as one plain data holder.
 */
using FendaVia.Em2s.TimeSeries;
using System;

namespace FendaVia.Influx.Entities.HydraulicEvent
{
	public class HydraulicEventTriggerAndReferenceTimeSeries
	{
		public ScalarTimeSeries TriggerTimeSeries { get; set; }

		public ScalarTimeSeries ReferenceTimeSeries { get; set; }

		public Guid AreaId { get; set; }
	}
}
