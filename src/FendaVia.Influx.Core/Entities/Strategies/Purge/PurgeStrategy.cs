using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.Containers.DataContainerCriteria;
using FendaVia.Influx.Simulation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx
{
    /// <summary>
    /// Represents a a purge strategy for acquired, computed or model data.
    /// </summary>
    [DataContract(Name = "PurgeStrategy", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "Purge")]
    public sealed class PurgeStrategy : InfluxSettingsEntity, IScheduledTaskOptions
    {
        /// <summary>
        /// Represents the default purge strategy
        /// </summary>
        public PurgeStrategy()
        {
            PerformanceTimeSeriesReference = new ScalarTimeSeriesReference(true);
            PerformanceTimeSeriesReference.CreatePerformanceTimeSeries(null);

            InfluxScheduler = new InfluxSchedulerConfiguration();

            HistoricDataRetentionDuration = TimeSpan.FromDays(30);

            AcquiredScalarData = new PurgeStrategyItem
            {
                EnableObservedPurge = false, // AcquiredScalarData is huge, don't purge hindcast
                ObservedRetention = TimeSpan.FromDays(365 * 10),
                EnableForecastPurge = false, // A forecast on the acquired data should not exist, so nothing to purge
                ForecastRetention = TimeSpan.FromDays(365 * 10),
            };
            AcquiredSpatialData = new PurgeStrategyItem
            {
                EnableObservedPurge = true,
                ObservedRetention = TimeSpan.FromDays(365),
                EnableForecastPurge = true,
                ForecastRetention = TimeSpan.FromDays(60),
            };
            ComputedScalarData = new PurgeStrategyItem
            {
                EnableObservedPurge = false, // Computed scalar data is usually small enough not to be purged
                ObservedRetention = TimeSpan.FromDays(365 * 10),
                EnableForecastPurge = true,
                ForecastRetention = TimeSpan.FromDays(60),
            };
            ComputedSpatialData = new PurgeStrategyItem
            {
                EnableObservedPurge = true,
                ObservedRetention = TimeSpan.FromDays(90),
                EnableForecastPurge = true,
                ForecastRetention = TimeSpan.FromDays(30),
            };
            ModelScalarData = new PurgeStrategyItem
            {
                EnableObservedPurge = false,
                EnableForecastPurge = true,
                ObservedRetention = TimeSpan.FromDays(365 * 10),
                ForecastRetention = TimeSpan.FromDays(60),
            };
            ModelSpatialData = new PurgeStrategyItem
            {
                EnableObservedPurge = true,
                ObservedRetention = TimeSpan.FromDays(90),
                EnableForecastPurge = true,
                ForecastRetention = TimeSpan.FromDays(30),
            };

            CustomPurgeStrategies = new Collection<PurgeCustomStrategyChild>();
            TimeSeriesWhitelistCollection = new EntityCollection<Em2s.TimeSeries.TimeSeriesBase>();
        }

        bool IScheduledTaskOptions.RunImmediatelyAfterStartup => false;

        /// <summary>
        /// Gets or sets the determination of the loggin process scheduler allowing temporisation, periodicity, etc
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "Scheduler")]
        [Required]
        public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

        /// <summary>
        /// Gets or sets the duration during which time series data are kept in live
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "HistoricDataRetentionDuration")]
        [Required]
        [PositiveTimeSpan(AllowZero = false)]
        public TimeSpan HistoricDataRetentionDuration { get; set; }

        /// <summary>
        /// Gets the collection of whitelisted <see cref="Em2s.TimeSeries.TimeSeriesBase"/> , such as containers or simulations.
        /// </summary>
        public IList<Em2s.TimeSeries.TimeSeriesBase> TimeSeriesWhitelist => TimeSeriesWhitelistCollection.Collection;

        [DataMember(Name = "TimeSeriesWhitelist")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "TimeSeriesWhitelist")]
        private EntityCollection<Em2s.TimeSeries.TimeSeriesBase> TimeSeriesWhitelistCollection { get; set; }

        /// <summary>
        /// Gets the purge process reference
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "PurgeStrategyAcquiredScalarData")]
        public PurgeStrategyItem AcquiredScalarData { get; set; }


        /// <summary>
        /// Gets the purge process reference
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "PurgeStrategyAcquiredSpatialData")]
        public PurgeStrategyItem AcquiredSpatialData { get; set; }


        /// <summary>
        /// Gets the purge process reference
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "PurgeStrategyComputedScalarData")]
        public PurgeStrategyItem ComputedScalarData { get; set; }

        /// <summary>
        /// Gets the purge process reference
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "PurgeStrategyComputedSpatialData")]
        public PurgeStrategyItem ComputedSpatialData { get; set; }


        /// <summary>
        /// Gets the purge process reference
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "PurgeStrategyModelSpatialData")]
        public PurgeStrategyItem ModelSpatialData { get; set; }

        /// <summary>
        /// Gets the purge process reference
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "PurgeStrategyModelScalarData")]
        public PurgeStrategyItem ModelScalarData { get; set; }

        /// <summary>
        /// Gets the purge process reference
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "PurgeStrategyCustomPurgeStrategies")]
        public Collection<PurgeCustomStrategyChild> CustomPurgeStrategies { get; set; }



        /// <summary>
        /// Gets or sets the performance time series where the execution time of this <see cref="PurgeStrategy"/> is stored
        /// </summary>
        public ScalarTimeSeries PerformanceTimeSeries
        {
            get => PerformanceTimeSeriesReference.Instance;
            set => PerformanceTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Gets the reference to the log time series
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = "PerformanceTimeSeries")]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "PerformanceTimeSeries")]
        private ScalarTimeSeriesReference PerformanceTimeSeriesReference { get; set; }

        /// <summary>
        /// Execute the purge action
        /// </summary>
        /// <param name="context">The context.</param>
        public void Execute(IInfluxTaskExecutionContext context)
        {
            // Create the purge task, at each run: simulations and offline containers made since the last run are kept too
            PurgeTask purgeTask;
            {
                IInfluxTimeSeriesDataContainerManager containerManager = context.ServiceProvider.GetService<IInfluxTimeSeriesDataContainerManager>();
                IEnumerable<Em2s.TimeSeries.TimeSeriesDataContainer> containers = context.ServiceProvider.GetService<IInfluxSimulationManager>().GetSimulations()
                    .Where(influxSimulation => influxSimulation.SimulationType == InfluxSimulationType.UserSimulation)
                    .Where(s => s is IReadOnlyInfluxSimulation { IsReadOnly: true })
                    .Select(s => s.TimeSeriesDataContainer);

                var container = new InfluxTimeSeriesDataContainerCriteria
                {
                    ContainersNames = new List<string> { "OfflineSimulation_" }
                };
                Em2s.TimeSeries.TimeSeriesDataContainer[] offlineContainers = containerManager.GetTimeSeriesDataContainersAsync(container).GetAwaiter().GetResult().ToArray();

                List<Em2s.TimeSeries.TimeSeriesDataContainer> allContainers = new List<Em2s.TimeSeries.TimeSeriesDataContainer>();
                allContainers.AddRange(offlineContainers);
                allContainers.AddRange(containers);

                purgeTask = new PurgeTask(this, allContainers, context.EntityStore);
            }

            using (PerformanceTimeSeriesScope performanceTimeSeriesScope = new PerformanceTimeSeriesScope(PerformanceTimeSeries))
            {
                purgeTask.Execute(context);
                // Save the performance time series
                performanceTimeSeriesScope.SaveExecutionTime();
            }

        }


        /// <summary>
        /// Raises <see cref="OnSaveInfluxEntity"/>.
        /// </summary>
        /// <param name="context">The <see cref="IInfluxEntitySaveChangesContext"/>.</param>
        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);

            PerformanceTimeSeriesReference.CreatePerformanceTimeSeries(Name);

            //Set purge strategy items if null
            if (AcquiredScalarData == null) AcquiredScalarData = new PurgeStrategyItem { ObservedRetention = TimeSpan.FromDays(365), ForecastRetention = TimeSpan.FromDays(365) };
            if (AcquiredSpatialData == null) AcquiredSpatialData = new PurgeStrategyItem { ObservedRetention = TimeSpan.FromDays(365), ForecastRetention = TimeSpan.FromDays(365) };
            if (ComputedScalarData == null) ComputedScalarData = new PurgeStrategyItem { ObservedRetention = TimeSpan.FromDays(365), ForecastRetention = TimeSpan.FromDays(60) };
            if (ComputedSpatialData == null) ComputedSpatialData = new PurgeStrategyItem { ObservedRetention = TimeSpan.FromDays(365), ForecastRetention = TimeSpan.FromDays(60) };
            if (ModelScalarData == null) ModelScalarData = new PurgeStrategyItem { ObservedRetention = TimeSpan.FromDays(365), ForecastRetention = TimeSpan.FromDays(60) };
            if (ModelSpatialData == null) ModelSpatialData = new PurgeStrategyItem { ObservedRetention = TimeSpan.FromDays(365), ForecastRetention = TimeSpan.FromDays(60) };

        }

        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);

            var processedModels = new List<Entities.Model>();
            foreach (PurgeCustomStrategyChild customPurgeStrategy in CustomPurgeStrategies)
            {
                foreach (Entities.Model model in customPurgeStrategy.ApplicableModels)
                {
                    if (processedModels.FirstOrDefault(x => x.Id == model.Id) != null)
                    {
                        context.AddError($"Model {model.Name} was added more than once in the Custom Purge Strategy!");
                    }
                    else
                    {
                        processedModels.Add(model);
                    }
                }
            }
        }
    }
}
