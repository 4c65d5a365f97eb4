/*
 * Reconciles freshly computed events for one entity and definition with the events already stored
 * for the same time range. Each public entry point checks that data is present, asks
 * EventDetectionHelper to compute events, then runs CreateOrUpdateEvent. That step matches each
 * computed event to an overlapping stored one: unmatched computed events are saved as new, changed
 * matches are updated in place and saved, and stored events left unmatched are marked Deleted and
 * saved. New and updated events get a fresh severity and pass through the workflow manager before
 * they are saved.
 */
using FendaVia.Em2s;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace FendaVia.Influx.Events
{
    public sealed class EventComputeManager
    {
        private readonly EventDataGeneratorContext context;
        private readonly IEventDataGenerator eventDataGenerator;
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        public EventComputeManager(EventDataGeneratorContext context, IEventDataGenerator eventDataGenerator)
        {
            this.context = context;
            this.eventDataGenerator = eventDataGenerator;
        }

        /// <summary>
        /// Same flow as ProcessEventData, but also passes the given occurrences to the detection
        /// helper. Empty data throws before any lookup. Returns the computed events, not the stored
        /// instances that may have been updated in their place.
        /// </summary>
        public Event[] ProcessOccurencesData(IEventDefinitionInstance eventInstance, List<EventData> eventData, List<EventOccurrence> eventOccurence)
        {
            if (eventData.Count == 0)
                throw new InvalidOperationException("At least one event data should be provided to compute event");

            TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(EventsResources.ProcessingEventDataForEntity, eventInstance.Entity, eventInstance.Definition));

            var computedEvents = EventDetectionHelper.ProcessEvent(this.eventDataGenerator, eventInstance, eventData, eventOccurence);

            CreateOrUpdateEvent(eventInstance, eventData, computedEvents);

            return computedEvents;
        }

        public Event[] ProcessEventData(IEventDefinitionInstance eventInstance, List<EventData> eventData)
        {
            if (eventData.Count == 0)
                throw new InvalidOperationException("at least one event data should be provided to compute event");

            TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(EventsResources.ProcessingEventDataForEntity, eventInstance.Entity, eventInstance.Definition));

            var computedEvents = EventDetectionHelper.ProcessEvent(this.eventDataGenerator, eventInstance, eventData);

            CreateOrUpdateEvent(eventInstance, eventData, computedEvents);

            return computedEvents;
        }

        /// <summary>
        /// Each matched stored event is removed from the working list, so a stored event matches at
        /// most one computed event. Whatever remains after the loop is the set of stored events no
        /// longer detected.
        /// </summary>
        private void CreateOrUpdateEvent(IEventDefinitionInstance eventInstance, List<EventData> eventData, Event[] computedEvents)
        {
            List<Event> eventsToSave = new List<Event>();
            var existingEvents = GetExistingEvents(eventInstance, eventData);

            foreach (var computedEvent in computedEvents)
            {
                var overlappingEvent = FindOverappingEvent(existingEvents, computedEvent);

                // Event has been created
                if (overlappingEvent == null)
                {
                    eventsToSave.Add(computedEvent);
                }
                else // Event has been updated (occurrences and potentially new status)
                {
                    // An unchanged match is not saved, but it is still removed from the list
                    // below, so it is not marked Deleted either.
                    if (!overlappingEvent.Equals(computedEvent))
                    {
                        this.ReplaceAllOccurences(computedEvent, overlappingEvent);
                        overlappingEvent.Quantification = computedEvent.Quantification;

                        // Push the end time out first so setting a start time after the initial end time cannot fail
                        overlappingEvent.EndTime = DateTimeHelper.UtcMaxValueInSeconds;
                        overlappingEvent.StartTime = computedEvent.StartTime;
                        overlappingEvent.EndTime = computedEvent.EndTime;

                        // The stored status is kept unless GetNewStatus finds a transition; if the
                        // result is the same status, ChangeStatus ignores it.
                        overlappingEvent.ChangeStatus(GetNewStatus(computedEvent.Status, overlappingEvent.Status));

                        eventsToSave.Add(overlappingEvent);
                    }

                    existingEvents.Remove(overlappingEvent);
                }
            }

            // Existing events no more detected 
            SetAndSaveEventStatusDeleted(existingEvents);

            // Persisting events
            SaveEvents(eventInstance, eventData, eventsToSave);
        }

        /// <summary>
        /// Clearing detaches the old occurrences. Adding then attaches each computed occurrence to
        /// the existing event, so those objects now report the existing event as their owner.
        /// </summary>
        private void ReplaceAllOccurences(Event computedEvent, Event existingEvent)
        {
            existingEvent.ClearOccurrences();

            computedEvent.Occurrences.ForEach(o =>
            {
                existingEvent.AddOccurrence(o);
            });
        }

        /// <summary>
        /// Both bounds are inclusive, so touching windows match: a stored 10:00–11:00 event and a
        /// computed 11:00–12:00 one are treated as the same event. Find returns the first match in
        /// query order.
        /// </summary>
        private Event FindOverappingEvent(List<Event> existingEvents, Event computedEvent)
        {
            // Matching if one event overlaps the other || One event trigger before the other and they overlaps
            return existingEvents.Find(e => e.StartTime <= computedEvent.EndTime && e.EndTime >= computedEvent.StartTime);
        }

        /// <summary>
        /// Example: a stored Confirmed event recomputed as New stays Confirmed, while a stored
        /// Rejected one recomputed as New becomes New again. DetectionInProgress appears in the
        /// first two rules, so it becomes New or Over depending on the computed status.
        /// </summary>
        private EventStatus GetNewStatus(EventStatus computedEventStatus, EventStatus existingEventStatus)
        {
            // Rejected  event now detected again if :
            // Deleted event not approved, now detected again
            if ((existingEventStatus.Is(EventStatus.Over, EventStatus.Rejected, EventStatus.Closed, EventStatus.DetectionInProgress)) && ReferenceEquals(computedEventStatus, EventStatus.New))
                return EventStatus.New;

            // Event Over
            // Event has finished and isn't closed or rejected
            if (existingEventStatus.Is(EventStatus.Confirmed, EventStatus.New, EventStatus.DetectionInProgress) && ReferenceEquals(computedEventStatus, EventStatus.Over))
                return EventStatus.Over;

            // Event deleted
            // Event was re-detected and has been deleted again before being confirmed
            if (ReferenceEquals(existingEventStatus, EventStatus.New) && ReferenceEquals(computedEventStatus, EventStatus.Deleted))
                return EventStatus.Deleted;

            return existingEventStatus;
        }

        /// <summary>
        /// Severity is computed before the workflow manager sees the event, and the workflow step
        /// runs before the save.
        /// </summary>
        private void SaveEvents(IEventDefinitionInstance eventInstance, List<EventData> eventData, List<Event> eventsToSave)
        {
            eventsToSave.ForEach(e =>
            {
                e.Severity = eventInstance.Definition.SeverityMethod.Compute(e, eventData);
                this.context.EventWorkflowManager.ProcessEvent(e);
                this.context.EventRepository.Save(e);
            });
        }

        /// <summary>
        /// Deleted events are saved directly, with no severity recomputation and no workflow step.
        /// </summary>
        private void SetAndSaveEventStatusDeleted(List<Event> existingEvents)
        {
            existingEvents.ForEach(e =>
            {
                e.ChangeStatus(EventStatus.Deleted);
                this.context.EventRepository.Save(e);
            });
        }

        /// <summary>
        /// Queries only this entity and definition, over the span from the earliest to the latest
        /// data timestamp. Both callers reject empty data, so the default branch is not reached
        /// from them. The cast throws if the entity is not an EntityBase.
        /// </summary>
        private List<Event> GetExistingEvents(IEventDefinitionInstance eventInstance, List<EventData> eventData)
        {
            DateTime startDate = eventData.Count > 0 ? eventData.Min(e => e.Time) : default;
            DateTime endDate = eventData.Count > 0 ? eventData.Max(e => e.Time) : default;

            EventQuery eventQuery = new()
            {
                StartTime = startDate,
                EndTime = endDate,
            };
            eventQuery.Entities.Add((EntityBase)eventInstance.Entity);
            eventQuery.Definitions.Add(eventInstance.Definition);

            return [.. this.context.EventManager.Get(eventQuery)];
        }
    }
}
