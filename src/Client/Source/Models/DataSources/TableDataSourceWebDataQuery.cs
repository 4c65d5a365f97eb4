/*
 * Binds the generic web data query to TableDataSource, adding nothing.
 */
namespace FendaVia.Influx.Client.DataSources;

public class TableDataSourceWebDataQuery : WebDataQuery<TableDataSource>
{
}
