using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Configuration.Options;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities.Models
{
    [DataContract(Namespace = InfluxDataContext.InfluxDataContextVersion1_0_0, Name = "RunConfigurationBase")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RunConfigurationBase))]
    public abstract class RunConfigurationBase : InfluxEntity, IModelWithOutputSeries
    {
        protected RunConfigurationBase()
            : base()
        {
            this.InfluxScheduler = new InfluxSchedulerConfiguration { Period = new PeriodSpan(5, PeriodSpanUnit.Minute) };
            this.Hindcast = TimeSpan.FromMinutes(10);
            this.Timeout = TimeSpan.FromMinutes(5);
            this.RunHistoryToKeep = TimeSpan.FromDays(2);
        }

        /// <summary>
        /// Gets or sets the scheduler options.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Scheduler))]
        public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

        /// <summary>
        /// Gets or sets the duration of the backwards period from the current time to the start time of the compute period.
        /// The context start time is computed as the current time stamp the hindcast period.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue(true)]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.MinimumHindcastDuration))]
        public TimeSpan Hindcast { get; set; }

        /// <summary>
        /// Gets or sets the forecast period configured for each run.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [PositiveValue(true)]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ForecastPeriod))]
        public ModelForecastHorizonBase Forecast { get; set; }

        /// <summary>
        /// Gets or sets the duration allowed for the output of the determinist model computes.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue(false)]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Timeout))]
        [Required]
        public TimeSpan Timeout { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue(false)]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RunHistoryToKeep))]
        public TimeSpan RunHistoryToKeep { get; set; }

        public abstract IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore);
        public abstract ITaskWithRunConfiguration CreateAssociatedTask();
        public virtual IOfflineSimulationTask CreateAssociatedOfflineTask()
        {
            return null;
        }
    }
}
