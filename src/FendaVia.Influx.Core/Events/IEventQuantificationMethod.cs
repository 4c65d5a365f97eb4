using System.Collections.Generic;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Event quantification method.
    /// </summary>
    public interface IEventQuantificationMethod
    {
        /// <summary>
        /// Compute the quantification of an event occurrence.
        /// </summary>
        /// <param name="occurrences">The event occurrences.</param>
        /// <returns>The event quantifications.</returns>
        double Compute(IEnumerable<EventOccurrence> occurrences);
    }
}
