/*
 * Models a weir overflow point that links measured and modelled flow, overflow state, intrusion
 * and water-level series. Series properties wrap private references created in the constructor,
 * which are serialized under the public names. On save, a model overflow-state series may be
 * derived from the embedded model flow, and default series names are rewritten. When a simulation
 * starts, ModelFlowTimeSeries is chosen from the embedded or referenced model flow and registered.
 * The chart code reads that choice, and since its setter is private and only
 * OnInitializeSimulation assigns it, it stays null until then.
 */
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using FendaVia.Em2s.ComputeMethods.Calculator;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.TimeSeries;
using System.Runtime.Serialization;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Entities
{
	/// <summary>
	/// A weir overflow.
	/// </summary>
	[DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
	[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Weir))]
	public class Weir : SewerOverflowBase
	{
		/// <summary>
		/// Whether the weir is included in the overflow calculation.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.IncludeInOverflowCalculation))]
		public bool IncludeInOverflowCalculation { get; set; } = true;

		/// <summary>
		/// Creates the six references wrapped by the public series properties, which dereference
		/// them without null checks.
		/// </summary>
		public Weir()
		{
			ModelFlowEmbeddedTimeSeriesReference = new EntityReference<EmbeddedFlowAndVolumes>(true);
			ModelFlowReference = new EntityReference<FlowAndVolumes>(true);
			ModelOverFlowStateTimeSeriesReference = new ScalarTimeSeriesReference(true);
			IntrusionStateTimeSeriesReference = new ScalarTimeSeriesReference(true);
			RiverLevelMeasurementTimeSeriesReference = new ScalarTimeSeriesReference(true);
			NetworkLevelMeasurementTimeSeriesReference = new ScalarTimeSeriesReference(true);
		}

		/// <summary>
		/// Weir elevation. (NGF).
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.WeirElevation))]
		public double WeirElevation { get; set; }

		/// <summary>
		/// Weir type.
		/// </summary>
		[DataMember(Name = nameof(WeirType))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.WeirType))]
		public WeirType Type { get; set; }


		/// <summary>
		/// Model over flow state time series in m3/s.
		/// </summary>
		public ScalarTimeSeries ModelOverFlowStateTimeSeries
		{
			// OnSave can fill this in when the embedded model flow has a flow series and nothing
			// is linked here yet.
			get => ModelOverFlowStateTimeSeriesReference.Instance;
			set => ModelOverFlowStateTimeSeriesReference.Instance = value;
		}


		/// <summary>
		/// Flow simulated for wet and dry weather.
		/// </summary>
		[ShowTimeSeriesInHierarchy]
		public ScalarTimeSeries ModelFlowTimeSeries { get; private set; }

		/// <summary>
		/// Embedded time series flow theorical for wet and dry weather. Use if dedicated time series for model is not available.
		/// </summary>
		[HideTimeSeriesInHierarchy]
		public override FlowAndVolumes ModelFlow
		{
			// ModelFlow and ModelFlowEmbeddedTimeSeries are two sources of model flow. When both
			// have a flow series, the embedded one is chosen at simulation start.
			get => ModelFlowReference.Instance;
			set => ModelFlowReference.Instance = value;
		}


		/// <summary>
		/// Time series flow assumed for wet and dry weather. A calculation method allows to compute the volume from the flow.
		/// </summary>
		[HideTimeSeriesInHierarchy]
		public override EmbeddedFlowAndVolumes ModelFlowEmbeddedTimeSeries
		{
			get => ModelFlowEmbeddedTimeSeriesReference.Instance;
			set => ModelFlowEmbeddedTimeSeriesReference.Instance = value;
		}

		/// <summary>
		/// Intrusion time series.
		/// </summary>
		public ScalarTimeSeries IntrusionStateTimeSeries
		{
			get => IntrusionStateTimeSeriesReference.Instance;
			set => IntrusionStateTimeSeriesReference.Instance = value;
		}

		/// <summary>
		/// Network level measurements data.
		/// </summary>
		public ScalarTimeSeries NetworkLevelMeasurementTimeSeries
		{
			get => NetworkLevelMeasurementTimeSeriesReference.Instance;
			set => NetworkLevelMeasurementTimeSeriesReference.Instance = value;
		}

		/// <summary>
		/// River level measurement reference where the weir output.
		/// </summary>
		public ScalarTimeSeries RiverLevelMeasurementTimeSeries
		{
			get => RiverLevelMeasurementTimeSeriesReference.Instance;
			set => RiverLevelMeasurementTimeSeriesReference.Instance = value;
		}



		/// <summary>
		/// Persisted under the public name ModelFlow; every reference below is renamed the same
		/// way.
		/// </summary>
		[DataMember(Name = nameof(ModelFlow))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModelFlowReferencedTimeSeries))]
		[StandardInfluxQuantity(StandardQuantities.Flow)]
		private EntityReference<FlowAndVolumes> ModelFlowReference { get; set; }

		/// <summary>
		/// Declared as a boolean quantity, matching the 0 or 1 values of the expression set up in
		/// OnSave.
		/// </summary>
		[DataMember(Name = nameof(ModelOverFlowStateTimeSeries))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModelOverFlowStateTimeSeries))]
		[StandardInfluxQuantity(StandardQuantities.Boolean)]
		private ScalarTimeSeriesReference ModelOverFlowStateTimeSeriesReference { get; set; }


		[DataMember(Name = nameof(IntrusionStateTimeSeries))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.IntrusionStateTimeSeries))]
		[StandardInfluxQuantity(StandardQuantities.OutfallIntrusion)]
		private ScalarTimeSeriesReference IntrusionStateTimeSeriesReference { get; set; }

		[DataMember(Name = nameof(ModelFlowEmbeddedTimeSeries))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModelFlow))]
		[StandardInfluxQuantity(StandardQuantities.Flow)]
		private EntityReference<EmbeddedFlowAndVolumes> ModelFlowEmbeddedTimeSeriesReference { get; set; }

		[DataMember(Name = nameof(NetworkLevelMeasurementTimeSeries))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.NetworkLevelMeasurementTimeSeries))]
		[StandardInfluxQuantity(StandardQuantities.WaterColumnHeight)]
		private ScalarTimeSeriesReference NetworkLevelMeasurementTimeSeriesReference { get; set; }

		[DataMember(Name = nameof(RiverLevelMeasurementTimeSeries))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RiverLevelMeasurementTimeSeries))]
		[StandardInfluxQuantity(StandardQuantities.WaterColumnHeight)]
		private ScalarTimeSeriesReference RiverLevelMeasurementTimeSeriesReference { get; set; }

		/// <inheritdoc />
		protected override void OnSave(IEntitySavingContext context)
		{
			// Base save logic runs before the derived series are created and renamed.
			base.OnSave(context);


			// The model overflow state is derived only from the embedded model flow and only when
			// none is linked yet, so an existing series is kept. A referenced ModelFlow alone does
			// not trigger this.
			if (ModelFlowEmbeddedTimeSeries?.FlowTimeSeries is not null && ModelOverFlowStateTimeSeries is null)
			{
				// Add time series for Model OverFlow state.
				ModelOverFlowStateTimeSeries = new ScalarTimeSeries { Name = EntitiesResources.ModelOverFlowStateTimeSeries };
#pragma warning disable CS0618 // Le type ou le membre est obsolete
				ModelOverFlowStateTimeSeries.AssignComputeMethodIfNotConfigured(() => new InstantMathematicalExpressionCalculator
				{
					Expression = "IF(flow > 0, 1, 0)",
					Inputs = { { "flow", ModelFlowEmbeddedTimeSeries?.FlowTimeSeries } }
				});
#pragma warning restore CS0618 // Le type ou le membre est obsolete
			}
			// Each model flow source is renamed on its own, so when both are set, both get their
			// default names rewritten.
			if (ModelFlowEmbeddedTimeSeries is not null)
			{
				ChangeModelFlowTimeSeriesNameIfEmptyOrDefault(ModelFlowEmbeddedTimeSeries);
			}

			if (ModelFlow is not null)
			{
				ChangeModelFlowTimeSeriesNameIfEmptyOrDefault(ModelFlow);
			}
		}
		/// <summary>
		/// Renames default-named series of a model flow object so they read as model values. A
		/// renamed series no longer matches the default text, so later saves leave it as is instead
		/// of appending again.
		/// </summary>
		private void ChangeModelFlowTimeSeriesNameIfEmptyOrDefault(FlowAndVolumesBase timeSeriesReference)
		{
			// Because && binds tighter than ||, the flow series is renamed when it exists with a
			// null or empty name, or when its name equals the default Flow text.
			if (timeSeriesReference.FlowTimeSeriesReference?.Instance is not null && string.IsNullOrEmpty(timeSeriesReference.FlowTimeSeriesReference?.Instance?.Name)
				|| timeSeriesReference.FlowTimeSeriesReference?.Instance?.Name == EntitiesResources.Flow)
			{
				timeSeriesReference.FlowTimeSeriesReference.Instance.Name = EntitiesResources.ModelFlow;
			}
			if (timeSeriesReference.DailyVolumeTimeSeriesReference?.Instance?.Name == EntitiesResources.DailyVolume)
			{
				// Appends the model flow label in parentheses with no space, so a name equal to
				// the daily volume text gets the label added directly after it.
				timeSeriesReference.DailyVolumeTimeSeriesReference.Instance.Name += $"({EntitiesResources.ModelFlow})";
			}
			if (timeSeriesReference.HourlyVolumeTimeSeriesReference?.Instance?.Name == EntitiesResources.HourlyVolume)
			{
				timeSeriesReference.HourlyVolumeTimeSeriesReference.Instance.Name += $"({EntitiesResources.ModelFlow})";
			}
		}


		/// <inheritdoc />
		protected override void OnInitializeSimulation(SimulationInitializationContext context)
		{
			// After base initialization, the embedded model flow series is used if present,
			// otherwise the referenced ModelFlow series, otherwise null.
			base.OnInitializeSimulation(context);
			this.ModelFlowTimeSeries = ModelFlowEmbeddedTimeSeries?.FlowTimeSeries ?? ModelFlow?.FlowTimeSeries;

			var service = context.ServiceProvider.GetService<ICombinedTimesSeriesRegistrationService>();
			// Pairs each inherited measured series with its model counterpart: measured flow with
			// the chosen model flow, and measured overflow with the model overflow state.
			service.Register(FlowTimeSeries, this.ModelFlowTimeSeries);
			service.Register(OverflowTimeSeries, ModelOverFlowStateTimeSeries);
		}

		/// <inheritdoc />
		protected override void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
		{
			// After the base details are filled, a new group on the main chart has its vertical
			// axes cleared before the weir groups are built.
			base.PopulateClientEntityDetails(context, details);

			// Clear Default created vertical axis.
			details.MainChart.CreateGroup()
				.VerticalAxis.Clear();

			// Groups are built in this order: overflow information, flow, levels, then a separate
			// section for a parent gate.
			BuildOverflowInformationChart(details.MainChart);
			BuildFlowChart(details.MainChart);
			BuildLevelChart(details.MainChart);
			BuildGateInformationChart(context, details);
		}

		private void BuildOverflowInformationChart(Chart chart)
		{
			// Overflow, model overflow state and intrusion share one group, and each gets an
			// explicit title. Only the model overflow state is styled as model data.
			var group = chart.CreateGroup(EntitiesResources.OverflowInformationChartGroupName)
				.AddTimeSeries(OverflowTimeSeries, null, null, "", null, EntitiesResources.OverFlowStateTimeSeries)
				.AddTimeSeries(ModelOverFlowStateTimeSeries, ChartDataStyleType.Model, null, "", null, EntitiesResources.ModelOverFlowStateTimeSeries)
				.AddTimeSeries(IntrusionStateTimeSeries, null, null, "", null, EntitiesResources.IntrusionStateTimeSeries);

			// The ?? chain is non-null when any of the four series exists. In that case a flow or
			// level group follows, so this state group is made small.
			if ((this.FlowTimeSeries ?? ModelFlowTimeSeries ?? NetworkLevelMeasurementTimeSeries ?? RiverLevelMeasurementTimeSeries) is not null)
			{
				group.SetSmallHeight();
			}
		}

		private void BuildFlowChart(Chart chart)
		{
			// No flow group is drawn when neither measured nor model flow exists.
			if ((this.FlowTimeSeries ?? ModelFlowTimeSeries) is null) return;

			// Model flow is added twice, once with model styling and once with forecast styling,
			// next to the measured flow.
			chart.CreateGroup()
				.AddTimeSeries(FlowTimeSeries, dataStyle: ChartDataStyleType.Measure)
				.AddTimeSeries(ModelFlowTimeSeries, dataStyle: ChartDataStyleType.Model)
				.AddTimeSeries(ModelFlowTimeSeries, dataStyle: ChartDataStyleType.Forecast);
		}
		private void BuildLevelChart(Chart chart)
		{
			// No level group is drawn when both level series are missing.
			if (NetworkLevelMeasurementTimeSeries is null && RiverLevelMeasurementTimeSeries is null) return;

			var group = chart.CreateGroup()
				.AddTimeSeries(NetworkLevelMeasurementTimeSeries)
				.AddTimeSeries(RiverLevelMeasurementTimeSeries); 

			// Add weir elevation line annotation.
			if (WeirElevation > 0)
			{
				// An elevation of zero or below draws no line. For example, an elevation of 12.4
				// adds a solid black line at 12.4, labelled with the weir elevation text.
				group.AddLineAnnotation(WeirElevation, EntitiesResources.WeirElevation, "black", dashStyle: DashStyle.Solid);
			}
		}

		private void BuildGateInformationChart(ClientCompositionContext context, EntityDetails details)
		{
			// Only the nearest Gate ancestor in the default hierarchy is used; a weir without one
			// gets no gate section.
			var parentGate = context.HierarchyService.GetFirstAncestorUsingDefaultHierarchy<Gate>(this);
			if (parentGate is null) return;

			// The section title puts the gate label in brackets before the gate name, and the gate
			// fills the new chart itself.
			var chart = details.CreateNewSection($"[{EntitiesResources.Gate}] {parentGate.Name}", 0).CreateChart();
			parentGate.BuildGateSection(context, chart);
		}
	}
}
