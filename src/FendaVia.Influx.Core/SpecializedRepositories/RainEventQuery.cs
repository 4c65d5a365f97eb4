using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    /// Provide a set of filters to search for the events
    /// </summary>
    [DataContract]
    public class RainEventQuery
    {
        /// <summary>
        /// Every filter is left null.
        /// </summary>
        public RainEventQuery()
        {

        }

        /// <summary>
        /// Only Id is set; the entity and time filters stay null.
        /// </summary>
        public RainEventQuery(long id)
        {
            Id = id;
        }

        /// <summary>
        /// Both times are cleared explicitly, so only the entity filter is set.
        /// </summary>
        public RainEventQuery(Guid entityId)
        {
            EntityId = entityId;
            StartTime = null;
            EndTime = null;
        }

        /// <summary>
        /// EndTime is left null, so the range stays open after the start time.
        /// </summary>
        public RainEventQuery(Guid entityId, DateTime startTime): this(entityId)
        {
            StartTime = startTime;
            EndTime = null;
        }

        public RainEventQuery(Guid entityId, DateTime startTime, DateTime endTime) : this(entityId, startTime)
        {
            EndTime = endTime;
        }

        /// <summary>
        /// Sets a time range without any entity filter. Nothing checks that startTime comes before
        /// endTime.
        /// </summary>
        public RainEventQuery(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// Events identifier from database.
        /// </value>
        public long? Id { get; set; }

        /// <summary>
        /// Gets or sets the entity identifier.
        /// </summary>
        /// <value>
        /// The entity identifier.
        /// </value>
        public Guid? EntityId { get; set; }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>
        /// The time at which the rain events starts.
        /// </value>
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        /// <value>
        /// The time at which the rain events ends.
        /// </value>
        public DateTime? EndTime { get; set; }

    }
}
