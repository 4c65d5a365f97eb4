/*
 * Carries one trace event to clients as a serializable notification. The constructor copies the
 * time, id, source, event type and message from the listener's event arguments into data members,
 * and the inherited NotificationType serializes as "TraceNotification".
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Execution
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class TraceNotification : Notification
    {
        /// <summary>
        /// The copy takes the values of these five fields, so the notification no longer depends on
        /// the event arguments object.
        /// </summary>
        public TraceNotification(InfluxTraceListenerEventArgs e)
        {
            this.Time = e.Time;
            this.Id = e.Id;
            this.Source = e.Source;
            this.EventType = e.EventType;
            this.Message = e.Message;
        }

        [DataMember]
        public DateTime Time
        {
            get;
            set;
        }

        [DataMember]
        public int Id
        {
            get;
            set;
        }

        [DataMember]
        public string Source
        {
            get;
            set;
        }

        [DataMember]
        public TraceEventType EventType
        {
            get;
            set;
        }

        [DataMember]
        public string Message
        {
            get;
            set;
        }
    }
}
