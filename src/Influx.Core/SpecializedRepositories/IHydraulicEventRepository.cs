using System;
using System.Collections.Generic;

namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    ///     Represents service based on DB repository facilitating CRUD management of hydraulic events.
    /// </summary>
    public interface IHydraulicEventRepository
    {
        /// <summary>
        ///     Get <see cref="HydraulicEvent" /> corresponding to given input query.
        /// </summary>
        /// <param name="query">The input query.</param>
        IReadOnlyList<HydraulicEvent> Get(HydraulicEventQuery query);

        /// <summary>
        ///     Get the specified <see cref="HydraulicEvent" />.
        /// </summary>
        /// <param name="eventId">The hydraulic event identifier.</param>
        HydraulicEvent Get(Guid eventId);

        /// <summary>
        ///     Save the <see cref="HydraulicEvent" />
        /// </summary>
        /// <remarks>This should be called only when source is confirmed, in case of rain events, not for wave simulation.</remarks>
        /// <param name="hydraulicEvent">The hydraulic event to save.</param>
        void Save(HydraulicEvent hydraulicEvent);

        /// <summary>Delete both <see cref="HydraulicEvent" /> and related information.</summary>
        /// <param name="eventIds">The hydraulic event identifiers.</param>
        void Delete(IEnumerable<Guid> eventIds);

        /// <summary>Saves multiple <see cref="HydraulicEvent" />s.</summary>
        void Save(IEnumerable<HydraulicEvent> hydraulicEvents);
    }
}
