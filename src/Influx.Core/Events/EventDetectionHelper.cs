/*
 * Turns a time-ordered stream of EventData into Event objects for one definition instance.
 * ProcessEventData first groups runs of non-empty samples into occurrences, each closed and
 * quantified by the first empty sample that follows. ProcessEvent then chains those occurrences
 * into events, merging ones separated by less than the instance's CloseDuration. Each closed event
 * gets a quantification, a severity and a final status. A failure while building occurrences is
 * traced and yields null.
 */
namespace FendaVia.Influx.Events
{
    using FendaVia.Em2s;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    internal static class EventDetectionHelper
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        public static Event[] ProcessEvent(IEventDataGenerator eventDataGenerator, IEventDefinitionInstance eventInstance, List<EventData> eventData)
        {
            var occurences = EventDetectionHelper.ProcessEventData(eventInstance.Definition, eventData);
            return EventDetectionHelper.ProcessEvent(eventDataGenerator, eventInstance, eventData, occurences);
        }

        public static Event[] ProcessEvent(IEventDataGenerator eventDataGenerator, IEventDefinitionInstance eventInstance, List<EventData> eventData, List<EventOccurrence> occurences)
        {
            var events = new List<Event>();

            // With no occurrences there is nothing to group, so an empty array is returned.
            if (occurences.Count == 0)
            {
                return events.ToArray();
            }

            Event currentEvent = null;
            for (int i = 0; i < occurences.Count; i++)
            {
                var currentOccurrence = occurences[i];

                if (currentEvent == null)
                {
                    // An event opens on the first occurrence of a group. Severity is computed here
                    // over all the data so that an event left open at the end still has a value;
                    // it is recomputed on closing.
                    currentEvent = new Event(eventInstance.Definition, eventDataGenerator, eventInstance.Entity, DateTimeHelper.UtcNowInSeconds, currentOccurrence.StartTime, currentOccurrence.EndTime);
                    currentEvent.Severity = eventInstance.Definition.SeverityMethod.Compute(currentEvent, eventData);
                }

                currentEvent.AddOccurrence(currentOccurrence);

                // Promotion to New needs the total to strictly exceed the minimum. For example,
                // with a 60 s minimum and occurrences of 40 s and 30 s, the total after the second
                // is 70 s, so the status changes.
                if (currentEvent.Status == EventStatus.DetectionInProgress &&
                    currentEvent.OccurencesTotalDuration > eventInstance.MinimalDetectionDuration)
                {
                    currentEvent.ChangeStatus(EventStatus.New);
                }

                currentEvent.EndTime = currentOccurrence.EndTime;

                var lastIsReached = false;
                // For the last occurrence, the gap is measured to the time of the last data
                // sample. With a 5 min CloseDuration, an occurrence ending at 10:00 and a next one
                // starting at 10:03 leave a 3 min gap, so both stay in the same event.
                var nextOccurrenceStart = (i + 1 < occurences.Count) ? occurences[i + 1].StartTime : eventData.Last().Time;
                var nextOccurrenceIsFarEnough = (nextOccurrenceStart - currentEvent.LastOccurrence.EndTime) >= eventInstance.CloseDuration;
                if (nextOccurrenceIsFarEnough)
                {
                    lastIsReached = true;
                }

                if (lastIsReached)
                {
                    currentEvent.Quantification = currentEvent.Definition.EventQuantificationMethod.Compute(currentEvent.Occurrences);
                    // Only samples from event start to end, both inclusive, feed the final
                    // severity.
                    currentEvent.Severity = eventInstance.Definition.SeverityMethod.Compute(currentEvent, eventData.Where(e => e.Time >= currentEvent.StartTime && e.Time <= currentEvent.EndTime).ToList());
                    
                    events.Add(currentEvent);

                    // Short events are still returned but marked Deleted. A total exactly equal to
                    // the minimum never became New, yet ends as Over.
                    if (currentEvent.OccurencesTotalDuration < eventInstance.MinimalDetectionDuration)
                    {
                        currentEvent.ChangeStatus(EventStatus.Deleted);
                    }
                    else
                    {
                        currentEvent.ChangeStatus(EventStatus.Over);
                    }

                    currentEvent = null;
                }
            }

            // The event still open at the end gets a quantification but keeps its current status
            // and its initial severity.
            if (currentEvent != null)
            {
                currentEvent.Quantification = currentEvent.Definition.EventQuantificationMethod.Compute(currentEvent.Occurrences);
                events.Add(currentEvent);
            }

            return events.ToArray();
        }

        internal static List<EventOccurrence> ProcessEventData(EventDefinition eventDefinition, List<EventData> eventData)
        {
            try
            {
                var list = new List<EventData>();

                EventOccurrence occurence = null;

                var occurences = new List<EventOccurrence>();

                DateTime lastEventDataTime = DateTimeHelper.UtcMinValueInSeconds;
                foreach (var item in eventData)
                {
                    if (!item.IsEmpty)
                    {
                        // A new occurrence starts and ends at this sample's time until an empty
                        // sample or the end of the data closes it.
                        if (occurence == null)
                        {
                            occurence = new EventOccurrence(EventSource.System, item.Time, item.Time);
                            // Resetting the buffer keeps each occurrence's quantification limited
                            // to its own samples.
                            list.Clear();
                            occurences.Add(occurence);
                        }

                        list.Add(item);
                        lastEventDataTime = item.Time;
                    }
                    else if (occurence != null)
                    {
                        // The empty sample that closes the run supplies the end time and is
                        // included in the quantified samples.
                        occurence.EndTime = item.Time;
                        list.Add(item);
                        occurence.Quantification = eventDefinition.OccurrenceQuantificationMethod.Compute(list);
                        occurence = null;
                    }
                }

                // An occurrence still open ends at the last non-empty sample's time and gets no
                // quantification here.
                if (occurence != null)
                {
                    occurence.EndTime = lastEventDataTime;
                }

                return occurences;
            }
            catch (Exception ex)
            {
                TraceSource.TraceException(ex);
                return null;
            }
        }
    }
}
