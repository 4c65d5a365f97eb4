/*
 * Declares the manager contract for hydraulic event entities. It reads events over a time range
 * and reads those to archive. It fetches, saves or deletes events by id, and synchronizes
 * deletions and additions in one call.
 */
using System;
using System.Collections.Generic;
using HydraulicEventEntity = FendaVia.Influx.SpecializedRepositories.HydraulicEvent;

namespace FendaVia.Influx.HydraulicEvent
{
    /// <summary>
    ///     Describes a manager of hydraulic events.
    /// </summary>
    public interface IHydraulicEventManager
    {
        HydraulicEventEntity[] GetCombinedHydraulicEvents(DateTime startTime, DateTime endTime);

        /// <summary>
        /// Either bound may be null; how an open bound is handled is left to the implementation.
        /// </summary>
        HydraulicEventEntity[] GetHydraulicEventsToArchive(DateTime? startTime, DateTime? endTime);

        HydraulicEventEntity GetHydraulicEvent(Guid eventId);

        void SaveHydraulicEvent(HydraulicEventEntity hydraulicEvent);

        void DeleteHydraulicEvent(IEnumerable<Guid> eventIds);

        void SynchronizeHydraulicEvents(IList<Guid> eventIdsToDelete, IList<HydraulicEventEntity> eventsToAdd);
    }
}
