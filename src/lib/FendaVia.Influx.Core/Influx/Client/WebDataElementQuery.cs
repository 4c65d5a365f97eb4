/*
 * Data query that adds an IsRealTime flag.
 */
namespace FendaVia.Influx.Client
{
	public class WebDataElementQuery : WebDataQuery
	{
		#region Métadonnées

		public bool IsRealTime { get; set; }

		#endregion
	}
}
