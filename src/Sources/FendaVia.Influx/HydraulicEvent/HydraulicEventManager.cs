/*
 * Passes hydraulic event reads, saves and deletes through to a repository. The two list queries
 * build a date-range query in GetHydraulicEvents and then filter the results in memory.
 * Synchronization validates its arguments, deletes the listed ids and then saves the new events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.HydraulicEvent
{
    public class HydraulicEventManager : IHydraulicEventManager
    {
        private readonly IHydraulicEventRepository hydraulicEventRepository;

        public HydraulicEventManager(IHydraulicEventRepository hydraulicEventRepository)
        {
            this.hydraulicEventRepository = hydraulicEventRepository;
        }

        /// <summary>
        /// Keeps only events with no DefinitionId; the date bounds go to the repository query,
        /// which decides how they are matched.
        /// </summary>
        public SpecializedRepositories.HydraulicEvent[] GetCombinedHydraulicEvents(DateTime startTime, DateTime endTime)
        {
            return GetHydraulicEvents(startTime, endTime)
                .Where(x => !x.DefinitionId.HasValue)
                .ToArray();
        }

        /// <summary>
        /// Keeps finished events, those with an EndDate, whose SimulationId is 1; a null
        /// SimulationId counts as 0 and is excluded. Either date bound may be null.
        /// </summary>
        public SpecializedRepositories.HydraulicEvent[] GetHydraulicEventsToArchive(DateTime? startTime, DateTime? endTime)
        {
            return GetHydraulicEvents(startTime, endTime).
                Where(e => e.SimulationId.GetValueOrDefault() == 1 && e.EndDate.HasValue).ToArray();
        }

        public SpecializedRepositories.HydraulicEvent GetHydraulicEvent(Guid eventId)
        {
            return hydraulicEventRepository.Get(eventId);
        }

        public void SaveHydraulicEvent(SpecializedRepositories.HydraulicEvent hydraulicEvent)
        {
            hydraulicEventRepository.Save(hydraulicEvent);
        }

        public void DeleteHydraulicEvent(IEnumerable<Guid> eventIds)
        {
            hydraulicEventRepository.Delete(eventIds);
        }

        /// <summary>
        /// All three checks run before the repository is touched, so a null list or a null event
        /// stops the call before anything is deleted. Deletion comes before saving; the calls are
        /// separate, so a failed save leaves the deletions done.
        /// </summary>
        public void SynchronizeHydraulicEvents(IList<Guid> eventIdsToDelete, IList<SpecializedRepositories.HydraulicEvent> eventsToAdd)
        {
            ValidationHelper.IsNotNull(eventIdsToDelete);
            ValidationHelper.IsNotNull(eventsToAdd);
            ValidationHelper.AllItemsAreNotNull(eventsToAdd);

            hydraulicEventRepository.Delete(eventIdsToDelete);
            hydraulicEventRepository.Save(eventsToAdd);
        }

        /// <summary>
        /// Null bounds are passed into the query unchanged.
        /// </summary>
        private IEnumerable<SpecializedRepositories.HydraulicEvent> GetHydraulicEvents(DateTime? startTime, DateTime? endTime)
        {
            var criterion = new HydraulicEventQuery
            {
                StartDate = startTime,
                EndDate = endTime
            };
            return hydraulicEventRepository.Get(criterion);
        }
    }
}
