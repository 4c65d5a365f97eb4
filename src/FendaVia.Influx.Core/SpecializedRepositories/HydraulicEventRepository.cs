/*
 * Reads, writes and deletes hydraulic events and their reference values through a data context
 * that each public method creates from the injected factory and disposes when done. Saving goes
 * through AddOrUpdateHydraulicEvent, which upserts the event row by Id and each value row by
 * ValueIdentifier. Reads load values with Include and convert rows to HydraulicEvent. Delete
 * removes child events before root events, and the query Get keeps events whose time span overlaps
 * the requested window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using FendaVia.Em2s;

namespace FendaVia.Influx.SpecializedRepositories
{
    public class HydraulicEventRepository : IHydraulicEventRepository
    {
        private readonly ISpecializedRepositoriesFactory specializedRepositoriesFactory;

        public HydraulicEventRepository(ISpecializedRepositoriesFactory specializedRepositoriesFactory)
        {
            this.specializedRepositoriesFactory = specializedRepositoriesFactory;
        }

        /// <exception cref="ArgumentException">
        ///     <para>
        ///         <paramref name="hydraulicEvent" />
        ///         .<see cref="HydraulicEvent.StartDate" /> kind must not be <see cref="DateTimeKind.Unspecified" />.
        ///     </para>
        ///     <para>
        ///         -or-
        ///     </para>
        ///     <para>
        ///         <paramref name="hydraulicEvent" />
        ///         .<see cref="HydraulicEvent.EndDate" /> kind must not be <see cref="DateTimeKind.Unspecified" />.
        ///     </para>
        /// </exception>
        public void Save(HydraulicEvent hydraulicEvent)
        {
            // The date checks run before any context is opened, so a check that throws leaves
            // storage untouched.
            hydraulicEvent.StartDate.IsUtcDateTime();
            hydraulicEvent.EndDate.IsUtcDateTime();
            hydraulicEvent.StartDate.HasNoMillisecond();
            hydraulicEvent.EndDate.HasNoMillisecond();
            using (var dataContext = CreateDataContext())
            {
                AddOrUpdateHydraulicEvent(hydraulicEvent, dataContext);
                dataContext.SaveChanges();
            }
        }

        /// <summary>
        /// All events share one context. Because AddOrUpdateHydraulicEvent saves after each event,
        /// events processed before a failing one stay written.
        /// </summary>
        public void Save(IEnumerable<HydraulicEvent> hydraulicEvents)
        {
            using (var dataContext = CreateDataContext())
            {
                foreach (var h in hydraulicEvents)
                {
                    AddOrUpdateHydraulicEvent(h, dataContext);
                }
                dataContext.SaveChanges();
            }
        }

        private static void AddOrUpdateHydraulicEvent(HydraulicEvent hydraulicEvent, ISpecializedRepositoriesDataContext dataContext)
        {
            // Upsert by Id: an unknown Id creates and tracks a new row, and a known one is updated
            // in place. SingleOrDefault throws if more than one row shares the Id.
            var hydraulicEventDatabase =
                dataContext.HydraulicEvent.SingleOrDefault(d => d.Id == hydraulicEvent.Id);
            if (hydraulicEventDatabase == null)
            {
                hydraulicEventDatabase = new HydraulicEventDatabase { Id = hydraulicEvent.Id };
                dataContext.HydraulicEvent.Add(hydraulicEventDatabase);
            }
            hydraulicEventDatabase.ParentId = hydraulicEvent.ParentId;
            hydraulicEventDatabase.StartDate = hydraulicEvent.StartDate;
            hydraulicEventDatabase.EndDate = hydraulicEvent.EndDate;
            hydraulicEventDatabase.SimulationId = hydraulicEvent.SimulationId;
            hydraulicEventDatabase.DefinitionId = hydraulicEvent.DefinitionId;
            hydraulicEventDatabase.AreaId = hydraulicEvent.AreaId;
            // This stays an unexecuted query, so each lookup below runs against the database for
            // this event's values only. Stored values whose identifier is absent from
            // ReferenceValues are left as they are, not deleted.
            var hydraulicEventValues = dataContext.HydraulicEventValue.AsQueryable()
                .Where(d => d.HydraulicEventId == hydraulicEvent.Id);
            foreach (var referenceValue in hydraulicEvent.ReferenceValues)
            {
                var hydraulicEventValueDatabase =
                    hydraulicEventValues.SingleOrDefault(d => d.ValueIdentifier == referenceValue.ValueIdentifier);
                if (hydraulicEventValueDatabase == null)
                {
                    // New value rows are linked through the parent's Id. The value's own Id is
                    // never copied, so a HydraulicEventValue built with Id 0 still saves.
                    hydraulicEventValueDatabase = new HydraulicEventValueDatabase()
                    {
                        HydraulicEventId = hydraulicEventDatabase.Id
                    };
                    dataContext.HydraulicEventValue.Add(hydraulicEventValueDatabase);
                }
                hydraulicEventValueDatabase.DefinitionId = referenceValue.DefinitionId;
                hydraulicEventValueDatabase.ReferenceValue = referenceValue.ReferenceValue;
                hydraulicEventValueDatabase.ValueIdentifier = referenceValue.ValueIdentifier;
            }
            dataContext.SaveChanges();
        }

        public void Delete(IEnumerable<Guid> eventIds)
        {
            using (var dataContext = CreateDataContext())
            {
                // Events whose ParentId is in eventIds are removed and saved first, then the
                // listed root events. An Id in eventIds that names a child event is not removed by
                // the second pass, which requires ParentId to be null.
                dataContext.HydraulicEvent.AsQueryable()
                    .Where(d => d.ParentId != null && eventIds.Contains(d.ParentId.Value)).ForEach(e => dataContext.HydraulicEvent.Remove(e));
                dataContext.SaveChanges();
                dataContext.HydraulicEvent.AsQueryable().Where(d => eventIds.Contains(d.Id) && d.ParentId == null).ForEach(e => dataContext.HydraulicEvent.Remove(e));
                dataContext.SaveChanges();
            }
        }

        /// <exception cref="InvalidOperationException">No hydraulic event found with the specified identifier.</exception>
        public HydraulicEvent Get(Guid eventId)
        {
            using (var dataContext = CreateDataContext())
            {
                // Include loads the value rows in the same query so the HydraulicEvent constructor
                // can copy them.
                var hydraulicEvent = dataContext.HydraulicEvent.Include(e => e.ReferenceValues).SingleOrDefault(d => d.Id == eventId);
                if (hydraulicEvent == null)
                {
                    throw new InvalidOperationException($"No HydraulicEvent found with the specified ID #{eventId}.");
                }
                return new HydraulicEvent(hydraulicEvent);
            }
        }

        public IReadOnlyList<HydraulicEvent> Get(HydraulicEventQuery query)
        {
            using (var dataContext = CreateDataContext())
            {
                var hydraulicEvents = dataContext.HydraulicEvent.Include(e => e.ReferenceValues).AsQueryable();
                // Overlap test: an event from 08:00 to 10:00 matches a query from 09:00 to 12:00,
                // but not one from 10:30 to 12:00, because its EndDate of 10:00 is before 10:30.
                // An event with no EndDate counts as open and passes the StartDate filter.
                if (query.EndDate != null)
                {
                    hydraulicEvents = hydraulicEvents.Where(d => d.StartDate <= query.EndDate);
                }
                if (query.StartDate != null)
                {
                    hydraulicEvents = hydraulicEvents.Where(d => d.EndDate == null || d.EndDate >= query.StartDate);
                }
                if (query.AreaId != null)
                {
                    hydraulicEvents = hydraulicEvents.Where(d=>d.AreaId == query.AreaId);
                }
                // ParentId and DefinitionId are compared even when null, so a query without them
                // returns only root events that have no definition.
                return hydraulicEvents
                    .Where(d => d.ParentId == query.ParentId)
                    .Where(d => d.DefinitionId == query.DefinitionId)
                    .Select(e => new HydraulicEvent(e)).ToList();
            }
        }

        /// <summary>
        /// Every public method wraps this in a using block, so no context outlives a single call.
        /// </summary>
        private ISpecializedRepositoriesDataContext CreateDataContext()
        {
            return specializedRepositoriesFactory.CreateDataContext();
        }
    }
}
