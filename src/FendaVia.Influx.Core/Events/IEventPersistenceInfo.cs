using System;
using System.Collections.ObjectModel;
using FendaVia.Em2s;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Represents an event state information
    /// </summary>
    public interface IEventPersistenceInfo
    {
        /// <summary>
        /// Gets the persisted identifier of the event
        /// </summary>
        long Id { get;  set; }

        /// <summary>
        /// Gets the event detected time in local.
        /// </summary>
        DateTime DetectedTime { get; }

        /// <summary>
        /// Gets the event start time in UTC.
        /// </summary>
        DateTime StartTime { get; }

        /// <summary>
        /// Gets the event end time in UTC.
        /// </summary>
        DateTime EndTime { get; }

        /// <summary>
        /// Gets the event definition identifier
        /// </summary>
        Guid DefinitionId { get; }

        /// <summary>
        /// Gets the event data generator identifier
        /// </summary>
        Guid DataGeneratorId { get; }

        /// <summary>
        /// Gets the entity event identifier
        /// </summary>
        Guid EntityId { get; }

        /// <summary>
        /// Gets the event severity condition
        /// </summary>
        EventSeverity Severity { get; }

        /// <summary>
        /// Gets the status of an event.
        /// </summary>
        byte StatusId { get; }

        /// <summary>
        /// Gets the event quantification to target value from event definition.
        /// </summary>
        double Quantification { get; }

        /// <summary>
        /// Gets the event has been manually changed by a user.
        /// </summary>
        bool ManuallyChanged { get; }

        /// <summary>
        /// Gets all recorded occurrences of the event
        /// </summary>
        ReadOnlyCollection<EventOccurrence> Occurrences { get; }

        /// <summary>
        /// Clears the status history
        /// </summary>
        void ClearStatusHistory();
    }
}
