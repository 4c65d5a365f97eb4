/*
 * Models an abstract gate whose opening is shown as a fraction between 0 and 1. It holds the
 * configured positions plus references to measured and modeled time series, and derives a
 * per-instant opening value from the limit switches or the gate position. Simulation
 * initialization must run before the detail charts are built, because it chooses which percentage
 * series is displayed. At that point it also renames series and registers value formatters when
 * the settings ask for closing percentages. Validation checks the position configuration and the
 * linked weirs, and dependency setup enables or disables the computed percentage series.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Services;
using FendaVia.Influx.TimeSeries;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Extensions.DependencyInjection;
using Lordetro.Em2s.Application.Web.API.Configuration;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// The serialized contract name and namespace are fixed here, so stored gate configurations
    /// keep matching even if the class is renamed.
    /// </summary>
    [DataContract(Name = nameof(Gate), Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Gate))]
    public abstract class Gate : ActiveEquipment
    {
        #region Default calbacks

        /// <summary>
        /// Property initializers run before this body, so the computed percentage reference already
        /// exists when its instance is assigned. The two animation periods default to 20 minutes
        /// for measured data and 1 hour for model data.
        /// </summary>
        protected Gate()
        {
            // Each value of the computed series is produced on demand by
            // ComputeGatePositionPercentage for the requested instant.
            ComputedGatePercentPositionTimeSeries = new ScalarTimeSeries(new CodedInstantComputeMethod<double>(ComputeGatePositionPercentage));
            ProlongationPeriod = TimeSpan.FromMinutes(20);
            ModelProlongationPeriod = TimeSpan.FromHours(1);
        }
        #endregion Default calbacks

        #region Properties

        /// <summary>
        /// 100% Open Position
        /// Out of pool elevation if 2 way
        /// Always downstream elevation in case of discharge gate.
        /// Configuration Config.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.HundredPercentOpenPosition))]
        public double HundredPercentOpenPosition { get; set; } = 1;

        /// <summary>
        /// Each private reference is persisted under the name of its public wrapper property
        /// through DataMember Name, and the wrapper reads and writes the reference's Instance.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = nameof(GatePositionTimeSeries))]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.GatePositionTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.GatePosition)]
        private ScalarTimeSeriesReference GatePositionTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);

        /// <summary>
        /// This is the only reference marked as a required entity reference, and the constructor
        /// fills it, so a new gate always has a computed percentage series.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = nameof(ComputedGatePercentPositionTimeSeries))]
        [RequiredEntityReference]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ComputedOpeningGatePercentPositionTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Percent)]
        private ScalarTimeSeriesReference ComputedGatePercentPositionTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);

        /// <summary>
        /// When this series is set, it replaces the computed percentage series for display, and the
        /// computed one is disabled during dependency setup.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = nameof(OptionalGatePercentPositionTimeSeries))]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.GateOptionalOpeningPercentageTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Percent)]
        private ScalarTimeSeriesReference OptionalGatePercentPositionTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);

        [ConfigurationPersistable]
        [DataMember(Name = nameof(FlowTimeSeries))]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.FlowTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        private ScalarTimeSeriesReference FlowTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);

        [ConfigurationPersistable]
        [DataMember(Name = nameof(OpenedLimitSwitchTimeSeries))]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.OpenedLimitSwitchTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Boolean)]
        private ScalarTimeSeriesReference OpenedLimitSwitchTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);

        [ConfigurationPersistable]
        [DataMember(Name = nameof(ClosedLimitSwitchTimeSeries))]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ClosedLimitSwitchTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Boolean)]
        private ScalarTimeSeriesReference ClosedLimitSwitchTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);

        /// <summary>
        /// Unlike most references here, the two measured height references use the parameterless
        /// constructor.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = nameof(DownstreamHeightTimeSeries))]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.DownstreamHeightTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.WaterColumnHeight)]
        private ScalarTimeSeriesReference DownstreamHeightTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference();

        [ConfigurationPersistable]
        [DataMember(Name = nameof(UpstreamHeightTimeSeries))]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.UpstreamHeightTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.WaterColumnHeight)]
        private ScalarTimeSeriesReference UpstreamHeightTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference();

        /// <summary>
        /// Persisted under the BackupPositions name and exposed read-only through the
        /// BackupPositions property.
        /// </summary>
        [DataMember(Name = nameof(BackupPositions))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.BackupPositions))]
        private EntityCollection<GateBackupPosition> BackupPositionsCollection { get; set; } = new EntityCollection<GateBackupPosition>();

        /// <summary>
        /// Low invert elevation
        /// Configuration Config
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.InvertElevation))]
        [SerializationStandardQuantity(StandardQuantities.GatePosition)]
        public double LowInvert { get; set; }

        /// <summary>
        ///     0% Open Position
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ZeroPercentOpenPosition))]
        public double ZeroPercentOpenPosition { get; set; }

        /// <summary>
        /// Chute Height for spillway
        /// 0 for submerged orifice
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.OrificeHeight))]
        [SerializationStandardQuantity(StandardQuantities.GatePosition)]
        public double OrificeHeight { get; set; }

        /// <summary>
        /// Valeur du temps entre l'instant émis par la télésurveillance et la dernière valeur
        /// pour laquelle l'écran graphique doit afficher des dessins de barrage qui s'ouvrent et se ferment en fonction des débits
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ProlongationPeriodForAnimation))]
        public TimeSpan ProlongationPeriod { get; set; }

        /// <summary>
        /// Valeur du temps entre l'instant déterminé par l'heure de fin de simulation et la dernière valeur pour laquelle l'écran graphique doit afficher des dessins de barrage
        /// qui s'ouvrent et se ferment en fonction des débits simulés
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModelProlongationPeriodForAnimation))]
        public TimeSpan ModelProlongationPeriod { get; set; }

        /// <summary>
        /// Gate opening direction.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.OpeningDirection))]
        public OpeningDirectionEnum OpeningDirection { get; set; }

        /// <summary>
        /// This series is only a selection between the optional and the computed percentage series,
        /// made in OnInitializeSimulation. It stays null until that runs, and it is what the charts
        /// and the recent-data check read.
        /// </summary>
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.GatePercentPositionTimeSeries))]
        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries GatePercentPositionTimeSeries { get; internal set; }

        /// <summary>
        /// The public series properties are thin pass-throughs to their persisted references, so
        /// assigning one changes what gets serialized.
        /// </summary>
        public ScalarTimeSeries GatePositionTimeSeries
        {
            get => GatePositionTimeSeriesReference.Instance;
            set => GatePositionTimeSeriesReference.Instance = value;
        }

        [HideTimeSeriesInHierarchy]
        public ScalarTimeSeries ComputedGatePercentPositionTimeSeries
        {
            get => ComputedGatePercentPositionTimeSeriesReference.Instance;
            set => ComputedGatePercentPositionTimeSeriesReference.Instance = value;
        }

        [HideTimeSeriesInHierarchy]
        public ScalarTimeSeries OptionalGatePercentPositionTimeSeries
        {
            get => OptionalGatePercentPositionTimeSeriesReference.Instance;
            set => OptionalGatePercentPositionTimeSeriesReference.Instance = value;
        }

        public ScalarTimeSeries FlowTimeSeries
        {
            get => FlowTimeSeriesReference.Instance;
            set => FlowTimeSeriesReference.Instance = value;
        }

        public ScalarTimeSeries OpenedLimitSwitchTimeSeries
        {
            get => OpenedLimitSwitchTimeSeriesReference.Instance;
            set => OpenedLimitSwitchTimeSeriesReference.Instance = value;
        }

        public ScalarTimeSeries ClosedLimitSwitchTimeSeries
        {
            get => ClosedLimitSwitchTimeSeriesReference.Instance;
            set => ClosedLimitSwitchTimeSeriesReference.Instance = value;
        }

        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries DownstreamHeightTimeSeries
        {
            get => DownstreamHeightTimeSeriesReference.Instance;
            set => DownstreamHeightTimeSeriesReference.Instance = value;
        }

        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries UpstreamHeightTimeSeries
        {
            get => UpstreamHeightTimeSeriesReference.Instance;
            set => UpstreamHeightTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Gives callers the list held by the persisted backup-position collection rather than a
        /// separate copy built here.
        /// </summary>
        public IList<GateBackupPosition> BackupPositions => BackupPositionsCollection.Collection;

        [DataMember(Name = nameof(ModeledFlowTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModeledFlowTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        private ScalarTimeSeriesReference ModeledFlowTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);

        [DataMember(Name = nameof(ModeledOpeningPercentageTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModeledOpeningPercentageTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Percent)]
        private ScalarTimeSeriesReference ModeledOpeningPercentageTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);

        [DataMember(Name = nameof(ModeledGatePositionTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModeledGatePositionTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.GatePosition)]
        private ScalarTimeSeriesReference ModeledGatePositionTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);

        [DataMember(Name = nameof(ModeledUpstreamHeightTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModeledUpstreamHeightTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.WaterColumnHeight)]
        private ScalarTimeSeriesReference ModeledUpstreamHeightTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);

        [DataMember(Name = nameof(ModeledDownstreamHeightTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModeledDownstreamHeightTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.WaterColumnHeight)]
        private ScalarTimeSeriesReference ModeledDownstreamHeightTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);

        public ScalarTimeSeries ModeledGatePositionTimeSeries
        {
            get => ModeledGatePositionTimeSeriesReference.Instance;
            set => ModeledGatePositionTimeSeriesReference.Instance = value;
        }
        public ScalarTimeSeries ModeledFlowTimeSeries
        {
            get => ModeledFlowTimeSeriesReference.Instance;
            set => ModeledFlowTimeSeriesReference.Instance = value;
        }

        public ScalarTimeSeries ModeledOpeningPercentageTimeSeries
        {
            get => ModeledOpeningPercentageTimeSeriesReference.Instance;
            set => ModeledOpeningPercentageTimeSeriesReference.Instance = value;
        }

        public ScalarTimeSeries ModeledUpstreamHeightTimeSeries
        {
            get => ModeledUpstreamHeightTimeSeriesReference.Instance;
            set => ModeledUpstreamHeightTimeSeriesReference.Instance = value;
        }

        public ScalarTimeSeries ModeledDownstreamHeightTimeSeries
        {
            get => ModeledDownstreamHeightTimeSeriesReference.Instance;
            set => ModeledDownstreamHeightTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// True only when a position series exists, it has a quantity, and that quantity reports
        /// IsInMeterNgf. A missing series or quantity yields false, and the position is then
        /// treated as relative.
        /// </summary>
        public bool HasAbsoluteGatePosition => GatePositionTimeSeries?.Quantity?.IsInMeterNgf() ?? false;

        #endregion Properties

        #region Instant Display

        /// <summary>
        /// When no display validity is configured, data always counts as recent. Otherwise only the
        /// displayed percentage series is checked.
        /// </summary>
        public override bool HasRecentData(DateTime time) => InstantDisplayValidity == null || InstantDisplayValidity.HasRecentData(time, new[] { GatePercentPositionTimeSeries });

        #endregion Instant Display

        #region Series building

        /// <summary>
        /// Groups are added to the chart in call order, so this order sets their layout. The rain
        /// group appears only when a rain area is an ancestor, and the model, switch and flow
        /// groups skip themselves when their series are absent.
        /// </summary>
        public void BuildGateSection(ClientCompositionContext context, Chart chart)
        {
            BuildRainInformationChart(context, chart);
            BuildOpeningPercentageChart(chart);
            BuildModelChart(chart);
            BuildOpenCloseSwitchChart(chart);
            BuildFlowChart(chart);
            BuildAvailabilityChart(chart);
        }

        #endregion Series building

        #region Functions

        /// <summary>
        /// Returns the opening as a fraction clamped to the range 0 to 1.
        /// </summary>
        public double ComputeOpeningPercentage(double position)
        {
            // The span is negative for downward-opening gates. Example with zero at 5 and hundred
            // at 2, absolute position 3.5: (3.5 - 5) / -3 = 0.5.
            var divider = (HundredPercentOpenPosition - ZeroPercentOpenPosition);
            // Equal zero and hundred positions would divide by zero, so the gate reads as closed
            // instead.
            if (divider == 0)
            {
                return 0;
            }

            // An absolute position is measured from the zero position. Example: zero 2, hundred 5,
            // position 3.5 gives 1.5 / 3 = 0.5. A relative position is divided directly, so 1.5
            // with the same span also gives 0.5.
            var openingPercentage = HasAbsoluteGatePosition
                ? (position - ZeroPercentOpenPosition) / divider
                : position / divider;
            // Positions beyond the closed end clamp to 0.
            if (openingPercentage < 0)
            {
                return 0;
            }

            // Positions beyond the open end clamp to 1. Example: 6 with zero 2 and hundred 5 gives
            // 4/3, which returns 1.
            return openingPercentage > 1 ? 1 : openingPercentage;
        }

        /// <summary>
        /// Acts as the instant compute method of the computed percentage series. Limit switches win
        /// over the position reading, and the result is either a raw sample or a missing sample at
        /// the requested time.
        /// </summary>
        internal DataSample<double> ComputeGatePositionPercentage(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
        {
            // Each lookup may return null when its series has no usable sample at this time. The
            // null-conditional reads below turn that into "no position" or "switch not active".
            var positionDataSample = dataSamples.GetNonMissingOrNull(GatePositionTimeSeries, time);
            var isOpenDataSample = dataSamples.GetNonMissingOrNull(OpenedLimitSwitchTimeSeries, time);
            var isClosedDataSample = dataSamples.GetNonMissingOrNull(ClosedLimitSwitchTimeSeries, time);

            var position = positionDataSample?.Value;
            // A switch counts as active only when its value is exactly 1. Any other value, or no
            // sample, counts as inactive.
            var isOpen = isOpenDataSample?.Value == 1;
            var isClosed = isClosedDataSample?.Value == 1;
            double? openingPercentage = null;

            // Only the open switch is active: fully open, 1.
            if (isOpen && !isClosed)
            {
                openingPercentage = 1;
            }
            else if (isClosed && !isOpen)
            {
                openingPercentage = 0;
            }
            else if (isClosed)
            {
                openingPercentage = null;
            }
            else if (position != null)
            {
                openingPercentage = ComputeOpeningPercentage(position.Value);
            }

            // Validity and quality are merged from all three input samples, including those that
            // played no part in the chosen case.
            return openingPercentage.HasValue
                ? InfluxDataSampleHelper.CreateRaw(time, openingPercentage.Value, ComputeMethodHelper.GetMergedValidity(isOpenDataSample, isClosedDataSample, positionDataSample),
                    ComputeMethodHelper.ComputeDefaultDataSampleQualityMethod(isOpenDataSample, isClosedDataSample, positionDataSample))
                : InfluxDataSampleHelper.CreateMissing<double>(time);
        }

        #endregion Functions

        #region Overrides

        /// <summary>
        /// The base runs first, then the series are renamed, and only then is the displayed
        /// percentage series chosen and its formatters registered.
        /// </summary>
        protected override void OnInitializeSimulation(SimulationInitializationContext context)
        {
            base.OnInitializeSimulation(context);

            // A missing settings singleton leaves the null-conditional checks false, so opening
            // percentages are used.
            var settings = context.EntityStore.GetSingleton<GuiSettings>();
            ChangeLocalizationBasedOnSettings(context, settings);

            // The optional series takes precedence, matching the dependency setup that disables
            // the computed series when the optional one exists.
            GatePercentPositionTimeSeries = OptionalGatePercentPositionTimeSeries ?? ComputedGatePercentPositionTimeSeries;
            var formatterRegistrationService = context.ServiceProvider.GetService<IFormatterRegistrationService>();
            // Registering a formatter for both the displayed and the modeled percentage keeps
            // measured and model curves in the same convention.
            if (settings?.DisplayAsClosingPercentage == true)
            {
                // The same 1 - value function is passed for both directions because it is its own
                // inverse: 0.3 maps to 0.7 and back to 0.3.
                formatterRegistrationService.Register(GatePercentPositionTimeSeries, TransformValue, TransformValue);
                formatterRegistrationService.Register(ModeledOpeningPercentageTimeSeries, TransformValue, TransformValue);
            }
            else
            {
                // Identity formatters are registered even when no conversion is needed, so both
                // series always have a formatter entry.
                formatterRegistrationService.Register(GatePercentPositionTimeSeries, value => value, value => value);
                formatterRegistrationService.Register(ModeledOpeningPercentageTimeSeries, value => value, value => value);
            }
        }

        /// <summary>
        /// Builds the detail page: the gate widget and main chart go into the general section, then
        /// a discharge section is added for a linked weir.
        /// </summary>
        protected override void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
        {
            base.PopulateClientEntityDetails(context, details);

            // Reuses the section with id 1 if the base created it. Otherwise it creates one with
            // that id so the widget lands in the general tab.
            var controllerSection = details.Sections.FirstOrDefault(x => x.Id == 1);
            if (controllerSection == null)
            {
                // Section generale
                controllerSection = details.CreateNewSection(ClientResourcesUI.GeneralPropertiesTabName, id: 1);
            }

            var stackPanel = AddGateWidgetContent(controllerSection);
            // The main chart lives in the fill panel returned by AddGateWidgetContent, next to the
            // gate widget.
            details.MainChart = stackPanel.CreateChart();
            BuildGateSection(context, details.MainChart);

            // add weir sections
            var weir = context.HierarchyService.GetFirstDescendantUsingDefaultHierarchyAndRightsFilter<Weir>(Id).SingleOrDefault(p => p.FlowTimeSeries != null);
            // Only descendant weirs with a flow series are considered. LINQ SingleOrDefault throws
            // if more than one matches, which lines up with the configuration check that rejects
            // more than one linked weir.
            BuildWeirSection(weir, details);
        }

        /// <summary>
        /// Validation asks the context to check two groups of references. The first group is
        /// out-of-order and fault. The second is the four inputs a percentage can come from: the
        /// optional series, the position and the two limit switches.
        /// </summary>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            context.CheckIfOneEntityReferenceIsNotNull(this, OutOfOrderTimeSeriesReference, FaultTimeSeriesReference);
            context.CheckIfOneEntityReferenceIsNotNull(this, OptionalGatePercentPositionTimeSeriesReference, GatePositionTimeSeriesReference, OpenedLimitSwitchTimeSeriesReference, ClosedLimitSwitchTimeSeriesReference);

            // An upward gate must not have its hundred position below zero, and a downward gate
            // must not have it above. Equal positions pass here but make ComputeOpeningPercentage
            // return 0.
            if ((OpeningDirection == OpeningDirectionEnum.Upwards && HundredPercentOpenPosition < ZeroPercentOpenPosition) ||
                (OpeningDirection == OpeningDirectionEnum.Downwards && HundredPercentOpenPosition > ZeroPercentOpenPosition))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.TimeSeriesError, EntitiesResources.ErrorPercentPosition));
            }
        }

        /// <summary>
        /// Checks done against a whole configuration version, which can see other entities through
        /// the entity store.
        /// </summary>
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);

            // A null descendant result compares as false, so no error is added. Only a count of
            // two or more linked weirs is an error.
            if (context.EntityStore.FindDescendant<Weir>(this)?.Count() > 1)
            {
                var errorMsg = StringHelper.FormatCurrentCulture(EntitiesResources.MultipleLinkedWeirsErrorMessage, Name);
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.ObjectError, errorMsg));
            }
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            // These three series are registered as dependencies whatever the percentage source is.
            dependencies.RegisterNonNullTimeSeries(AvailabilityTimeSeries, OutOfOrderTimeSeries, FaultTimeSeries);

            // Without an optional series, the computed series relies on the position and switch
            // series, and the dependency call names this as register-or-disable.
            if (OptionalGatePercentPositionTimeSeries == null)
            {
                dependencies.RegisterNonNullTimeSeriesOrDisable(ComputedGatePercentPositionTimeSeries, GatePositionTimeSeries, OpenedLimitSwitchTimeSeries, ClosedLimitSwitchTimeSeries);
            }
            else
            {
                // An optional series replaces the computed one, so the computed series is switched
                // off rather than evaluated.
                ComputedGatePercentPositionTimeSeries.IsDisabled = true;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Adds a small rain intensity group only when the default hierarchy has a rain area above
        /// this gate.
        /// </summary>
        private void BuildRainInformationChart(ClientCompositionContext context, Chart chart)
        {
            var rainArea = context.HierarchyService.GetFirstAncestorUsingDefaultHierarchy<RainArea>(this);
            if (rainArea == null)
            {
                return;
            }

            // The group's own vertical axes are cleared before the rain is placed on a secondary
            // axis.
            var group = chart.CreateGroup().SetSmallHeight();
            group.VerticalAxis.Clear();
            chart.AddRainInSecondaryAxis(rainArea, RainIndicatorPeriod.Intensity, group);
        }

        /// <summary>
        /// The caller passes a weir whose flow series is non-null, so the flow group is always
        /// filled. The overflow group is added only when the weir has overflow data.
        /// </summary>
        private void BuildWeirSection(Weir weir, EntityDetails details)
        {
            if (weir == null)
            {
                return;
            }

            var chart = details.CreateNewSection(EntitiesResources.Discharge).CreateChart();
            if (weir.OverflowTimeSeries != null)
            {
                chart.CreateGroup(EntitiesResources.OverflowInformationChartGroupName).AddTimeSeries(weir.OverflowTimeSeries);
            }

            chart.CreateGroup().AddTimeSeries(weir.FlowTimeSeries);
        }

        /// <summary>
        /// The fault, out-of-order and availability series share one group, each drawn as a step
        /// area.
        /// </summary>
        private void BuildAvailabilityChart(Chart chart)
        {
            chart.CreateGroup(EntitiesResources.DefaultAndAvailabilityChartGroupName)
                .AddTimeSeries(FaultTimeSeries, dataStyle: ChartDataStyleType.Measure, chartSerieType: ChartSerieType.StepArea)
                .AddTimeSeries(OutOfOrderTimeSeries, dataStyle: ChartDataStyleType.Measure, chartSerieType: ChartSerieType.StepArea)
                .AddTimeSeries(AvailabilityTimeSeries, dataStyle: ChartDataStyleType.Measure, chartSerieType: ChartSerieType.StepArea);
        }

        /// <summary>
        /// Each modeled series is added twice, once in model style and once in forecast style,
        /// alongside its measured counterpart.
        /// </summary>
        private void BuildModelChart(Chart chart)
        {
            // The group is skipped only when all five of these series are null. If any one exists,
            // the group is created.
            if (DownstreamHeightTimeSeries == null && UpstreamHeightTimeSeries == null && ModeledDownstreamHeightTimeSeries == null && ModeledUpstreamHeightTimeSeries == null && GatePositionTimeSeries == null)
            {
                return;
            }

            chart.CreateGroup()
                .AddTimeSeries(UpstreamHeightTimeSeries, seriesName: EntitiesResources.UpstreamHeightTimeSeries)
                .AddTimeSeries(ModeledUpstreamHeightTimeSeries, dataStyle: ChartDataStyleType.Model)
                .AddTimeSeries(ModeledUpstreamHeightTimeSeries, dataStyle: ChartDataStyleType.Forecast)

                .AddTimeSeries(DownstreamHeightTimeSeries, seriesName: EntitiesResources.DownstreamHeightTimeSeries)
                .AddTimeSeries(ModeledDownstreamHeightTimeSeries, dataStyle: ChartDataStyleType.Model)
                .AddTimeSeries(ModeledDownstreamHeightTimeSeries, dataStyle: ChartDataStyleType.Forecast)

                .AddTimeSeries(GatePositionTimeSeries)
                .AddTimeSeries(ModeledGatePositionTimeSeries, dataStyle: ChartDataStyleType.Model)
                .AddTimeSeries(ModeledGatePositionTimeSeries, dataStyle: ChartDataStyleType.Forecast);
        }

        /// <summary>
        /// Skipped only when both the measured and the modeled flow are null.
        /// </summary>
        private void BuildFlowChart(Chart chart)
        {
            if (FlowTimeSeries == null && ModeledFlowTimeSeries == null)
            {
                return;
            }

            chart.CreateGroup()
                .AddTimeSeries(FlowTimeSeries)
                .AddTimeSeries(ModeledFlowTimeSeries, dataStyle: ChartDataStyleType.Model)
                .AddTimeSeries(ModeledFlowTimeSeries, dataStyle: ChartDataStyleType.Forecast);
        }

        /// <summary>
        /// Skipped only when both limit-switch series are null.
        /// </summary>
        private void BuildOpenCloseSwitchChart(Chart chart)
        {
            if (OpenedLimitSwitchTimeSeries == null && ClosedLimitSwitchTimeSeries == null)
            {
                return;
            }

            chart.CreateGroup(EntitiesResources.LimitSwitchChartGroupName)
                .AddTimeSeries(OpenedLimitSwitchTimeSeries)
                .AddTimeSeries(ClosedLimitSwitchTimeSeries);
        }

        /// <summary>
        /// Always added, and it reads the percentage series chosen during simulation
        /// initialization.
        /// </summary>
        private void BuildOpeningPercentageChart(Chart chart)
        {
            chart.CreateGroup()
                .SetSmallHeight()
                .AddTimeSeries(GatePercentPositionTimeSeries)
                .AddTimeSeries(ModeledOpeningPercentageTimeSeries, dataStyle: ChartDataStyleType.Model)
                .AddTimeSeries(ModeledOpeningPercentageTimeSeries, dataStyle: ChartDataStyleType.Forecast);
        }

        /// <summary>
        /// Lays out a horizontal, non-scrolling stack. A fixed small panel holds the gate widget
        /// bound to this entity's Id, and the medium fill panel is returned to hold the main chart.
        /// </summary>
        private StackPanelWidget AddGateWidgetContent(EntityDetailsSection controllerSection)
        {
            var stackPanel = controllerSection.CreateStackPanel().WithHorizontalDirection().WithScroll(false);

            var simpleController = stackPanel.AddPanel(WidgetDisplayConfigurationSize.FixedSmall).CreateGateWidget();
            simpleController.EntityId = Id;

            var chartPanel = stackPanel.AddPanel(WidgetDisplayConfigurationSize.Medium).WithFill();
            return chartPanel;
        }
        
        /// <summary>
        /// Transform close percentage to open percentage.
        /// </summary>
        private double TransformValue(double value)
        {
            // Converts between an opening and a closing fraction. Example: 0.25 open is shown as
            // 0.75 closed.
            return 1 - value;
        }

        /// <summary>
        /// Change time series name based on close/open opening percentage display settings.
        /// </summary>
        private void ChangeLocalizationBasedOnSettings(SimulationInitializationContext context, GuiSettings settings)
        {
            // Renaming happens only for closing display. Otherwise the series keep their existing
            // names.
            if (settings?.DisplayAsClosingPercentage == true)
            {
                // The culture comes from the first accepted language in the web app settings, and
                // falls back to the current culture when that list is empty or null.
                WebAppSettings webAppSettings = context.EntityStore.TryGetService<Microsoft.Extensions.Options.IOptions<WebAppSettings>>().Value;
                var acceptedLanguages = webAppSettings.VisualSettings.AcceptedLanguages;
                var defaultCulture = acceptedLanguages != null && acceptedLanguages.Length != 0
                    ? acceptedLanguages[0]
                    : CultureInfo.CurrentCulture.Name;

                // The resource strings below are read inside this culture scope, so the new names
                // are resolved in the chosen language.
                using (new ThreadCulture(defaultCulture, defaultCulture))
                {
                    // Each series is renamed only if it exists, because the optional and modeled
                    // percentage series can be unset.
                    if (OptionalGatePercentPositionTimeSeries != null)
                    {
                        OptionalGatePercentPositionTimeSeries.Name = EntitiesResources.GateOptionalClosingPercentageTimeSeries;
                    }

                    if (ComputedGatePercentPositionTimeSeries != null)
                    {
                        ComputedGatePercentPositionTimeSeries.Name = EntitiesResources.ComputedClosingGatePercentPositionTimeSeries;
                    }

                    if (ModeledOpeningPercentageTimeSeries != null)
                    {
                        ModeledOpeningPercentageTimeSeries.Name = EntitiesResources.ModeledClosingPercentageTimeSeries;
                    }
                }
            }
        }
        #endregion
    }
}
