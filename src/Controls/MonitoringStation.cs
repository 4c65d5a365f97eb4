/*
 * Models a monitoring station as equipment that holds a persisted entity collection and a
 * reference to an indicator time series. For tooltips, it collects the MonitoringStationMeasure
 * items from every MeasuringStationLabelLayer whose parent is this station and formats each one's
 * value at the query time. For the details view, it takes the measures parented to this station
 * from the entity store. Their value series are charted with threshold annotations, and their
 * model series are charted in both model and forecast styles. Recency and validation rely only on
 * the indicator series.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
	[DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
	[LocalizableDisplayName(typeof(EntitiesResources), "MonitoringStation")]
	public class MonitoringStation : Equipment, IClientEntityLabel
	{
		public MonitoringStation()
		{
			IndicatorTimeSeriesReference = new ScalarTimeSeriesReference(true);
			MeasureCollection = new EntityCollection<EntityBase>();
		}

		#region Properties

		/// <summary>
		/// This facade is not serialized; the private IndicatorTimeSeriesReference is what gets
		/// persisted.
		/// </summary>
		public ScalarTimeSeries IndicatorTimeSeries
		{
			get => IndicatorTimeSeriesReference.Instance;

			set => IndicatorTimeSeriesReference.Instance = value;
		}

		[DataMember(Name = "Entities")]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), "Entities")]
		public EntityCollection<EntityBase> MeasureCollection { get; set; }

		/// <summary>
		/// Shortcut to the list held by MeasureCollection.
		/// </summary>
		public IList<EntityBase> Measures => MeasureCollection.Collection;

		#endregion

		#region Private Properties

		/// <summary>
		/// Série temporelle indicatrice de l'état de fonctionnement de la station de mesure/redistribution.
		/// </summary>
		[ConfigurationPersistable]
		[DataMember(Name = "IndicatorTimeSeries")]
		[LocalizableDisplayName(typeof(EntitiesResources), "IndicatorTimeSeries")]
		private ScalarTimeSeriesReference IndicatorTimeSeriesReference { get; set; }

		#endregion

		#region IClientEntityLabel

		public IEnumerable<TooltipData> GetClientLabels(ClientCompositionContext context)
		{
			context.IsNotNull(nameof(context));

			List<TooltipData> toolTipDatas = new List<TooltipData>();

			// Measures are found through label layers, not through Measures, and there is no
			// deduplication, so a measure listed in two layers yields two tooltips.
			List<MonitoringStationMeasure> monitoringStationMeasures = context.EntityStore.GetEntities<MeasuringStationLabelLayer>()
				.SelectMany(ms => ms.MeasuringStations)
				.Where(e => e.Parent == this)
				.ToList();

			// The loop below would also return an empty list here, so this return only skips the
			// work.
			if (monitoringStationMeasures.Count == 0)
				return toolTipDatas;

			foreach (var msm in monitoringStationMeasures)
			{
				// The value starts empty and stamped with the query time, and it stays that way
				// when the measure has no series or no sample at that time, so each matching
				// measure still gets a tooltip row.
				ClientInstantValue instantValue = ClientInstantValue.CreateEmptyWithTime(context.TimeContext.QueryTime);

				ScalarTimeSeries timeSeries = msm.ValueTimeSeries;

				if (timeSeries is not null)
				{
					var dataSample = timeSeries.GetDataSample(context.TimeContext.QueryTime);

					if (dataSample is not null) 
					{
						instantValue = new ClientInstantValue(context.FormattedDataSampleConverter.GetFormattedDataSample(timeSeries, dataSample));
					}
				}

				toolTipDatas.Add(new TooltipData(msm.Name, instantValue));
			}

			return toolTipDatas;
		}

		#endregion

		#region Overrides

		public override bool HasRecentData(System.DateTime time)
		{
			return InstantDisplayValidity.HasRecentData(time, IndicatorTimeSeries);
		}

		protected override void OnValidate(IObjectValidationContext context)
		{
			base.OnValidate(context);

			// Only the indicator reference is required; the entity collection may be empty.
			context.CheckEntityReferenceIsNotNull(this, IndicatorTimeSeriesReference);
		}

		protected override void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
		{
			base.PopulateClientEntityDetails(context, details);

			// This query is deferred, so it runs against the entity store again each time it is
			// enumerated: in both chains below and once per value series inside the loop.
			var measures = context.EntityStore.GetEntities<MonitoringStationMeasure>()
				.Where(e => e.Parent == this);

			// Sorting by name and then removing duplicates charts a series shared by two measures
			// only once, in name order.
			var measureTimeSeriesCollection = measures
				.Where(e => e.ValueTimeSeries != null)
				.Select(e => e.ValueTimeSeries)
				.ToList()
				.OrderBy(ts => ts.Name)
				.Distinct();

			foreach (var measure in measureTimeSeriesCollection)
			{
				details.MainChart
					.AddTimeSeries(measure);

				// Every measure using this series adds its thresholds, so a shared series receives
				// annotations from each of them, expressed in that series' quantity.
				measures
					.Where(m => m.ValueTimeSeries == measure)
					.ForEach(m =>
					{
						details.MainChart
							.AddAnnotations(m.MeasureThresholds, measure.Quantity);
					});
			}

			// Model series are deduplicated too but, unlike value series, keep measure order
			// instead of name order.
			var modelTimeSeriesCollection = measures
				.Where(e => e.ModelTimeSeries != null)
				.Select(e => e.ModelTimeSeries)
				.ToList()
				.Distinct();

			// Each model series is charted twice, once in Model style and once in Forecast style.
			foreach (var modelTimeSeries in modelTimeSeriesCollection)
			{
				details.MainChart
				.AddTimeSeries(modelTimeSeries, ChartDataStyleType.Model);

				details.MainChart
				.AddTimeSeries(modelTimeSeries, ChartDataStyleType.Forecast);
			}
		}

		#endregion
	}
}
