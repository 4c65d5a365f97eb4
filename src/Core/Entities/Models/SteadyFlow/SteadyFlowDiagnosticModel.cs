/*
 * Holds the settings and time series links for a steady-flow diagnostic, and starts its
 * computation. Each public ScalarTimeSeries property is a wrapper that reads and writes the
 * Instance of a private ScalarTimeSeriesReference. Those references, not the wrappers, carry the
 * data contract and persistence attributes. Flow and weather type are the two series returned by
 * GetTrackerDependencies. The constructor creates eight further series, and OnSaveInfluxEntity
 * recreates any of those eight that is null. Compute hands the whole model to a
 * SteadyFlowDiagnosticRun inside a performance timing scope, so the run reads its configuration
 * and series from this instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Entities.Models.HydraulicDiagnostic;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// SteadyFlowDiagnosticable represents a generic model that exposes steady flow diagnostic.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "SteadyFlow")]
    public class SteadyFlowDiagnosticModel : Model, IPeriodComputeModel
    {
        /// <summary>
        /// Defines the name of the ECP color scale.
        /// </summary>
        public const string DefaultEcpColorScaleName = "DefaultEcp";

        /// <summary>
        /// Defines the identifier of the ECP color scale.
        /// </summary>
        public const string DefaultEcpColorScaleIdentifier = "Ecp";

        /// <summary>
        /// Defines the name of the valid days ECP color scale.
        /// </summary>
        public const string ValidDaysEcpColorScaleName = "ValidDaysEcp";

        /// <summary>
        /// Initializes a new instance of the <see cref="SteadyFlowDiagnosticModel" /> class.
        /// </summary>
        public SteadyFlowDiagnosticModel()
        {
            // Enable starts as true. AttenuationCoefficient is not set here, so a new model keeps
            // the double default of 0.
            this.Enable = true;
            // The flow and weather type references use the parameterless constructor, unlike the
            // eight below, which pass true. These two are also the only series the constructor
            // does not create.
            this.FlowTimeSeriesReference = new ScalarTimeSeriesReference();
            this.WeatherTypeTimeSeriesReference = new ScalarTimeSeriesReference();
            this.MaxAllowedGap = TimeSpan.FromHours(1);
            // Every reference must exist before the series assignments further down. Each series
            // setter writes through Reference.Instance and would throw a NullReferenceException on
            // a null reference, so this block must stay above them.
            this.DryWeatherFlowTimeSeriesReference = new ScalarTimeSeriesReference(true);
            this.NightlyFlowTimeSeriesReference = new ScalarTimeSeriesReference(true);
            this.DryWeatherVolumeTimeSeriesReference = new ScalarTimeSeriesReference(true);
            this.SteadyVolumeTimeSeriesReference = new ScalarTimeSeriesReference(true);
            this.WasteWaterVolumeTimeSeriesReference = new ScalarTimeSeriesReference(true);
            this.RainVolumeTimeSeriesReference = new ScalarTimeSeriesReference(true);
            this.TotalVolumeTimeSeriesReference = new ScalarTimeSeriesReference(true);
            this.HourlyRainOverVolumeTimeSeriesReference = new ScalarTimeSeriesReference(true);
            // Flows starts with the bounds 0 and 5, which stay in force until the configuration
            // changes them.
            this.Flows = new ConfigurationConditionBetween()
            {
                Minimum = 0,
                Maximum = 5
            };

            // The window here runs from 2h to 4h, overriding the 4h to 6h that ComputationWindow's
            // constructor sets. ComputationWindow.Validate only requires each bound to be below 24
            // hours, so these values pass.
            this.MinFlowWindow = new ComputationWindow()
            {
                StartTime = TimeSpan.FromHours(2),
                EndTime = TimeSpan.FromHours(4)
            };

            // MaxHistory starts at 60 days, held as a TimeSpan like MaxAllowedGap.
            this.MaxHistory = TimeSpan.FromDays(60);

            // Occurences starts with the bounds 1 and 10.
            this.Occurences = new ConfigurationConditionBetween()
            {
                Minimum = 1,
                Maximum = 10
            };

            // Each output series gets a new ModelScalarDataSource and a localized name. The same
            // pairs are rebuilt in OnSaveInfluxEntity, so a change to a name or source here must
            // be mirrored there.
            this.SteadyVolumeTimeSeries = new ScalarTimeSeries
            {
                Source = new ModelScalarDataSource(),
                Name = EntitiesResources.AverageSteadyVolumeTimeSeries
            };

            this.DryWeatherFlowTimeSeries = new ScalarTimeSeries
            {
                Source = new ModelScalarDataSource(),
                Name = EntitiesResources.DryWeatherFlowTimeSeries
            };

            this.NightlyFlowTimeSeries = new ScalarTimeSeries
            {
                Source = new ModelScalarDataSource(),
                Name = EntitiesResources.NightlyFlowTimeSeries
            };

            this.DryWeatherVolumeTimeSeries = new ScalarTimeSeries
            {
                Source = new ModelScalarDataSource(),
                Name = EntitiesResources.AverageDryWeatherVolumeTimeSeries
            };

            this.WasteWaterVolumeTimeSeries = new ScalarTimeSeries
            {
                Source = new ModelScalarDataSource(),
                Name = EntitiesResources.WasteWaterVolumeTimeSeries
            };

            // The rain volume series takes its name from the OverloadRainVolumeTimeSeries
            // resource. That is the same key used as the display name of its reference, not a key
            // built from the property name.
            this.RainVolumeTimeSeries = new ScalarTimeSeries
            {
                Source = new ModelScalarDataSource(),
                Name = EntitiesResources.OverloadRainVolumeTimeSeries
            };

            this.TotalVolumeTimeSeries = new ScalarTimeSeries
            {
                Source = new ModelScalarDataSource(),
                Name = EntitiesResources.TotalVolumeTimeSeries
            };

            // Eight series are created in all, one for each reference built with true above.
            this.HourlyRainOverVolumeTimeSeries = new ScalarTimeSeries
            {
                Source = new ModelScalarDataSource(),
                Name = EntitiesResources.HourlyRainOverVolumeTimeSeries
            };
        }

        #region Configuration
        /// <summary>
        /// Gets or sets a value indicating whether the diagnostic is enabled.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Enable")]
        public bool Enable { get; set; }

        /// <summary>
        /// Maximum allowed gap of consecutive values of flow and weather type time series.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "MaxAllowedGap")]
        public TimeSpan MaxAllowedGap { get; set; }

        /// <summary>
        /// Attenuation coefficient: ponderation factor of diagnostic counters.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "AttenuationCoefficient")]
        public double AttenuationCoefficient { get; set; }

        /// <summary>
        /// Gets or sets the max history to compute on <see cref="SteadyFlowDiagnosticModel" />.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "MaxHistory")]
        public TimeSpan MaxHistory { get; set; }

        /// <summary>
        /// Gets or sets the occurences of the <see cref="SteadyFlowDiagnosticModel" />.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Occurences")]
        public ConfigurationConditionBetween Occurences { get; set; }

        /// <summary>
        /// Gets or sets the min and max limits of a flow representative of a sufficient significant sewage flow.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "FlowBounds")]
        public ConfigurationConditionBetween Flows { get; set; }

        /// <summary>
        /// Gets or sets the analysis period used to look for the minimal flow for a day.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "MinFlowWindow")]
        public ComputationWindow MinFlowWindow { get; set; }
        #endregion Configuration

        #region Properties

        /// <summary>
        /// Gets or sets the flow time series of the <see cref="SteadyFlowDiagnosticModel" />.
        /// </summary>
        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries FlowTimeSeries
        {
            // The getter returns whatever Instance the reference currently holds, including null.
            // The reference object itself must not be null, or this throws.
            get => this.FlowTimeSeriesReference.Instance;
            // Assigning replaces the Instance inside the existing reference object rather than
            // swapping in a new reference, so the persisted reference stays the same object.
            set => this.FlowTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Gets or sets the weather type time series of the <see cref="SteadyFlowDiagnosticModel" />.
        /// </summary>
        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries WeatherTypeTimeSeries
        {
            // The stored state for weather type lives only in WeatherTypeTimeSeriesReference; this
            // property keeps nothing of its own.
            get => this.WeatherTypeTimeSeriesReference.Instance;
            set => this.WeatherTypeTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Gets or sets the dry weather flow time series of the <see cref="SteadyFlowDiagnosticModel" />.
        /// </summary>
        public ScalarTimeSeries DryWeatherFlowTimeSeries
        {
            // Unlike flow and weather type, this and the following output wrappers carry no
            // ShowTimeSeriesInHierarchy attribute.
            get => this.DryWeatherFlowTimeSeriesReference.Instance;
            set => this.DryWeatherFlowTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Gets or sets the nightly flow time series of the <see cref="SteadyFlowDiagnosticModel" />.
        /// </summary>
        public ScalarTimeSeries NightlyFlowTimeSeries
        {
            get => this.NightlyFlowTimeSeriesReference.Instance;
            set => this.NightlyFlowTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Gets or sets the dry weather volume time series of the <see cref="SteadyFlowDiagnosticModel" />.
        /// </summary>
        public ScalarTimeSeries DryWeatherVolumeTimeSeries
        {
            get => this.DryWeatherVolumeTimeSeriesReference.Instance;
            set => this.DryWeatherVolumeTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Gets or sets the steady volume time series of the <see cref="SteadyFlowDiagnosticModel" />.
        /// </summary>
        public ScalarTimeSeries SteadyVolumeTimeSeries
        {
            get => this.SteadyVolumeTimeSeriesReference.Instance;
            set => this.SteadyVolumeTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Gets or sets the wasteWater volume time series of the <see cref="SteadyFlowDiagnosticModel"/>.
        /// </summary>
        public ScalarTimeSeries WasteWaterVolumeTimeSeries
        {
            get => this.WasteWaterVolumeTimeSeriesReference.Instance;
            set => this.WasteWaterVolumeTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Gets or sets the rain volume time series of the <see cref="SteadyFlowDiagnosticModel" />.
        /// </summary>
        public ScalarTimeSeries RainVolumeTimeSeries
        {
            get => this.RainVolumeTimeSeriesReference.Instance;
            set => this.RainVolumeTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Gets or sets the total volume time series of the <see cref="SteadyFlowDiagnosticModel" />.
        /// </summary>
        public ScalarTimeSeries TotalVolumeTimeSeries
        {
            get => this.TotalVolumeTimeSeriesReference.Instance;
            set => this.TotalVolumeTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Gets or sets the hourly rain volume over time series of the <see cref="SteadyFlowDiagnosticModel" />.
        /// </summary>
        public ScalarTimeSeries HourlyRainOverVolumeTimeSeries
        {
            get => this.HourlyRainOverVolumeTimeSeriesReference.Instance;
            set => this.HourlyRainOverVolumeTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// The serialized name is the public wrapper's name. The contract therefore exposes
        /// HourlyRainOverVolumeTimeSeries even though the member is this private reference, and
        /// renaming the wrapper changes the stored contract name.
        /// </summary>
        [DataMember(Name = nameof(HourlyRainOverVolumeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "HourlyRainOverVolumeTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        [RequiredEntityReference]
        private ScalarTimeSeriesReference HourlyRainOverVolumeTimeSeriesReference { get; set; }

        /// <summary>
        /// Marked with the Volume quantity like the other volume outputs. RequiredEntityReference
        /// appears on every reference in the class.
        /// </summary>
        [DataMember(Name = nameof(TotalVolumeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "TotalVolumeTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        [RequiredEntityReference]
        private ScalarTimeSeriesReference TotalVolumeTimeSeriesReference { get; set; }

        /// <summary>
        /// The display key is OverloadRainVolumeTimeSeries rather than the property name, matching
        /// the name given to this series in the constructor.
        /// </summary>
        [DataMember(Name = nameof(RainVolumeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "OverloadRainVolumeTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        [RequiredEntityReference]
        private ScalarTimeSeriesReference RainVolumeTimeSeriesReference { get; set; }

        [DataMember(Name = nameof(WasteWaterVolumeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "WasteWaterVolumeTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        [RequiredEntityReference]
        private ScalarTimeSeriesReference WasteWaterVolumeTimeSeriesReference { get; set; }

        /// <summary>
        /// The display key uses the Average prefix, as does the series name assigned in the
        /// constructor.
        /// </summary>
        [DataMember(Name = nameof(SteadyVolumeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "AverageSteadyVolumeTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        [RequiredEntityReference]
        private ScalarTimeSeriesReference SteadyVolumeTimeSeriesReference { get; set; }

        [DataMember(Name = nameof(DryWeatherVolumeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "AverageDryWeatherVolumeTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        [RequiredEntityReference]
        private ScalarTimeSeriesReference DryWeatherVolumeTimeSeriesReference { get; set; }

        /// <summary>
        /// The two flow outputs and the flow input carry the Flow quantity instead of Volume.
        /// </summary>
        [DataMember(Name = nameof(NightlyFlowTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "NightlyFlowTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        [RequiredEntityReference]
        private ScalarTimeSeriesReference NightlyFlowTimeSeriesReference { get; set; }

        [DataMember(Name = nameof(DryWeatherFlowTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "DryWeatherFlowTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        [RequiredEntityReference]
        private ScalarTimeSeriesReference DryWeatherFlowTimeSeriesReference { get; set; }

        /// <summary>
        /// This is the only reference without a StandardInfluxQuantity attribute, and its display
        /// key is WetWeatherTimeSeries.
        /// </summary>
        [DataMember(Name = nameof(WeatherTypeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "WetWeatherTimeSeries")]
        [RequiredEntityReference]
        private ScalarTimeSeriesReference WeatherTypeTimeSeriesReference { get; set; }

        /// <summary>
        /// Like the others, the flow input reference is serialized under its wrapper's name,
        /// FlowTimeSeries.
        /// </summary>
        [DataMember(Name = nameof(FlowTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "FlowTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        [RequiredEntityReference]
        private ScalarTimeSeriesReference FlowTimeSeriesReference { get; set; }
        #endregion

        /// <inheritdoc />
        public ScalarTimeSeries[] GetTrackerDependencies() => new[] { this.WeatherTypeTimeSeries, this.FlowTimeSeries };

        /// <inheritdoc />
        public void Compute(InfluxPeriodInterval computationInterval, IInfluxTaskExecutionContext context, TaskProgress task)
        {
            // Declared with using, so the scope is disposed when Compute exits, whether it returns
            // normally or by an exception.
            using var scope = new PerformanceTimeSeriesScope(this.PerformanceTimeSeries);
            // Each call creates a new run and a new SteadyFlowMetricsValidator, so no run state
            // carries over between intervals. The cancellation token and the dispatcher factory
            // come from the execution context.
            SteadyFlowDiagnosticRun run = new SteadyFlowDiagnosticRun(this, context.CancellationToken, new SteadyFlowMetricsValidator(), context.ComputeDispatcherFactory);
            // The run receives only the interval. Everything else it needs comes from the model
            // passed to its constructor.
            run.Compute(computationInterval);

            // Reached only when run.Compute returns. If it throws, SaveExecutionTime is not
            // called, though the scope is still disposed.
            scope.SaveExecutionTime();
        }

        /// <summary>
        /// Gets the output time series of the <see cref="SteadyFlowDiagnosticModel" />.
        /// </summary>
        /// <param name="entityStore">Represents the <see cref="IExecutionEntityStore" />.</param>
        /// <returns>A <see cref="IReadOnlyList{ITimeSeriesBase}" /> object holding the output time series.</returns>
        public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore)
        {
            // entityStore is not read, and every call returns a new, empty list.
            return new List<ITimeSeriesBase>();
        }

        /// <inheritdoc />
        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            // The base save logic runs first, before any missing output series are filled in
            // below.
            base.OnSaveInfluxEntity(context);

            // Any of the eight output series that is null is recreated with a fresh
            // ModelScalarDataSource and the localized name the constructor uses. For example, if
            // only TotalVolumeTimeSeries was cleared, only that one is replaced and the other
            // seven keep their current series.
            if (this.HourlyRainOverVolumeTimeSeries == null)
            {
                // The assignment goes through the wrapper, so it sets Instance on the existing
                // reference. A null reference would throw here, as it would in the null check
                // above.
                this.HourlyRainOverVolumeTimeSeries = new ScalarTimeSeries
                {
                    Source = new ModelScalarDataSource(),
                    Name = EntitiesResources.HourlyRainOverVolumeTimeSeries
                };
            }

            if (this.TotalVolumeTimeSeries == null)
            {
                this.TotalVolumeTimeSeries = new ScalarTimeSeries
                {
                    Source = new ModelScalarDataSource(),
                    Name = EntitiesResources.TotalVolumeTimeSeries
                };
            }

            // These checks run in a different order from the constructor. That does not matter,
            // since each check reads and writes only its own reference.
            if (this.SteadyVolumeTimeSeries == null)
            {
                this.SteadyVolumeTimeSeries = new ScalarTimeSeries
                {
                    Source = new ModelScalarDataSource(),
                    Name = EntitiesResources.AverageSteadyVolumeTimeSeries
                };
            }

            if (this.RainVolumeTimeSeries == null)
            {
                this.RainVolumeTimeSeries = new ScalarTimeSeries
                {
                    Source = new ModelScalarDataSource(),
                    Name = EntitiesResources.OverloadRainVolumeTimeSeries
                };
            }

            if (this.WasteWaterVolumeTimeSeries == null)
            {
                this.WasteWaterVolumeTimeSeries = new ScalarTimeSeries
                {
                    Source = new ModelScalarDataSource(),
                    Name = EntitiesResources.WasteWaterVolumeTimeSeries
                };
            }

            if (this.DryWeatherFlowTimeSeries == null)
            {
                this.DryWeatherFlowTimeSeries = new ScalarTimeSeries
                {
                    Source = new ModelScalarDataSource(),
                    Name = EntitiesResources.DryWeatherFlowTimeSeries
                };
            }

            // FlowTimeSeries and WeatherTypeTimeSeries are not among the checked series, so a null
            // input stays null after saving.
            if (this.NightlyFlowTimeSeries == null)
            {
                this.NightlyFlowTimeSeries = new ScalarTimeSeries
                {
                    Source = new ModelScalarDataSource(),
                    Name = EntitiesResources.NightlyFlowTimeSeries
                };
            }

            // This is the last of the eight checks, one for each reference constructed with true.
            if (this.DryWeatherVolumeTimeSeries == null)
            {
                this.DryWeatherVolumeTimeSeries = new ScalarTimeSeries
                {
                    Source = new ModelScalarDataSource(),
                    Name = EntitiesResources.AverageDryWeatherVolumeTimeSeries
                };
            }
        }
    }
}
