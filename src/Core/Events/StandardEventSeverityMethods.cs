using System;
using System.Collections.Generic;
using FendaVia.Em2s;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Contains methods to create instances of the predefined severity methods.
    /// </summary>
    public static class StandardEventSeverityMethods
    {
        /// <summary>
        /// The lambda parameter receives the Event; these methods return a fixed severity whatever
        /// the event holds.
        /// </summary>
        private static readonly IEventSeverityMethod critical = new StandardEventSeverityMethod(
            occurrences => EventSeverity.Critical
        );

        private static readonly IEventSeverityMethod warning = new StandardEventSeverityMethod(
            occurrences => EventSeverity.Warning
        );

        /// <summary>
        /// Gets an instance of a critical severity method.
        /// </summary>
        public static IEventSeverityMethod Critical => critical;

        /// <summary>
        /// Gets an instance of a warning severity method.
        /// </summary>
        public static IEventSeverityMethod Warning => warning;

        private sealed class StandardEventSeverityMethod : IEventSeverityMethod
        {
            private readonly Func<Event, EventSeverity> method;

            public StandardEventSeverityMethod(Func<Event, EventSeverity> method)
            {
                ValidationHelper.IsNotNull(method, null);

                this.method = method;
            }

            /// <summary>
            /// The event must be non-null even though the built-in methods ignore it, and only the
            /// event reaches the delegate, not eventData.
            /// </summary>
            public EventSeverity Compute(Event @event, IReadOnlyList<EventData> eventData)
            {
                ValidationHelper.IsNotNull(@event, null);

                return this.method(@event);
            }
        }
    }
}
