/*
 * Plain holder for an invalidation reason: an identifier and its display text.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Client
{
	public class ClientDataInvalidationReason
	{
		public ClientDataInvalidationReason()
		{
		}

		#region Properties

		public string Id { get; set; }

		public string Text { get; set; }

		#endregion
	}
}
