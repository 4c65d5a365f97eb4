using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Enumeration of event severities
    /// </summary>
    [DataContract(Namespace = Em2sInfluxConstants.Namespace)]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventSeverity))]
    public enum EventSeverity
    {
        /// <summary>
        /// Critical
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EventsResourcesUI), nameof(Critical))]
        Critical = 0,

        /// <summary>
        /// Warning
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EventsResourcesUI), nameof(Warning))]
        Warning = 1,

        /// <summary>
        /// Information
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EventsResourcesUI), nameof(Information))]
        Information = 2
    }
}
