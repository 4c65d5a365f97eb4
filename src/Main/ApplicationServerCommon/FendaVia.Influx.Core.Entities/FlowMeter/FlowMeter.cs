using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;

using Microsoft.Extensions.DependencyInjection;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Indicators.FlowMeter;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Client.UIElements.Entities;

namespace FendaVia.Influx.Entities
{
	/// <summary>
	/// Describes a static flow meter
	/// </summary>
	[DataContract (Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
	[LocalizableDisplayName (typeof (EntitiesResources), nameof (EntitiesResources.FlowMeter))]
	public class FlowMeter : SensorWithLevel
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="FlowMeter"/> class.
		/// </summary>
		public FlowMeter ()
		{
			// DataContractSerializer does not run constructors, so a deserialized instance gets
			// its collection from the serialized data instead.
			FlowThresholds = new Collection<SensorThreshold> ();
		}
		#endregion

		#region Static attributes

		/// <summary>
		/// The computed 24 hours volume time series tag
		/// </summary>
		public const string ModelisedVolume24hTag = "ModelisedVolume24h";

		/// <summary>
		/// The computed 1 hour volume time series tag
		/// </summary>
		public const string ModelisedVolume1hTag = "ModelisedVolume1h";

		#endregion

		#region Private persisted properties

		/// <summary>
		/// Gets or sets the model flow referenced time series reference.
		/// </summary>
		/// <value>The model flow referenced time series reference.</value>
		[ConfigurationPersistable]
		[DataMember (Name = "ModelFlowReferencedTimeSeries")]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModelFlowReferencedTimeSeries))]
		ScalarTimeSeriesReference ModelFlowReferencedTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference (false);

		/// <summary>
		/// Gets or sets the model flow embedded time series reference.
		/// </summary>
		/// <value>The model flow embedded time series reference.</value>
		[ConfigurationPersistable]
		[DataMember (Name = "ModelFlowEmbeddedTimeSeries")]
		[StandardInfluxQuantity (StandardQuantities.Flow)]
		[LocalizableDisplayName (typeof (EntitiesResources), nameof (EntitiesResources.ModelFlowTimeSeries))]
		ScalarTimeSeriesReference ModelFlowEmbeddedTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference (true);

		/// <summary>
		/// Gets or sets the hydraulic indicator time series reference.
		/// </summary>
		/// <value>The hydraulic indicator.</value>
		[DataMember (Name = "HydraulicIndicatorTimeSeries")]
		[ConfigurationPersistable]
		[LocalizableDisplayName (typeof (EntitiesResources), nameof (EntitiesResources.HydraulicIndicator))]
		ScalarTimeSeriesReference HydraulicIndicatorReference { get; set; } = new ScalarTimeSeriesReference (true);

		/// <summary>
		/// Gets or sets the flow reference.
		/// </summary>
		/// <value>The flow reference.</value>
		[DataMember (Name = "Flow")]
		[ConfigurationPersistable]
		[StandardInfluxQuantity (StandardQuantities.Flow)]
		[LocalizableDisplayName (typeof (EntitiesResources), nameof (EntitiesResources.Flow))]
		EntityReference<EmbeddedFlowAndVolumes> FlowReference { get; set; } = new EntityReference<EmbeddedFlowAndVolumes> (true);

		/// <summary>
		/// Gets or sets the speed time series.
		/// </summary>
		/// <value>The speed time series.</value>
		[DataMember (Name = "SpeedTimeSeries")]
		[ConfigurationPersistable]
		[StandardInfluxQuantity (StandardQuantities.RotationSpeed)]
		[LocalizableDisplayName (typeof (EntitiesResources), nameof (EntitiesResources.SpeedTimeSeries))]
		EntityCollection<ScalarTimeSeries> SpeedTimeSeriesCollectionReference { get; set; } = new EntityCollection<ScalarTimeSeries> ();

		/// <summary>
		/// Gets or sets the model speed time series.
		/// </summary>
		/// <value>The model speed time series.</value>
		[DataMember (Name = "ModelSpeedTimeSeries")]
		[ConfigurationPersistable]
		[StandardInfluxQuantity (StandardQuantities.RotationSpeed)]
		[LocalizableDisplayName (typeof (EntitiesResources), nameof (EntitiesResources.ModelSpeedTimeSeries))]
		ScalarTimeSeriesReference ModelSpeedTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference ();

		/// <summary>
		/// Gets or sets the flow threshold color scale.
		/// </summary>
		/// <value>The flow threshold color scale.</value>
		[DataMember (Name = "FlowThresholdColorScale")]
		[ConfigurationPersistable]
		[LocalizableDisplayName (typeof (EntitiesResources), nameof (EntitiesResources.ThresholdScale))]
		EntityReference<ThresholdColorScale> FlowThresholdColorScaleReference { get; set; } = new EntityReference<ThresholdColorScale> (false);
		#endregion

		#region Collections

		/// <summary>
		/// Gets or sets the flow thresholds.
		/// </summary>
		/// <value>The flow thresholds.</value>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName (typeof (EntitiesResources), nameof (EntitiesResources.FlowThresholds))]
		public Collection<SensorThreshold> FlowThresholds { get; set; }
		#endregion

		#region Type properties
		/// <summary>
		/// Gets or sets the type of the flow meter
		/// </summary>
		/// <value>The type.</value>
		[ConfigurationPersistable]
		[LocalizableDisplayName (typeof (EntitiesResources), nameof (EntitiesResources.SensorWithLevelType))]
		[DataMember (Name = "FlowMeterType")]
		public SensorWithLevelType Type { get; set; }

		#endregion

		#region Configured Time Series - Delegate to EmbeddedFlowAndVolumes

		/// <summary>
		/// Gets the 15 minute flow time series.
		/// </summary>
		/// <value>The flow time series.</value>
		[ShowTimeSeriesInHierarchy]
		public ScalarTimeSeries FlowTimeSeries
		{
			get
			{
				// Null when no Flow entity is attached. The volume properties below behave the
				// same way.
				return Flow?.FlowTimeSeries;
			}
		}

		/// <summary>
		/// Gets the hourly volume time series.
		/// </summary>
		/// <value>The hourly volume time series.</value>
		[ShowTimeSeriesInHierarchy]
		public ScalarTimeSeries HourlyVolumeTimeSeries
		{
			get
			{
				return Flow?.HourlyVolumeTimeSeries;
			}
		}

		/// <summary>
		/// Gets the daily volume time series.
		/// </summary>
		/// <value>The daily volume time series.</value>
		[ShowTimeSeriesInHierarchy]
		public ScalarTimeSeries DailyVolumeTimeSeries
		{
			get
			{
				return Flow?.DailyVolumeTimeSeries;
			}
		}

		#endregion

		#region Time series properties

		/// <summary>
		/// Gets or sets the hydraulic indicator time series.
		/// </summary>
		/// <value>The hydraulic indicator time series.</value>
		public ScalarTimeSeries HydraulicIndicatorTimeSeries {
			get
			{
				return HydraulicIndicatorReference.Instance;
			}

			set
			{
				HydraulicIndicatorReference.Instance = value;
			}
		}

		/// <summary>
		/// Gets the model flow time series currently used (as specified by references or embedded)
		/// </summary>
		/// <value>The model flow time series.</value>
		[ShowTimeSeriesInHierarchy]
		public ScalarTimeSeries ModelFlowTimeSeries { get; private set; }

		/// <summary>
		/// Gets the model flow time series currently used (as specified by field model flow id)
		/// </summary>
		/// <value>The model flow time series.</value>
		[HideTimeSeriesInHierarchy]
		public ScalarTimeSeries ModelFlowReferencedTimeSeries
		{
			get
			{
				return ModelFlowReferencedTimeSeriesReference.Instance;
			}

			set
			{
				ModelFlowReferencedTimeSeriesReference.Instance = value;
			}
		}

		/// <summary>
		/// Gets or sets the embedded model flow time series.
		/// </summary>
		/// <value>The embedded model flow time series.</value>
		[HideTimeSeriesInHierarchy]
		public ScalarTimeSeries ModelFlowEmbeddedTimeSeries
		{
			get
			{
				return ModelFlowEmbeddedTimeSeriesReference.Instance;
			}

			set
			{
				ModelFlowEmbeddedTimeSeriesReference.Instance = value;
			}
		}

		/// <summary>
		/// Gets the model speed time series.
		/// </summary>
		/// <value>The model speed time series.</value>
		[ShowTimeSeriesInHierarchy]
		public ScalarTimeSeries ModelSpeedTimeSeries
		{
			get
			{
				return ModelSpeedTimeSeriesReference.Instance;
			}

			set
			{
				ModelSpeedTimeSeriesReference.Instance = value;
			}
		}

		/// <summary>
		/// Gets or sets the flow.
		/// </summary>
		/// <value>The flow.</value>
		public EmbeddedFlowAndVolumes Flow
		{
			get
			{
				return FlowReference.Instance;
			}

			set
			{
				FlowReference.Instance = value;
			}
		}

		/// <summary>
		/// Gets the speed time series.
		/// </summary>
		/// <value>The speed time series.</value>
		public IList<ScalarTimeSeries> SpeedTimeSeries
        {
			get
            {
				return SpeedTimeSeriesCollectionReference.Collection;
            }
        }

		/// <summary>
		/// Gets or sets the flow threshold color scale.
		/// </summary>
		/// <value>The flow threshold color scale.</value>
		public ThresholdColorScale FlowThresholdColorScale
		{
			get
			{
				return FlowThresholdColorScaleReference.Instance;
			}

			set
			{
				FlowThresholdColorScaleReference.Instance = value;
			}
		}

		/// <summary>
		/// The setter discards assignments because this reference belongs to the Flow entity. The
		/// getter yields null when Flow is not set.
		/// </summary>
		[LocalizableDisplayName (typeof (EntitiesResources), nameof (EntitiesResources.Flow))]
		ScalarTimeSeriesReference FlowTimeSeriesReference
		{
			get
			{
				return Flow?.FlowTimeSeriesReference;
			}

			set
			{

			}
		}

		/// <summary>
		/// The setter discards assignments because this reference belongs to the Flow entity. The
		/// getter yields null when Flow is not set.
		/// </summary>
		[LocalizableDisplayName (typeof (EntitiesResources), nameof (EntitiesResources.HourlyVolume))]
		ScalarTimeSeriesReference HourlyVolumeTimeSeriesReference
		{
			get
			{
				return Flow?.HourlyVolumeTimeSeriesReference;
			}

			set
			{

			}
		}

		/// <summary>
		/// The setter discards assignments because this reference belongs to the Flow entity. The
		/// getter yields null when Flow is not set.
		/// </summary>
		[LocalizableDisplayName (typeof (EntitiesResources), nameof (EntitiesResources.DailyVolume))]
		ScalarTimeSeriesReference DailyVolumeTimeSeriesReference
		{
			get
			{
				return Flow?.DailyVolumeTimeSeriesReference;
			}

			set
			{

			}
		}
		#endregion

		#region IInfluxEntity
		/// <summary>
		/// Gets a value indicating whether the flow meter has recent data
		/// </summary>
		/// <param name="time">Current time</param>
		/// <returns>True if the flow meter has recent data</returns>
		public override bool HasRecentData (DateTime time)
		{
			// Recency is judged on the measured flow only; model series are not considered.
			return InstantDisplayValidity.HasRecentData (time, FlowTimeSeries);
		}
		#endregion

		#region ISensor
		/// <summary>
		/// Gets the timeSeries threshold color scale definition.
		/// </summary>
		/// <returns>The definition.</returns>
		/// <param name="timeSeriesName">Name of the time series.</param>
		public override TimeSeriesThresholdColorScaleDefinition GetTimeSeriesThresholdColorScaleDefinition (string timeSeriesName)
		{
			// Only the flow series has its own thresholds and scale here. Any other name is
			// resolved by the base sensor.
			if (timeSeriesName == nameof (FlowTimeSeries))
				return new TimeSeriesThresholdColorScaleDefinition
				{
					TimeSeries = FlowTimeSeries,
					ThresholdColorScale = FlowThresholdColorScale,
					SensorThresholds = FlowThresholds
				};

			return base.GetTimeSeriesThresholdColorScaleDefinition (timeSeriesName);
		}

		#endregion


		#region Charts

		/// <summary>
		/// Chart groups are created in this call order: rain, flow, level and height, speed, then
		/// fault.
		/// </summary>
		public void BuildGeneralTab (Chart chart, IHierarchyService hierarchyService)
		{
			BuildRainInformationChart (hierarchyService, chart);

			BuildFlowChart (chart);

			this.PopulateClientEntityDetailsWithLevel (chart).PopulateClientEntityDetailsWithHeight (chart);

			BuildSpeedChart (chart);

			this.PopulateClientEntityDetailsWithFault (chart);
		}

		#endregion

		#region Saving

		/// <summary>
		/// Saves the flow meter
		/// </summary>
		protected override void OnSaveInfluxEntity (IInfluxEntitySaveChangesContext context)
		{
			base.OnSaveInfluxEntity (context);

			// This runs before the model flow check, so the fault validator is attached even when
			// no model flow exists.
			AddFaultToTimeSeriesValidator (FlowTimeSeries);

			var attachedModelFlowTimeSeries = GetModelFlowTimeSeries (context);

			// Without a model flow series, no modelised volume series is created or updated.
			// PopulateModelisedVolume may then find no attached series.
			if (attachedModelFlowTimeSeries == null)
				return;

			// The 1 h series must exist before the 24 h series because it is the 24 h series'
			// input. Both are configured only if not already configured, so existing user settings
			// are kept on every save.
			var modelisedVolume1hAttachedTimeSeries =
				context.GetOrCreateAttachedSeries (this, ModelisedVolume1hTag, EntitiesResources.ModelisedVolume1h)
				.AssignStandardQuantityIfNotConfigured (() => context.GetStandardQuantity (StandardQuantities.Volume));

			// The hourly volume is the integral of the model flow over each hour.
			modelisedVolume1hAttachedTimeSeries
				.AssignComputeMethodIfNotConfigured (() =>
				new PeriodicAggregation
				{
					AggregationFunction = PeriodicAggregationFunction.Integral,
					ComputePeriod = TimeSpan.FromHours (1),
					InputTimeSeries = attachedModelFlowTimeSeries
				});

			// The daily volume is the sum of that day's hourly volumes. For example, 24 hourly
			// values of 5 give 120.
			context.GetOrCreateAttachedSeries (this, ModelisedVolume24hTag, EntitiesResources.ModelisedVolume24hUTC)
				.AssignStandardQuantityIfNotConfigured (() => context.GetStandardQuantity (StandardQuantities.Volume))
				.AssignComputeMethodIfNotConfigured (() =>
				new PeriodicAggregation
				{
					AggregationFunction = PeriodicAggregationFunction.Sum,
					ComputePeriod = TimeSpan.FromDays (1),
					InputTimeSeries = modelisedVolume1hAttachedTimeSeries
				});
		}

		#endregion

		#region IObjectValidation

		/// <summary>
		/// Validate the object in context
		/// </summary>
		/// <param name="context">Validation context</param>
		protected override void OnValidate (IObjectValidationContext context)
		{
			base.OnValidate (context);

			// At least one of the measured flow, the referenced model flow or the embedded model
			// flow must be set.
			context.CheckIfOneEntityReferenceIsNotNull (this, FlowReference, ModelFlowReferencedTimeSeriesReference, ModelFlowEmbeddedTimeSeriesReference);

			// Setting both model flow ids is rejected. Otherwise the embedded one would silently
			// win in OnInitializeSimulation and GetModelFlowTimeSeries.
			if (ModelFlowEmbeddedTimeSeriesReference.Id.HasValue)
			{
				if (ModelFlowReferencedTimeSeriesReference.Id.HasValue)
				{
					context.AddError (EntitiesResources.DuplicateModelTimeSeries);
				}
			}

			// The reference is created at construction, so the check that matters is whether a
			// scale instance is actually assigned.
			if (FlowThresholdColorScaleReference != null && FlowThresholdColorScale != null)
			{
				FlowThresholdColorScale.ValidateScaleValues (context, FlowThresholds);
			}
		}
		#endregion

		#region IInfluxEntity

		/// <summary>
		/// Called when [initialize simulation].
		/// </summary>
		/// <param name="context">The context.</param>
		protected override void OnInitializeSimulation (SimulationInitializationContext context)
		{
			base.OnInitializeSimulation (context);

			// This is the only place ModelFlowTimeSeries is assigned. Before simulation
			// initialization it stays null, and the model flow chart series and model indicators
			// depend on it.
			ModelFlowTimeSeries = ModelFlowEmbeddedTimeSeries ?? ModelFlowReferencedTimeSeries;

			// Pairs the measured flow with the selected model flow under the combined time series
			// registration.
			context.ServiceProvider.GetService<ICombinedTimesSeriesRegistrationService> ().Register (FlowTimeSeries, ModelFlowTimeSeries);
		}

		protected override void PopulateClientEntityDetails (ClientCompositionContext context, EntityDetails details)
		{
			base.PopulateClientEntityDetails (context, details);

			// Section 1 is reused if the base class already created it. Otherwise it is created
			// here.
			var controllerSection = details.Sections.FirstOrDefault (s => s.Id == 1);

			if (controllerSection == null)
				controllerSection = details.CreateNewSection (ClientResourcesUI.GeneralPropertiesTabName, 1);

			// The returned panel is the medium, filling panel that hosts the main chart.
			var chartPanel = AddIndicatorListWidget (controllerSection);

			//Add chart
			details.MainChart = chartPanel.CreateChart ();
			PopulateClientEntityGeneralChart (context, details.MainChart);

			//Volume tab
			PopulateModelisedVolume (context, details);

		}

		private void PopulateClientEntityGeneralChart(ClientCompositionContext context, Chart chart)
        {
			BuildGeneralTab (chart, context.HierarchyService);
		}

		private void PopulateModelisedVolume (ClientCompositionContext context, EntityDetails details)
		{
			var hourlyVolume = Flow?.HourlyVolumeTimeSeries;
			var dailyVolume = Flow?.DailyVolumeTimeSeries;

			// The volume tab is omitted only when neither measured volume series exists. The
			// modelised series fetched below may still be null.
			if (hourlyVolume == null && dailyVolume == null)
				return;

			// The attached series are looked up on the context entity. They exist only if a save
			// created them, which requires a model flow series.
			var modelisedVolume1h = context.Entity.GetAttachedScalarTimeSeries (ModelisedVolume1hTag);
			var modelisedVolume24h = context.Entity.GetAttachedScalarTimeSeries (ModelisedVolume24hTag);

			var rainArea = context.HierarchyService.GetFirstAncestorUsingDefaultHierarchy<RainArea> (this);

			var volumeChart = details.CreateNewSection (EntitiesResources.Volume, 0).CreateChart ();

            var hourlyGroup = volumeChart.CreateGroup (EntitiesResources.HourlyData)
				.AddTimeSeries (hourlyVolume, ChartDataStyleType.Measure)
				.AddTimeSeries (modelisedVolume1h, ChartDataStyleType.Model)
				.AddTimeSeries (modelisedVolume1h, ChartDataStyleType.Forecast);

			volumeChart.AddRainInSecondaryAxis (rainArea, RainIndicatorPeriod.Hour, hourlyGroup);

			var dailyGroup = volumeChart.CreateGroup (EntitiesResources.DailyData)
				.AddTimeSeries (dailyVolume, ChartDataStyleType.Measure)
				.AddTimeSeries (modelisedVolume24h, ChartDataStyleType.Model)
				.AddTimeSeries (modelisedVolume24h, ChartDataStyleType.Forecast);

			volumeChart.AddRainInSecondaryAxis (rainArea, RainIndicatorPeriod.Day, dailyGroup);
		}

		#endregion

		#region Chart building helpers

		private void BuildRainInformationChart (IHierarchyService hierarchyService, Chart chart)
		{
			var rainArea = hierarchyService.GetFirstAncestorUsingDefaultHierarchy<RainArea> (this);

			if (rainArea == null)
				return;

			var chartGroup = chart.CreateGroup ().SetSmallHeight ();

			// The axis is cleared so this small group carries only the rain intensity on its
			// secondary axis.
			chartGroup.VerticalAxis.Clear ();

			chart.AddRainInSecondaryAxis (rainArea, RainIndicatorPeriod.Intensity, chartGroup);
		}

		private void BuildFlowChart (Chart chart)
		{
			// The group is skipped only when both series are missing. Past this point either one
			// may still be null.
			if (FlowTimeSeries == null && ModelFlowTimeSeries == null)
				return;

			var chartGroup = chart.CreateGroup (EntitiesResources.Flow);

			if (FlowTimeSeries != null)
			{
				chartGroup
					.CreateScalarTimeSeries (FlowTimeSeries, ChartDataStyleType.Measure)
					.AddChildrenTimeSeries (chartGroup, FlowTimeSeries);
			}

			chartGroup
				.AddTimeSeries (ModelFlowTimeSeries, ChartDataStyleType.Model)
				.AddTimeSeries (ModelFlowTimeSeries, ChartDataStyleType.Forecast);

			chart.AddAnnotations (FlowThresholds, StandardQuantities.Flow, 1.2);
		}

		private void BuildSpeedChart (Chart chart)
		{
			// The speed group is skipped only when there are no measured speeds and no model speed
			// series.
			if ((SpeedTimeSeries == null || !SpeedTimeSeries.Any ()) && ModelSpeedTimeSeries == null)
				return;

			var group = chart.CreateGroup (EntitiesResources.SpeedTimeSeries);

			if (SpeedTimeSeries != null && SpeedTimeSeries.Any ())
			{
				SpeedTimeSeries.ForEach (sts => group.AddTimeSeries (sts, ChartDataStyleType.Measure));
			}

			group
				.AddTimeSeries (ModelSpeedTimeSeries, ChartDataStyleType.Model)
				.AddTimeSeries (ModelSpeedTimeSeries, ChartDataStyleType.Forecast);
		}

		private StackPanelWidget AddIndicatorListWidget (EntityDetailsSection controllerSection)
		{
			var mainStackPanel = controllerSection.CreateStackPanel ().WithHorizontalDirection ().WithScroll(false);

			var indicators = new List<IndicatorWidgetProperty> ();

			// Indicators follow the available series. The combined indicators are added only when
			// both measured and model flow exist.
			if (Flow?.FlowTimeSeries != null)
            {
				indicators.Add (IndicatorWidgetProperty.Create (FlowMeterIndicators.FlowMeterObservedVolumeIndicator, "#0165B6", "Flow"));
			}

			if (ModelFlowTimeSeries != null)
            {
				indicators.Add (IndicatorWidgetProperty.Create (FlowMeterIndicators.FlowMeterHindcastVolumeIndicator, ChartDataStyleType.Model));
				indicators.Add (IndicatorWidgetProperty.Create (FlowMeterIndicators.FlowMeterForecastVolumeIndicator, ChartDataStyleType.Forecast));
			}

			if (Flow?.FlowTimeSeries != null && ModelFlowTimeSeries != null)
			{
				indicators.Add (IndicatorWidgetProperty.Create (FlowMeterIndicators.FlowMeterObservedAndForecastVolumesIndicator, "#1a216e"));
				indicators.Add (IndicatorWidgetProperty.Create (FlowMeterIndicators.FlowMeterHindcastAndForecastVolumesIndicator, "#1a216e"));
			}

			mainStackPanel
				.AddPanel (WidgetDisplayConfigurationSize.FixedSmall)
				.CreateIndicatorListWidget (Id, indicators);

			return mainStackPanel
				.AddPanel (WidgetDisplayConfigurationSize.Medium)
				.WithFill ();
		}

		[ExcludeFromCodeCoverage]
		private ScalarTimeSeries GetModelFlowTimeSeries (IInfluxEntitySaveChangesContext context)
		{
			// The embedded series takes precedence over the referenced one, the same order used in
			// OnInitializeSimulation.
			var ts = ModelFlowEmbeddedTimeSeries ?? ModelFlowReferencedTimeSeries;

			if (ts != null)
				return ts;

			// With neither an instance nor a referenced id there is nothing to look up, so the
			// save skips the modelised volume series.
			if (!ModelFlowReferencedTimeSeriesReference.Id.HasValue)
				return null;

			//Try in store (for simulation)
			var store = context.ServiceProvider.TryGetService<IEntityStore> ();

			// A loaded store is authoritative during simulation. Its result is returned even when
			// null, and the repository is not consulted.
			if (store != null && store.IsLoaded)
				return store.GetEntity<ScalarTimeSeries> (ModelFlowReferencedTimeSeriesReference.Id.Value);

			//If nothing in the store, get from the DB
			ts = context.Repository.Get<ScalarTimeSeries> (ModelFlowReferencedTimeSeriesReference.Id.Value);

			//Check if it is an embedded property
			if (ts == null)
			{
				// Last resort when the id is not a top-level entity: load the owner that refers to
				// it, flatten its embedded entities and pick the time series with that id.
				// SingleOrDefault throws if more than one flattened series carries the id, and
				// yields null if none does.
				ts = context.Repository.Get (new ObjectCriteria { ReferenceId = ModelFlowReferencedTimeSeriesReference.Id.Value })
					.FlattenEmbeddedEntities (ConfigurationPersistableObjectVisitorContext.Instance)
					.OfType<ScalarTimeSeries> ()
					.SingleOrDefault (e => e.Id == ModelFlowReferencedTimeSeriesReference.Id.Value);
			}

			return ts;
		}

		#endregion
	}
}
