/*
 * Turns each event configuration into a registered event definition and wires it into the
 * dependencies container. The public Register dispatches on the concrete type. Both private
 * overloads build a definition through CreateEventDefinition, which maps the configured
 * quantification enums to standard methods. They then register a compute method and a
 * details-chart builder against the configuration's parent type. Standard configurations compute
 * one EventData per input sample through ComputeEventData. User configurations register a method
 * that yields no data.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Events;

namespace FendaVia.Influx;

/// <summary>
/// Provides an extension methods for the <see cref="EventConfiguration" /> class.
/// </summary>
public static class EventConfigurationExtensions
{
    #region [ Methods ]

    #region Public methods

    /// <summary>
    /// Registers the specified <see cref="EventConfiguration" /> into the specified event dependencies container.
    /// </summary>
    /// <param name="eventConfiguration">The event configuration.</param>
    /// <param name="dependencies">The dependencies container.</param>
    /// <exception cref="NotSupportedException">
    /// Cannot compute the event from the given event configuration.
    /// </exception>
    public static void Register(this IEventConfiguration eventConfiguration, IEntityEventDependencies dependencies)
    {
        // The standard configuration is tested first; any other IEventConfiguration that is
        // neither type falls through to the exception.
        if (eventConfiguration is EventConfiguration standardEventConfiguration)
        {
            Register(standardEventConfiguration, dependencies);
            return;
        }

        if (eventConfiguration is UserEventConfiguration userEventConfiguration)
        {
            Register(userEventConfiguration, dependencies);
            return;
        }

        // An unrecognised type fails here, so a new configuration class needs its own branch
        // above.
        throw new NotSupportedException($"The event configuration type {eventConfiguration.GetType()} is not supported");
    }

    #endregion

    #region Private methods

    /// <summary>
    /// User configurations have no input series or conditions, so the registered compute method
    /// always returns an empty sequence.
    /// </summary>
    private static void Register(UserEventConfiguration eventConfiguration, IEntityEventDependencies dependencies)
    {
        var eventDefinition = CreateEventDefinition(eventConfiguration);
        // Unlike the standard path, a quantification unit is set and no severity method is given.
        eventDefinition.WithQuantificationUnit(eventConfiguration.Quantity);
        eventDefinition.Register();

        dependencies
           .RegisterEvent(eventConfiguration, eventDefinition, (entity, context) => Enumerable.Empty<EventData>())
           .SetMinimalDetectionDuration(eventConfiguration.MinimalDetectionDuration)
           .SetCloseDuration(eventConfiguration.AutoCloseDuration);

        // Details content is keyed by the parent's type, or by the configuration's own type when
        // it has no parent.
        var parent = eventConfiguration.Parent ?? eventConfiguration;

        dependencies.RegisterEventDetailsContent(eventDefinition, parent.GetType(), (e, @event, entityDetails) =>
        {
            // An empty condition array produces annotations labelled with the configuration name
            // but no threshold lines.
            entityDetails.MainChart.CreateGroup().AddAnnotations(eventConfiguration.Name, ThresholdLevel.Warning, Array.Empty<ConfigurationCondition>());
        });
    }

    /// <summary>
    /// Returns the severity captured at construction for every event, whatever its data.
    /// </summary>
    private sealed class EventSeverityMethod(EventSeverity eventSeverity) : IEventSeverityMethod
    {
        #region Methods

        #region Public methods

        /// <inheritdoc />
        public EventSeverity Compute(Event @event, IReadOnlyList<EventData> eventData)
        {
            return eventSeverity;
        }

        #endregion

        #endregion
    }


    private static void Register(EventConfiguration eventConfiguration, IEntityEventDependencies dependencies)
    {
        // With no conditions, nothing is registered at all: no definition, no compute method and
        // no details content.
        if (eventConfiguration.Conditions.Count > 0)
        {
            var eventDefinition = CreateEventDefinition(eventConfiguration);
            // Only DefaultSeverity is used; the Severities collection is not consulted here.
            eventDefinition.WithSeverityMethod(new EventSeverityMethod(eventConfiguration.DefaultSeverity));
            eventDefinition.Register();

            var parent = eventConfiguration.Parent ?? eventConfiguration;

            // ComputeEventData is bound to InputTimeSeries, so it runs once per sample of that
            // series.
            var eventInstance = dependencies.RegisterEventInstantMethod(eventConfiguration, eventDefinition, ComputeEventData, eventConfiguration.InputTimeSeries)
               .SetMinimalDetectionDuration(eventConfiguration.MinimalDetectionDuration)
               .SetCloseDuration(eventConfiguration.AutoCloseDuration);
            if (eventConfiguration.Parent != null)
            {
                // When a parent exists, events are attached to the parent rather than to the
                // configuration itself.
                eventInstance.ChangeAttachedEntity(eventConfiguration.Parent);
            }

            SetDurations(eventInstance, eventConfiguration);

            dependencies.RegisterEventDetailsContent(eventDefinition, parent.GetType(), (e, @event, entityDetails) =>
            {
                // The chart shows the input series together with annotations drawn from the same
                // conditions that ComputeEventData tests.
                entityDetails.MainChart.CreateGroup()
                    .AddTimeSeries(eventConfiguration.InputTimeSeries)
                    .AddAnnotations(eventConfiguration.Name, ThresholdLevel.Warning, eventConfiguration.Conditions);
            });
        }
    }

    private static EventDefinition CreateEventDefinition(IEventConfiguration eventConfiguration)
    {
        // The name is read through IEntityBase, and both quantification switches run here, so an
        // unmapped enum value throws during registration.
        return EventDefinition.Create(eventConfiguration.Id, eventConfiguration.EventCategory, eventConfiguration.EventType, LocalizableString.FromString(((IEntityBase)eventConfiguration).Name),
                                      GetEventQuantificationMethod(eventConfiguration), GetOccurrenceQuantificationMethod(eventConfiguration));
    }

    /// <summary>
    /// Sets the auto-close duration and the minimal detection duration on an already registered
    /// instance.
    /// </summary>
    private static void SetDurations(this IEventDefinitionInstance eventInstance, IEventConfiguration eventConfiguration)
    {
        eventInstance.SetCloseDuration(eventConfiguration.AutoCloseDuration);
        eventInstance.SetMinimalDetectionDuration(eventConfiguration.MinimalDetectionDuration);
    }


    private static EventData ComputeEventData(EventConfiguration eventConfiguration, EntityEventInstantDataComputeContext context)
    {
        // Fetches the sample of the input series for the current compute context.
        var sample = context.Get(eventConfiguration.InputTimeSeries);

        // Invalid or missing samples skip the conditions and yield empty data at the sample time.
        if (sample.IsValidAndNotMissing())
        {
            var include = true;

            // Every condition is evaluated without breaking early; one failure is enough to
            // exclude the sample. For example, if one condition holds for 15 and another fails,
            // the result is empty data.
            foreach (var c in eventConfiguration.Conditions)
            {
                if (!c.IsConditionVerified(sample.Value))
                {
                    include = false;
                }
            }

            if (include)
            {
                // The produced data carries the raw sample value, which is the input later
                // aggregated by the quantification methods.
                return EventData.Create(sample.Time, sample.Value);
            }
        }

        return EventData.CreateEmpty(sample.Time);
    }


    private static IEventQuantificationMethod GetEventQuantificationMethod(IEventConfiguration eventConfiguration)
    {
        // Integral has no arm here, so choosing it as the event quantification method reaches the
        // default arm and throws NotImplementedException.
        return eventConfiguration.EventQuantificationMethod switch
        {
            EventConfigurationQuantificationMethod.Average => StandardEventQuantificationMethods.Average,
            EventConfigurationQuantificationMethod.Min => StandardEventQuantificationMethods.Min,
            EventConfigurationQuantificationMethod.Max => StandardEventQuantificationMethods.Max,
            EventConfigurationQuantificationMethod.Sum => StandardEventQuantificationMethods.Sum,
            EventConfigurationQuantificationMethod.WeightedMean => StandardEventQuantificationMethods.WeightedMean,
            EventConfigurationQuantificationMethod.Count => StandardEventQuantificationMethods.Count,
            _ => throw new NotImplementedException(),
        };
    }


    private static IEventOccurrenceQuantificationMethod GetOccurrenceQuantificationMethod(IEventConfiguration eventConfiguration)
    {
        // This switch alone accepts Integral; any other unlisted value throws.
        return eventConfiguration.OccurenceQuantificationMethod switch
        {
            EventConfigurationQuantificationMethod.Average => StandardEventOccurrenceQuantificationMethods.Average,
            EventConfigurationQuantificationMethod.Min => StandardEventOccurrenceQuantificationMethods.Min,
            EventConfigurationQuantificationMethod.Max => StandardEventOccurrenceQuantificationMethods.Max,
            EventConfigurationQuantificationMethod.Sum => StandardEventOccurrenceQuantificationMethods.Sum,
            EventConfigurationQuantificationMethod.WeightedMean => StandardEventOccurrenceQuantificationMethods.WeightedMean,
            EventConfigurationQuantificationMethod.Count => StandardEventOccurrenceQuantificationMethods.Count,
            EventConfigurationQuantificationMethod.Integral => StandardEventOccurrenceQuantificationMethods.Integral,
            _ => throw new NotImplementedException(),
        };
    }

    #endregion

    #endregion
}
