/*
 * Client-side holder of a time series' Id and Name, read once from the given TimeSeriesBase.
 */
using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Client
{
	public class ClientTimeSeries<TValue>
	{
		public ClientTimeSeries(TimeSeriesBase<TValue> timeSeriesBase)
		{
			Id = timeSeriesBase.Id;
			Name = timeSeriesBase.Name;
		}

		public Guid Id { get; set; }
		public virtual string Name { get; set; }
	}
}
