using System.Collections.Generic;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Event occurrence quantification method
    /// </summary>
    public interface IEventOccurrenceQuantificationMethod
    {
        /// <summary>
        /// Compute the occurrence quantification of an event
        /// </summary>
        /// <param name="data">The event data</param>
        /// <returns>Returns the event occurrence quantification</returns>
        double Compute(IEnumerable<EventData> data);
    }
}
