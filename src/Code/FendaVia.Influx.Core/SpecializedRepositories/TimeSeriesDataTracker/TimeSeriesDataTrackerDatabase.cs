/*
 * Row of TimeSeriesDataTracker, keyed by OwnerId, SimulationId and TimeSeriesId, with a StartTime
 * to EndTime span.
 */
namespace FendaVia.Influx.SpecializedRepositories
{
    using System;

    public class TimeSeriesDataTrackerDatabase
    {
        public Guid OwnerId { get; set; }
        public int SimulationId { get; set; }
        public Guid TimeSeriesId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
