/*
 * Catchpit inlet variant with low- and high-sensor clogging percentage series. Each series is
 * persisted through a ScalarTimeSeriesReference and exposed through a pass-through
 * ShowTimeSeriesInHierarchy property on the reference's Instance. The overrides give the
 * high-sensor series as the clogging series. They also chart both series and add 7- and 30-day
 * averages of the high-sensor indicator. Clogging thresholds from the event settings are annotated
 * when those settings exist.
 */
using System;
using System.Runtime.Serialization;
using FendaVia.Influx.Client;
using FendaVia.Influx.Indicators.CatchpitInlet;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration.Design;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Connectors;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Events.CatchpitInlet;
using FendaVia.Influx.Indicators;
using Lordetro.Em2s.Application;

namespace FendaVia.Influx.Entities.CatchpitInlet
{
    [DataContract(Name = "SettlingCatchpitInlet", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "SettlingCatchpitInlet")]
    public class SettlingCatchpitInlet : CatchpitInlet
    {
        /// <summary>
        /// The serialized member is the reference, created eagerly so the pass-through property
        /// below can dereference it.
        /// </summary>
        [DataMember(Name = "CloggingLowSensorPercentageTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "LowSensorClogging")]
        [StandardInfluxQuantity(StandardQuantities.Percent)]
        public ScalarTimeSeriesReference CloggingLowSensorPercentageTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);

        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries CloggingLowSensorPercentageTimeSeries
        {
            // Reads and writes the reference's Instance directly; a null reference makes this
            // throw.
            get { return CloggingLowSensorPercentageTimeSeriesReference.Instance; }
            set { CloggingLowSensorPercentageTimeSeriesReference.Instance = value; }
        }

        [DataMember(Name = "CloggingHighSensorPercentageTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "HighSensorClogging")]
        [StandardInfluxQuantity(StandardQuantities.Percent)]
        public ScalarTimeSeriesReference CloggingHighSensorPercentageTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);

        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries CloggingHighSensorPercentageTimeSeries
        {
            get { return CloggingHighSensorPercentageTimeSeriesReference.Instance; }
            set { CloggingHighSensorPercentageTimeSeriesReference.Instance = value; }
        }

        /// <summary>
        /// The high-sensor series, not the low one, is what the base class receives as the clogging
        /// percentage series.
        /// </summary>
        protected override ScalarTimeSeries GetCloggingPercentageTimeSeries()
        {
            return CloggingHighSensorPercentageTimeSeries;
        }

        protected override void BuildPercentageChart(Chart chart)
        {
            ChartGroup percentageGroup = chart.CreateGroup(EntitiesResources.CloggingPercentage);

            // The checks are on the series themselves, so a reference without an Instance adds
            // nothing; the high sensor is added before the low sensor.
            if (CloggingHighSensorPercentageTimeSeries != null)
            {
                percentageGroup.AddTimeSeries(CloggingHighSensorPercentageTimeSeries);
            }
            if (CloggingLowSensorPercentageTimeSeries != null)
            {
                percentageGroup.AddTimeSeries(CloggingLowSensorPercentageTimeSeries);
            }
        }

        protected override void BuildIndicatorsChart(ClientCompositionContext context, Chart chart)
        {
            ChartGroup averagedIndicatorsGroup = chart.CreateGroup(EntitiesResources.CloggingPercentageAveraged);

            // One indicator is added twice, with 7-day and then 30-day aggregation periods under
            // separate display names.
            averagedIndicatorsGroup.AddIndicator<SettlingCatchpitInlet>(CatchpitInletIndicators.SettlingCatchpitInletAverageHighSensorCloggingIndicator, this, aggregationPeriod: TimeSpan.FromDays(7), displayedName: EntitiesResources.AverageHighSensorCloggingSevenDays);

            averagedIndicatorsGroup.AddIndicator<SettlingCatchpitInlet>(CatchpitInletIndicators.SettlingCatchpitInletAverageHighSensorCloggingIndicator, this, aggregationPeriod: TimeSpan.FromDays(30), displayedName: EntitiesResources.AverageHighSensorCloggingThirtyDays);

            // When no CatchpitInletEventGlobalSettings are found for this entity through the
            // default hierarchy, the threshold annotations are skipped.
            var eventSettings = context.SettingsService.GetSettingUsingDefaultHierarchy<CatchpitInletEventGlobalSettings>(this);

            if (eventSettings != null)
            {
                chart.AddAnnotations(eventSettings.CloggingThresholds, StandardQuantities.Percent);
            }
        }
    }
}
