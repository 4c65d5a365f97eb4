/*
 * Builds depth and overvolume vectors for a rain area. Rain events in the requested range become
 * intervals, and a RainRatioEntity created from the area computes ratios over them. Each ratio
 * becomes one sample, and the query overload just forwards the entity id and time range.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Diagnostics;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.DataSources;
using FendaVia.Influx.ECP;
using FendaVia.Influx.SpecializedRepositories;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Influx.Client;

namespace FendaVia.Influx.DataSources.DataSourceReferences
{
	public class ECPRainDataSource : Vector2DDataSource
	{
		private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

		public ECPRainDataSource(Guid entityId)
		{
			EntityId = entityId;
		}

		public ECPRainDataSource(RainArea area) : this(area.Id)
		{ }

		[DataMember(Name = "entityId")]
		public Guid EntityId
		{
			get;
			set;
		}

		public ClientVector2DDataSampleResult GetData(FendaVia.Influx.Client.IInfluxDataSourceContext context, Guid? entityId, DateTime start, DateTime end)
		{
			// A non-empty stored EntityId takes precedence, so a source built for one area ignores
			// the id passed by the query.
			if (EntityId != Guid.Empty)
				entityId = EntityId;

			if (entityId == null)
			{
				string message = "No entityId found to query";
				TraceSource.TraceError(message);
				throw new InvalidOperationException(message);
			}

			var repository = context.GetService<IRainEventRepository>();
			var quantityService = context.GetService<Execution.IQuantityService>();

			// A missing id and an unknown area are both traced before InvalidOperationException is
			// thrown.
			var rainArea = context.EntityStore.GetEntity<RainArea>(entityId.Value);
			if (rainArea == null)
			{
				string message = $"No rain entity matched identifier '{entityId.Value}'";
				TraceSource.TraceError(message);
				throw new InvalidOperationException(message);
			}

			var rainRatioEntity = FendaVia.Influx.ECP.RainRatioEntity.Create(rainArea);

			var query = new RainEventQuery(rainArea.Id, start, end);
			// Events still without an end time are dropped, since each interval needs both bounds.
			var intervals = repository.GetRainEvents(query)
				.Where(e => e.EndTime != null)
				.Select(rainEvent => new IntervalTime(rainEvent.StartTime, rainEvent.EndTime.Value))
				.ToArray();

			rainRatioEntity.AppendRatios(intervals);

			// Each sample is stamped with the ratio's start time, holds (Depth, Overvolume) and
			// keeps the ratio's validity flag.
			var samples = rainRatioEntity.Ratios.Select(ratio => new ClientVector2DDataSample(DataSampleHelper.CreateRaw(ratio.StartTime, new Vector2D(ratio.Depth, ratio.Overvolume), ratio.IsValid)));
			var info = new ClientTimeSeriesInformation(rainRatioEntity);
			// Stays null when the quantity service or the percent quantity is unavailable.
			info.QuantityId = quantityService?.GetQuantity(StandardQuantities.Percent)?.Id;
			return new ClientVector2DDataSampleResult(info, samples);
		}

		public override ClientVector2DDataSampleResult GetData(FendaVia.Influx.Client.IInfluxDataSourceContext context, WebDataSamplesQuery query)
		{
			return GetData(context, query.EntityId, query.StartTime, query.EndTime);
		}
	}
}
