/*
 * Registers daily clogging detection for dry and settling catchpit inlets and grades the resulting
 * events by threshold level. At initialization, an inlet gets an instant method bound to one of
 * two static event definitions when its resolved settings enable computation, define at least one
 * clogging threshold and the inlet has the matching percentage time series. Each evaluation rounds
 * the time to the start of its day and reads one clogging indicator sample for that day. The first
 * matching threshold is turned into event data carrying its level. The nested severity method
 * later reads those levels back from the event data inside the event's span.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Entities.CatchpitInlet;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.Indicators.CatchpitInlet;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Events.CatchpitInlet;

/// <summary>
/// Definition of the custom catchpit clogging
/// event.
/// </summary>
public class CatchpitInletEvent : IEntityEventFactory
{
    /// <summary>
    /// Computation window passed to the indicator manager for both inlet kinds; each query itself
    /// spans only one day.
    /// </summary>
    private static readonly TimeSpan WeeklyComputation =
        TimeSpan.FromDays(7);

    /// <summary>
    /// Definition for dry inlets, quantified in percent with relative quantification and graded by
    /// CatchpitInletThresholdSeverity; as a static field it is created and registered once, when
    /// the type is initialized.
    /// </summary>
    private static readonly EventDefinition MaxTotalCloggingHeightThresholdEventDefinition =
        EventDefinition.Create(new Guid("47CD0676-D47E-4BAB-BC7D-4E23444A70E6"),
                EventCategory.Process,
                StandardEventTypes.CatchpitInlet,
                LocalizableString.FromResource(() => EventsResourcesUI.CatchpitInletClogging),
                StandardEventQuantificationMethods.Max,
                StandardEventOccurrenceQuantificationMethods.Max)
            .WithSeverityMethod(new CatchpitInletThresholdSeverity())
            .WithQuantificationUnit(StandardQuantities.Percent)
            .WithRelativeQuantification()
            .Register();

    /// <summary>
    /// Definition for settling inlets; it matches the dry one except that it has no relative
    /// quantification.
    /// </summary>
    private static readonly EventDefinition MaxCloggingHighSensorThresholdEventDefinition =
        EventDefinition.Create(new Guid("6CA4EF7D-EDAC-4DA1-A417-4514FBF0A739"),
                EventCategory.Process,
                StandardEventTypes.CatchpitInlet,
                LocalizableString.FromResource(() => EventsResourcesUI.CatchpitInletClogging),
                StandardEventQuantificationMethods.Max,
                StandardEventOccurrenceQuantificationMethods.Max)
            .WithSeverityMethod(new CatchpitInletThresholdSeverity())
            .WithQuantificationUnit(StandardQuantities.Percent)
            .Register();

    /// <inheritdoc />
    public void InitializeEventDependencies(IExecutionEntityStore store, IEntityEventDependencies dependencies)
    {
        // Fetched once and captured by every lambda registered below.
        IIndicatorManager indicatorManager = store.GetService<IIndicatorManager>();

        // Generate clogging events instant methods for dry catchpit
        foreach (DryCatchpitInlet dryCatchpitInlet in store.GetEntities<DryCatchpitInlet>())
        {
            // Settings are resolved per inlet through the default hierarchy, so each inlet may get
            // its own thresholds and durations.
            CatchpitInletEventGlobalSettings setting = dependencies.SettingsService.GetSettingUsingDefaultHierarchy<CatchpitInletEventGlobalSettings>(dryCatchpitInlet);

            // Null settings or disabled computation register nothing for this inlet.
            if (setting?.EnableEventComputation ?? false)
            {
                // Null or empty thresholds, or a missing total clogging height series, also skip
                // registration; that series is given as the method's input.
                if (setting.CloggingThresholds?.Count > 0 && dryCatchpitInlet.TotalCloggingHeightPercentageTimeSeries != null)
                {
                    dependencies.RegisterEventInstantMethod(dryCatchpitInlet, MaxTotalCloggingHeightThresholdEventDefinition,
                            (_, context) =>
                            {
                                // Every evaluation within one day queries the same window, e.g.
                                // 14:30 on a day becomes midnight of that day.
                                DateTime day = context.Time.RoundToBeginningOfDay();
                                // The setting resolved for this inlet is captured, so its
                                // threshold collection is read at evaluation time.
                                return DetectDryCatchpitEvent(setting.CloggingThresholds, indicatorManager, dryCatchpitInlet, day);

                            },
                            dryCatchpitInlet.TotalCloggingHeightPercentageTimeSeries)
                        .SetMinimalDetectionDuration(setting.MinimalDetectionDuration)
                        .SetCloseDuration(setting.AutoCloseDuration);
                }
            }
        }

        // Generate clogging events instant methods for settling catchpit
        foreach (SettlingCatchpitInlet settlingCatchpitInlet in store.GetEntities<SettlingCatchpitInlet>())
        {
            // Same flow as for dry inlets, but keyed on the high-sensor clogging percentage series
            // and the settling definition.
            CatchpitInletEventGlobalSettings setting = dependencies.SettingsService.GetSettingUsingDefaultHierarchy<CatchpitInletEventGlobalSettings>(settlingCatchpitInlet);

            if (setting?.EnableEventComputation ?? false)
            {
                if (setting.CloggingThresholds?.Count > 0 && settlingCatchpitInlet.CloggingHighSensorPercentageTimeSeries != null)
                {
                    dependencies.RegisterEventInstantMethod(settlingCatchpitInlet, MaxCloggingHighSensorThresholdEventDefinition,
                            (_, context) =>
                            {
                                DateTime day = context.Time.RoundToBeginningOfDay();
                                return DetectSettlingCatchpitEvent(setting.CloggingThresholds, indicatorManager, settlingCatchpitInlet, day);

                            },
                            settlingCatchpitInlet.CloggingHighSensorPercentageTimeSeries)
                        .SetMinimalDetectionDuration(setting.MinimalDetectionDuration)
                        .SetCloseDuration(setting.AutoCloseDuration);
                }
            }
        }
    }

    /// <summary>
    /// Calculate the event for a day and for all the matching thresholds. One event is generated per threshold
    /// </summary>
    public EventData DetectDryCatchpitEvent(IList<SensorThreshold> thresholds, IIndicatorManager indicatorManager,
        DryCatchpitInlet dryCatchpitInlet, DateTime day)
    {
        // Blocks on the async indicator query from day to day plus one, using the weekly window,
        // and keeps only the first sample; an empty result gives null, which CreateEvent turns
        // into an empty event.
        var sample = indicatorManager.GetScalarIndicatorDataAsync(CatchpitInletIndicators.DryCatchpitInletAverageTotalHeightCloggingIndicator,
            dryCatchpitInlet.Id,
            day,
            day.AddDays(1), WeeklyComputation).GetAwaiter().GetResult().FirstOrDefault();

        return CreateEvent(thresholds, sample, day);
    }
    
    /// <summary>
    /// Calculate the event for a day and for all the matching thresholds. One event is generated per threshold
    /// </summary>
    public EventData DetectSettlingCatchpitEvent(IList<SensorThreshold> thresholds, IIndicatorManager indicatorManager,
        SettlingCatchpitInlet settlingCatchpitInlet, DateTime day)
    {
        // Same query as for dry inlets, but on the settling high-sensor clogging indicator.
        var sample = indicatorManager.GetScalarIndicatorDataAsync(CatchpitInletIndicators.SettlingCatchpitInletAverageHighSensorCloggingIndicator,
            settlingCatchpitInlet.Id,
            day,
            day.AddDays(1), WeeklyComputation).GetAwaiter().GetResult().FirstOrDefault();

        return CreateEvent(thresholds, sample, day);
    }

    /// <summary>
    /// Returns event data for the first threshold, in collection order, that has GenerateEvent set
    /// and any condition verified by the value. With the default Critical (&gt;0.7) then Warning
    /// (&gt;0.3), a value of 0.8 gives Critical, 0.5 gives Warning and 0.2 gives an empty event.
    /// </summary>
    private EventData CreateEvent(IList<SensorThreshold> thresholds, DataSample<double> dataSample, DateTime day)
    {
        // A null, invalid or missing sample yields an empty event rather than an error.
        if (dataSample != null && dataSample.IsValidAndNotMissing())
        {
            foreach (SensorThreshold threshold in thresholds.Where(t => t.GenerateEvent))
            {
                foreach (ConfigurationCondition condition in threshold.Conditions)
                {
                    if (condition.IsConditionVerified(dataSample.Value))
                    {
                        EventData eventData = EventData.Create(day, dataSample.Value);
                        // The level travels as contextual data so that
                        // CatchpitInletThresholdSeverity can read it back.
                        eventData.ContextualData = threshold.Level;
                        return eventData;
                    }
                }
            }
        }

        // Nothing matched, so an empty event for the day is returned.
        return EventData.CreateEmpty(day);
    }

    /// <summary>
    /// Event severity calculation.
    /// </summary>
    public class CatchpitInletThresholdSeverity : IEventSeverityMethod
    {
        /// <inheritdoc />
        public EventSeverity Compute(Event @event, IReadOnlyList<EventData> eventData)
        {
            // Only non-empty data with a time between the event's start and end, both inclusive,
            // count; contextual data that is not a ThresholdLevel is dropped by OfType.
            IEnumerable<ThresholdLevel> severities = eventData.Where(
                    e => e.IsEmpty == false && e.Time >= @event.StartTime && e.Time <= @event.EndTime)
                .Select(e => e.ContextualData).OfType<ThresholdLevel>();

            // Critical outranks Warning regardless of data order, and Information is returned when
            // neither level is found.
            if (severities.Contains(ThresholdLevel.Critical)) return EventSeverity.Critical;
            if (severities.Contains(ThresholdLevel.Warning)) return EventSeverity.Warning;
            return EventSeverity.Information;
        }
    }
}
