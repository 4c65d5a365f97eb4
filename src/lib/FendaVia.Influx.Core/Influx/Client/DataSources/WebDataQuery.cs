/*
 * Query that carries a single data source and an array of data sources.
 */
namespace FendaVia.Influx.Client
{
	public class WebDataQuery : WebDataQueryBase
	{
		public DataSource DataSource { get; set; }

		public DataSource[] DataSources { get; set; }
	}
}
