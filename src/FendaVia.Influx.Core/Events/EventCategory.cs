using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Enumeration of event categories
    /// </summary>
    [DataContract(Namespace = Em2sInfluxConstants.Namespace)]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventCategory))]
    public enum EventCategory
    {
        /// <summary>
        /// Process events.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EventsResourcesUI), nameof(Process))]
        Process = 0,

        /// <summary>
        /// System events
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EventsResourcesUI), "Critical")]
        System = 1
    }
}
