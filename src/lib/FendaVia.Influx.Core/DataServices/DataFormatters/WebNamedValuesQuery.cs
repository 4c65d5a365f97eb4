/*
 * Web query type whose data source is typed as INamedValueDataSource.
 */
namespace FendaVia.Influx.Client
{
	public class WebNamedValuesQuery : WebDataQuery<INamedValueDataSource>
	{
	}
}
