/*
 * Pushed by ClientTimeNotificationService, where Time and SimulationEndTime share the rounded
 * current time and SimulationStartTime is ten years before today.
 */
using System.Runtime.Serialization;

namespace FendaVia.Influx.Execution
{
    [DataContract(Namespace = InfluxNamespaces.Influx10Namespace)]
    public class ClientTimeNotification : Notification
    {
        [DataMember]
        public DateTime Time { get; set; }

        [DataMember]
        public DateTime SimulationEndTime { get; set; }

        [DataMember]
        public DateTime SimulationStartTime { get; set; }
    }
}
