using FendaVia.Em2s;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Indicators;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FendaVia.Influx.Client
{
	/// <summary>
	/// Named-value source for one instant indicator on the query's node entity.
	/// </summary>
	public class InstantIndicatorDataSource : DataSource, INamedValueDataSource
	{
		public InstantIndicatorDataSource()
		{
		}

		public InstantIndicatorDataSource(InstantIndicator indicator)
		{
			this.IndicatorIdentifier = indicator.Name;
		}

		public string IndicatorIdentifier { get; set; }

		/// <summary>
		/// Period between now an query.TimeContext.QueryTime to be queried.
		/// If not set the value at query.TimeContext.QueryTime will be returned.
		/// </summary>
		public InfluxPeriodSpan? QueryPeriod { get; set; }

		public async Task<IEnumerable<ClientNamedValue>> GetDataAsync(IInfluxDataSourceContext context, WebNamedValuesQuery query)
		{
			IIndicatorManager indicatorManager = context.GetService<IIndicatorManager>();

			DateTime? sTime = null; // start sample time
			var lTime = query.TimeContext.QueryTime; // last sample time

			if (this.QueryPeriod != null)
			{
				// Return all available samples between now-QueryPeriod and query.TimeContext.QueryTime (null will return only the last sample value)

				InfluxPeriodInterval interval = this.QueryPeriod.Value.GetInterval(query.TimeContext.QueryTime);

				sTime = interval.StartTime;
				lTime = interval.EndTime;
			}

			// query.EntityId.Value throws when the query has no entity, since no entity check
			// precedes it.
			var nValues = await indicatorManager.GetInstantIndicatorDataAsync(this.IndicatorIdentifier, query.EntityId.Value, sTime, lTime, query.TimeContext.SnapshotTime)
				.ConfigureAwait(false);

			// A null result from the manager becomes an empty array, so callers never receive
			// null.
			if (nValues != null)
			{
				return context.GetService<ClientDoubleNamedValueConverter>().Convert(nValues);
			}
			else
			{
				return new ClientDoubleNamedValue[0];
			}
		}
	}
}
