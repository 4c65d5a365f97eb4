/*
 * Groups gates and derives a group position percentage from them. The constructor installs a
 * computed series that, at each instant, averages the percent-position samples of the gates that
 * are not missing. It merges their validity and marks the quality as estimated when some gates
 * lack data. Dependency setup registers each gate's position series as inputs, and validation
 * checks that the gate collection is not empty. The details view shows the gate list beside a
 * chart of the group percentage and each gate's fault and out-of-order columns.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.TimeSeries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
	[DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
	[LocalizableDisplayName(typeof(EntitiesResources), "GateGroup")]
	public class GateGroup : EquipmentGroup, ILocalizableEntity, IEntityBase
	{
		public GateGroup()
		{
			GatesCollection = new EntityCollection<Gate>();
			GatePercentPositionTimeSeriesReference = new ScalarTimeSeriesReference(true);
			// The method group is bound to this instance, so each evaluation reads the Gates list
			// as it is at that moment.
			GatePercentPositionTimeSeries = new ScalarTimeSeries(new CodedInstantComputeMethod<double>(ComputeGatePositionPercentage));
		}

		#region Properties

		[ConfigurationPersistable]
		[DataMember(Name = "Location")]
		[LocalizableDisplayName(typeof(EntitiesResources), "Location")]
		public Location Location { get; set; }

		/// <summary>
		/// Shortcut to the list held by the persisted GatesCollection.
		/// </summary>
		public IList<Gate> Gates => GatesCollection.Collection;

		public ScalarTimeSeries GatePercentPositionTimeSeries
		{
			get => GatePercentPositionTimeSeriesReference.Instance;

			set => GatePercentPositionTimeSeriesReference.Instance = value;
		}

		#endregion

		#region Private Properties

		[DataMember(Name = "Gates")]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), "Gates")]
		private EntityCollection<Gate> GatesCollection { get; set; }

		[DataMember(Name = "GatePercentPositionTimeSeries")]
		[ConfigurationPersistable]
		[RequiredEntityReference]
		[LocalizableDisplayName(typeof(EntitiesResources), "GatePercentPositionTimeSeries")]
		[StandardInfluxQuantity(StandardQuantities.Percent)]
		private ScalarTimeSeriesReference GatePercentPositionTimeSeriesReference { get; set; }

		#endregion

		#region Overrides

		protected override void OnValidate(IObjectValidationContext context)
		{
			base.OnValidate(context);

			context.CheckCollectionIsNotEmpty(this, GatesCollection);
		}

		protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies)
		{
			base.OnInitializeDependencies(entities, dependencies);

			// The inputs are passed as an array built from Gates at this call, one position series
			// per gate.
			dependencies.RegisterNonNullTimeSeriesOrDisable(GatePercentPositionTimeSeries,
				Gates.Select(w => w.GatePercentPositionTimeSeries).ToArray());
		}

		protected override void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
		{
			// Precondition: context.Entity is a GateGroup, because the as cast yields null
			// otherwise.
			var gateGroup = context.Entity as GateGroup;

			StackPanel sectionPanel = details.CreateNewSection(EntitiesResources.GateGroup)
				.CreateStackPanel()
				.WithHorizontalDirection()
				.WithScroll(false);

			// The small panel lists the gates, and the medium, filled panel next to it holds the
			// chart.
			StackPanelWidget gatesPanel = sectionPanel.AddPanel(WidgetDisplayConfigurationSize.Small);
			gatesPanel.CreateEntitiesWidget(gateGroup, gateGroup.Gates);

			Chart measurePanel = sectionPanel.AddPanel(WidgetDisplayConfigurationSize.Medium)
				.WithFill()
				.CreateChart();

			measurePanel.CreateGroup(EntitiesResources.GatePercentPositionTimeSeries)
				.AddTimeSeries(gateGroup.GatePercentPositionTimeSeries, ChartDataStyleType.Measure, ChartSerieType.Line);

			// Each gate gets its own chart group, named after the gate, showing its fault and
			// out-of-order series as columns.
			foreach (var gate in gateGroup.Gates)
			{
				measurePanel.CreateGroup(gate.Name)
					.AddTimeSeries(gate.FaultTimeSeries, ChartDataStyleType.Measure, ChartSerieType.Column)
					.AddTimeSeries(gate.OutOfOrderTimeSeries, ChartDataStyleType.Measure, ChartSerieType.Column);
			}
		}

		#endregion

		#region Private Methods

		private DataSample<double> ComputeGatePositionPercentage(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
		{
			// One sample per gate at the requested time, read from the supplied inputs in Gates
			// order.
			List<DataSample<double>> gatePercentPositionTimeSeriesDataSamples = Gates
				.Select(g => dataSamples.Get(g.GatePercentPositionTimeSeries, time))
				.ToList();

			// Missing samples are dropped, so they count neither in the sum nor in the divisor
			// below.
			List<DataSample<double>> notMissingGatePercentPositionTimeSeriesDataSamples = gatePercentPositionTimeSeriesDataSamples
				.Where(v => v.IsNotMissing())
				.ToList();

			// gérer le cas où tous les échantillons sont manquants en retournant un échantillon manquant
			if (notMissingGatePercentPositionTimeSeriesDataSamples.Count == 0)
			{
				return InfluxDataSampleHelper.CreateMissing<double>(time);
			}

			// la validité est la validité fusionnée de tous les échantillons non-manquants
			bool validity = notMissingGatePercentPositionTimeSeriesDataSamples.GetMergedValidity();

			// la qualité est le min des qualités des échantillons non-manquants
			// la qualité est estimée si certains échantillons sont manquants.
			DataSampleQuality gatePercentPositionTimeSeriesQuality = notMissingGatePercentPositionTimeSeriesDataSamples
				.ComputeDefaultDataSampleQualityMethod()
				.WithEstimated(gatePercentPositionTimeSeriesDataSamples.Count != notMissingGatePercentPositionTimeSeriesDataSamples.Count);

			// A plain mean of the remaining samples: gates at 20 and 60 with a missing third give
			// (20 + 60) / 2 = 40, flagged as estimated. The earlier return rules out a zero
			// divisor.
			var gatePercentPositionTimeSeriesValue = notMissingGatePercentPositionTimeSeriesDataSamples.Sum(d => d.Value) / notMissingGatePercentPositionTimeSeriesDataSamples.Count;

			// The sample is created raw, carrying the merged validity and the quality computed
			// above.
			return InfluxDataSampleHelper.CreateRaw(time, gatePercentPositionTimeSeriesValue, validity, gatePercentPositionTimeSeriesQuality);
		}

		#endregion
	}
}
