/*
 * Names a data source by key. The helpers look up an indicator by identifier for the entity type
 * and wrap it in a source for that entity, keyed by the identifier passed in.
 */
using FendaVia.Em2s;
using FendaVia.Influx.DataSources.DataSourceReferences;
using FendaVia.Influx.Indicators;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Client
{
	public class ECPSource
	{
		public ECPSource(string key, Lordetro.Em2s.Application.TimeSeries.DataSource source)
		{
			Key = key;
			Source = source;
		}

		[DataMember(Name = "key")]
		public string Key { get; set; }

		[DataMember(Name = "source")]
		public Lordetro.Em2s.Application.TimeSeries.DataSource Source { get; set; }

		#region Helper

		public static ECPSource GetScalarSource<TEntity>(IIndicatorManager manager, string indicatorIdentitifier, TEntity entity) where TEntity : IEntityBase
		{
			var indicator = manager.GetScalarIndicator<TEntity>(indicatorIdentitifier);
			// The scalar source gets an AggregationPeriod of one day.
			return new ECPSource(indicatorIdentitifier, new ScalarIndicatorDataSource(indicator, entity.Id) { AggregationPeriod = TimeSpan.FromDays(1) });
		}

		public static ECPSource GetInstantSource<TEntity>(IIndicatorManager manager, string indicatorIdentitifier, TEntity entity) where TEntity : IEntityBase
		{
			var indicator = manager.GetInstantIndicator<TEntity>(indicatorIdentitifier);
			// The instant source refers to the indicator by the Name the manager returned, not by
			// the identifier argument.
			return new ECPSource(indicatorIdentitifier, new FendaVia.Influx.Em2sExtensions.DataSources.InstantIndicatorIntervalDataSource { IndicatorIdentifier = indicator.Name, IndicatorEntityId = entity.Id });
		}

		#endregion
	}
}
