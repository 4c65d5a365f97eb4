/*
 * Table description holding its column definitions, starting with an empty list.
 */
using System.Collections.Generic;

namespace FendaVia.Influx.Client
{
	public class DataTable
	{
		public IList<DatatableColumn> Columns { get; set; } = new List<DatatableColumn>();
	}
}
