/*
 * Returns one named value for each configured item, awaiting the items in collection order. The
 * query must carry a node entity id, and this is checked before any item runs.
 */
using System.Threading.Tasks;
using FendaVia.Em2s;

using FendaVia.Em2s.Metadata;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Indicators;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FendaVia.Influx.Client
{
	public class InstantTimeSeriesDataSource : DataSource, INamedValueDataSource
	{
		public InstantTimeSeriesDataSource()
		{
			this.Items = new Collection<InstantTimeSeriesDataSourceItem>();
		}

		public Collection<InstantTimeSeriesDataSourceItem> Items { get; set; }

		public async Task<IEnumerable<ClientNamedValue>> GetDataAsync(IInfluxDataSourceContext context, WebNamedValuesQuery query)
		{
            query.CheckNodeEntityIdNotNull();

            var results = new List<ClientNamedValue>();

            foreach (var item in this.Items)
            {
                // Each item adds exactly one value, so the result has as many entries as Items.
                results.Add(await item.GetDataAsync(context, query).ConfigureAwait(false));
            }

            return results;
        }
    }
}
