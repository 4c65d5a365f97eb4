/*
 * Catchpit inlet variant with two percentage time series, exit clogging and total clogging height.
 * Each series is stored as a persisted ScalarTimeSeriesReference. Each also has a
 * ShowTimeSeriesInHierarchy property that reads and writes the reference's Instance. The overrides
 * supply the total-height series as the clogging series. They also fill a percentage chart group
 * and an indicators group with 7- and 30-day averages plus threshold annotations from the event
 * settings.
 */
using System;
using FendaVia.Influx.Client;
using FendaVia.Influx.Indicators.CatchpitInlet;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration.Design;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Connectors;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Events.CatchpitInlet;
using System.Runtime.Serialization;
using FendaVia.Influx.Indicators;
using Lordetro.Em2s.Application;

namespace FendaVia.Influx.Entities.CatchpitInlet
{
    [DataContract(Name = "DryCatchpitInlet", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "DryCatchpitInlet")]
    public class DryCatchpitInlet : CatchpitInlet
    {
        /// <summary>
        /// The reference, not the series, is what gets serialized under this DataMember name; it
        /// starts as a new reference, so it is non-null unless it is replaced with null.
        /// </summary>
        [DataMember(Name = "CloggingExitPercentageTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "ExitClogging")]
        [StandardInfluxQuantity(StandardQuantities.Percent)]
        public ScalarTimeSeriesReference CloggingExitPercentageTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);

        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries CloggingExitPercentageTimeSeries
        {
            // Get and set go straight through to the reference, so a null reference makes both
            // throw NullReferenceException.
            get { return CloggingExitPercentageTimeSeriesReference.Instance; }
            set { CloggingExitPercentageTimeSeriesReference.Instance = value; }
        }

        [DataMember(Name = "TotalCloggingHeightPercentageTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "TotalCloggingHeight")]
        [StandardInfluxQuantity(StandardQuantities.Percent)]
        public ScalarTimeSeriesReference TotalCloggingHeightPercentageTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);

        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries TotalCloggingHeightPercentageTimeSeries
        {
            get { return TotalCloggingHeightPercentageTimeSeriesReference.Instance; }
            set { TotalCloggingHeightPercentageTimeSeriesReference.Instance = value; }
        }

        /// <summary>
        /// Supplies the total clogging height series, not the exit series, to the base class's
        /// clogging hook.
        /// </summary>
        protected override ScalarTimeSeries GetCloggingPercentageTimeSeries()
        {
            return TotalCloggingHeightPercentageTimeSeries;
        }

        protected override void BuildPercentageChart(Chart chart)
        {
            ChartGroup percentageGroup = chart.CreateGroup(EntitiesResources.CloggingPercentage);

            // The check is on the reference object, not on its Instance.
            if (CloggingExitPercentageTimeSeriesReference != null)
            {
                percentageGroup.AddTimeSeries(CloggingExitPercentageTimeSeries);
            }
            if (TotalCloggingHeightPercentageTimeSeriesReference != null)
            {
                percentageGroup.AddTimeSeries(TotalCloggingHeightPercentageTimeSeries);
            }
        }

        protected override void BuildIndicatorsChart(ClientCompositionContext context, Chart chart)
        {
            ChartGroup averagedIndicatorsGroup = chart.CreateGroup(EntitiesResources.CloggingPercentageAveraged);

            // The same indicator is added twice, differing only in aggregation period (7 and then
            // 30 days) and display name.
            averagedIndicatorsGroup.AddIndicator<DryCatchpitInlet>(CatchpitInletIndicators.DryCatchpitInletAverageTotalHeightCloggingIndicator, this, aggregationPeriod: TimeSpan.FromDays(7), displayedName: EntitiesResources.AverageTotalHeightCloggingSevenDays);

            averagedIndicatorsGroup.AddIndicator<DryCatchpitInlet>(CatchpitInletIndicators.DryCatchpitInletAverageTotalHeightCloggingIndicator, this, aggregationPeriod: TimeSpan.FromDays(30), displayedName: EntitiesResources.AverageTotalHeightCloggingThirtyDays);

            // Settings are resolved for this entity through the default hierarchy; when none are
            // found, the chart gets no threshold annotations.
            var eventSettings = context.SettingsService.GetSettingUsingDefaultHierarchy<CatchpitInletEventGlobalSettings>(this);

            if (eventSettings != null)
            {
                chart.AddAnnotations(eventSettings.CloggingThresholds, StandardQuantities.Percent);
            }
        }
    }
}
