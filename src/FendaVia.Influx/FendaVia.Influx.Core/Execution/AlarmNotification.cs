/*
 * Carries the counts that AlarmHelper.PushNotification computes from the current alarm samples and
 * sends on the "System" channel.
 */
using System.Runtime.Serialization;

namespace FendaVia.Influx.Execution
{
    [DataContract(Namespace = InfluxNamespaces.Influx10Namespace)]
    public class AlarmNotification : Notification
    {
        [DataMember]
        public int ActiveAlarmsCount { get; set; }

        [DataMember]
        public int NonAcknoledgedAlarmsCount { get; set; }
    }
}
