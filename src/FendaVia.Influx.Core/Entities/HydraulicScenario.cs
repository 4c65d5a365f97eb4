/*
 * Holds the time settings of a hydraulic scenario: how far back and how far ahead to look, and a
 * scheduler step. All three are persisted and serialized.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Diagnostics;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities
{
    /// Entity describing hydraulic scenarios.
    [DataContract(Namespace = Consts.NamespaceUriV1)]
    [LocalizableDisplayName(typeof(EntitiesResources), "InfluxScenario")]
    public class HydraulicScenario : InfluxEntity
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        public HydraulicScenario()
        {
            // A new scenario defaults to 30 minutes of hindcast, 3 hours of forecast and a
            // scheduler step of 1.
            this.HindCastPeriod = TimeSpan.FromMinutes(30);
            this.ForecastPeriod = TimeSpan.FromHours(3);
            this.SchedulerStep = 1;
        }

        [LocalizableDisplayName(typeof(EntitiesResources), "HindCastPeriod")]
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [PositiveValue(true)]
        public TimeSpan HindCastPeriod { get; set; }

        [LocalizableDisplayName(typeof(EntitiesResources), "ForecastPeriod")]
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [PositiveValue(true)]
        public TimeSpan ForecastPeriod { get; set; }

        /// <summary>
        /// Unlike the two periods, this integer is not marked Required, and it uses PositiveValue
        /// with false rather than true.
        /// </summary>
        [LocalizableDisplayName(typeof(EntitiesResources), "SchedulerStep")]
        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue(false)]
        public int SchedulerStep { get; set; }
    }
}
