/*
 * Data query for a single point in time, given by Time.
 */
using System;

namespace FendaVia.Influx.Client
{
	public class WebInstantDataQuery : WebDataQuery
	{
		public DateTime Time { get; set; }
	}
}
