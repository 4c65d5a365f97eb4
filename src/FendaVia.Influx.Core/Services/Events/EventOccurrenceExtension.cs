/*
 * Expands each occurrence into two EventData points, in input order: one at its start carrying its
 * quantification with Information as contextual data, and an empty one at its end, so n
 * occurrences give 2n points.
 */
namespace FendaVia.Influx.Events
{
    using System.Collections.Generic;
    using FendaVia.Influx.Entities;

    public static class EventOccurrenceExtension
    {
        public static List<EventData> ToEventData(this IEnumerable<EventOccurrence> activeOccurrences)
        {
            List<EventData> occurrenceData = new List<EventData>();
            foreach (var activeOccurrence in activeOccurrences)
            {
                var occurrenceStarted = EventData.Create(
                    activeOccurrence.StartTime,
                    activeOccurrence.Quantification);

                occurrenceStarted.ContextualData = ThresholdLevel.Information;
                occurrenceData.Add(occurrenceStarted);

                EventData occurrenceEnded = EventData.CreateEmpty(activeOccurrence.EndTime);
                occurrenceData.Add(occurrenceEnded);
            }

            return occurrenceData;
        }
    }
}
