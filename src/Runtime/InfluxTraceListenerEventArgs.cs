using System;
using System.Diagnostics;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// A trace event of the module, as a trace listener hands it on (e.g. to notify the clients, see
    /// <see cref="TraceNotification"/>).
    /// </summary>
    public class InfluxTraceListenerEventArgs : EventArgs
    {
        public InfluxTraceListenerEventArgs(string source, TraceEventType eventType, int id, string message)
            : this(DateTime.UtcNow, source, eventType, id, message)
        {
        }

        public InfluxTraceListenerEventArgs(DateTime time, string source, TraceEventType eventType, int id, string message)
        {
            Time = time;
            Source = source;
            EventType = eventType;
            Id = id;
            Message = message;
        }

        /// <summary>Gets the UTC time of the event.</summary>
        public DateTime Time { get; }

        public string Source { get; }

        public TraceEventType EventType { get; }

        public int Id { get; }

        public string Message { get; }
    }
}
