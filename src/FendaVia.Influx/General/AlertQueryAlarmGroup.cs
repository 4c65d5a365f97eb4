/*
 * Alert condition that matches alarms by group name, ignoring case, and can narrow the match to
 * warning or critical level.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResources), "AlertQueryAlarmGroup")]
    public class AlertQueryAlarmGroup : AlertQuery
    {
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "GroupName")]
        [Required]
        public string GroupName { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "AlarmLevel")]
        public AlertQueryAlarmGroupLevel AlarmLevel { get; set; }

        public AlertQueryAlarmGroup()
        {
            // All applies no level filter, so a new condition matches every level within the
            // group.
            AlarmLevel = AlertQueryAlarmGroupLevel.All;
        }

        public override IEnumerable<AlarmSample> IsVerified(IEnumerable<AlarmSample> activeAlarms)
        {
            IEnumerable<AlarmSample> conditionnedAlarms;

            // Alarms with no group name are dropped first. Names are then compared ignoring case,
            // so "Pumps" matches "PUMPS".
            conditionnedAlarms = activeAlarms.Where(a => !string.IsNullOrEmpty((string)a.Alarm.GroupName))
                .Where(a => a.Alarm.GroupName.Value.Equals(GroupName, StringComparison.OrdinalIgnoreCase));

            // Any level setting other than Warning or Critical, including All, leaves the name
            // matches unfiltered.
            if (AlarmLevel == AlertQueryAlarmGroupLevel.Warning)
            {
                conditionnedAlarms = conditionnedAlarms.Where(a => a.Alarm.Level == FendaVia.Em2s.Alarms.AlarmLevel.Warning);
            }
            else if (AlarmLevel == AlertQueryAlarmGroupLevel.Critical)
            {
                conditionnedAlarms = conditionnedAlarms.Where(a => a.Alarm.Level == FendaVia.Em2s.Alarms.AlarmLevel.Critical);
            }
            // Returned unevaluated; Alert materializes it after combining all conditions.
            return conditionnedAlarms;
        }
    }
}
