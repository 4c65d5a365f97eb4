/*
 * Reads, upserts and deletes rain events, mapping between the RainEvent model and
 * RainEventDatabase rows, each public method opening and disposing its own context from the
 * injected factory. When a simulation id is set or real-time mode is off, reads return an empty
 * array and writes return without touching the store. A successful save pushes the event, with its
 * stored Id, to the change listener service; deletes push nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Connectors;
using FendaVia.Em2s.Execution;
using FendaVia.Influx.Execution;
using System.Data;
using System.Data.Common;

namespace FendaVia.Influx.SpecializedRepositories
{
    public class RainEventRepository : IRainEventRepository
    {
        private readonly IRainEventChangeListenerService rainEventChangeListenerService;
        private readonly ISpecializedRepositoriesFactory specializedRepositoriesFactory;

        public RainEventRepository(IRainEventChangeListenerService rainEventChangeListenerService, ISpecializedRepositoriesFactory specializedRepositoriesFactory)
        {
            ValidationHelper.IsNotNull(rainEventChangeListenerService, nameof(rainEventChangeListenerService));
            ValidationHelper.IsNotNull(specializedRepositoriesFactory, nameof(specializedRepositoriesFactory));

            this.rainEventChangeListenerService = rainEventChangeListenerService;
            this.specializedRepositoriesFactory = specializedRepositoriesFactory;
        }

        /// <summary>
        /// Reevaluated on every call, so one instance can switch between working and doing nothing.
        /// </summary>
        private bool IsRepositoryIsSupported => !InfluxAsyncQueryOptions.SimulationId.HasValue && InfluxEnvironment.IsRealTimeMode;

        public IReadOnlyList<RainEvent> GetRainEvents(RainEventQuery query)
        {
            if (!IsRepositoryIsSupported) return Array.Empty<RainEvent>();

            using var repository = CreateDataContext();
            var select = repository.RainEvent.AsQueryable();
            // An Id query returns that row alone and ignores EntityId and the time bounds.
            if (query.Id.HasValue)
            {
                select = select.Where(e => e.Id == query.Id.Value);
            }
            else
            {
                if (query.EntityId.HasValue)
                {
                    select = select.Where(e => e.EntityId == query.EntityId.Value);
                }

                if (query.StartTime.HasValue && query.EndTime.HasValue)
                {
                    // Overlap test: for a 10:00–12:00 query, an event 08:00–10:00 is dropped
                    // because 10:00 < 10:00 is false, while an open event starting 11:30 is kept.
                    select = select.Where(e => e.StartTime < query.EndTime.Value && (e.EndTime == null || query.StartTime.Value < e.EndTime.Value));
                }
                else if (query.StartTime.HasValue)
                {
                    // A start bound alone keeps only events beginning strictly after it, not ones
                    // running across it.
                    select = select.Where(e => e.StartTime > query.StartTime.Value);
                } 
                else if (query.EndTime.HasValue)
                {
                    // An end bound alone keeps only finished events ending strictly before it.
                    select = select.Where(e => e.EndTime != null && e.EndTime.Value < query.EndTime.Value);
                }
            }

            // ToArray runs the query while the context is still open.
            return select.Select(d => new RainEvent(d)).ToArray();
        }

        public void SaveRainEvent(RainEvent rainEvent)
        {
            if (!IsRepositoryIsSupported) return;

            // Times must be UTC without milliseconds; the existing row is then matched by exact
            // equality on StartTime.
            ValidationHelper.IsUtcDateTime(rainEvent.StartTime);
            ValidationHelper.IsUtcDateTime(rainEvent.EndTime);

            ValidationHelper.HasNoMillisecond(rainEvent.StartTime);
            ValidationHelper.HasNoMillisecond(rainEvent.EndTime);

            using var repository = CreateDataContext();
            // SingleOrDefault throws if several rows share this EntityId and StartTime; with none,
            // a new row is added and tracked before being filled.
            var item = repository.RainEvent.SingleOrDefault(d => d.EntityId == rainEvent.EntityId && d.StartTime == rainEvent.StartTime);
            if (item == null)
            {
                item = new RainEventDatabase();
                repository.RainEvent.Add(item);
            }

            item.EntityId = rainEvent.EntityId;

            item.StartTime = rainEvent.StartTime;
            // EndTime, Duration and DryPeriod are written only when present, so a null leaves an
            // earlier stored value in place.
            if (rainEvent.EndTime.HasValue) item.EndTime = rainEvent.EndTime.Value;

            // The int cast truncates: 1 h 30 min 45 s has TotalMinutes 90.75 and is stored as 90.
            if (rainEvent.Duration.HasValue) item.Duration = (int)rainEvent.Duration.Value.TotalMinutes;
            if (rainEvent.DryPeriod.HasValue) item.DryPeriod = (int)rainEvent.DryPeriod.Value.TotalMinutes;

            item.Accumulation = rainEvent.Accumulation;
            item.Intensity = rainEvent.Intensity;

            item.ReturnPeriod = rainEvent.SerializeReturnPeriod();
            item.Types = rainEvent.SerializeRainType();
            item.VariationCoefficient = rainEvent.VariationCoefficient;

            item.Qualification = rainEvent.SerializeAccumulations();

            repository.SaveChanges();
            // A new row gets its Id during SaveChanges, so copying it back first lets the listener
            // see it; if SaveChanges throws, nothing is pushed.
            rainEvent.Id = item.Id;
            rainEventChangeListenerService.PushChange(rainEvent);
        }

        public void DeleteRainEvent(long eventId)
        {
            if (!IsRepositoryIsSupported) return;

            using var repository = CreateDataContext();
            var item = repository.RainEvent.SingleOrDefault(d => d.Id == eventId);
            if (item != null)
            {
                repository.RainEvent.Remove(item);
                repository.SaveChanges();
            }
        }

        private ISpecializedRepositoriesDataContext CreateDataContext() => specializedRepositoriesFactory.CreateDataContext();
    }
}
