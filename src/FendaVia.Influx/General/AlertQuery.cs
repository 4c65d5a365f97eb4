/*
 * Base for alert conditions: IsVerified returns the subset of the given alarms that satisfy the
 * condition.
 */
using FendaVia.Em2s.Alarms;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FendaVia.Influx
{
    [DataContract(Name = "AlertQuery", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public abstract class AlertQuery
    {
        public abstract IEnumerable<AlarmSample> IsVerified(IEnumerable<AlarmSample> activeAlarms);
    }
}
