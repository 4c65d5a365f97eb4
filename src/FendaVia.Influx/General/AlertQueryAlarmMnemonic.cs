/*
 * Alert condition that matches alarms whose mnemonic equals the configured Mnemonic, ignoring
 * case.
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
    [LocalizableDisplayName(typeof(SystemResources), "AlertQueryAlarmMnemonic")]
    public class AlertQueryAlarmMnemonic : AlertQuery
    {
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "Mnemonic")]
        [Required]
        public string Mnemonic { get; set; }

        public override IEnumerable<AlarmSample> IsVerified(IEnumerable<AlarmSample> activeAlarms)
        {
            // Alarms with a null or empty mnemonic are skipped before comparing. If Mnemonic
            // itself is null, string.Equals returns false and nothing matches.
            IEnumerable<AlarmSample> conditionnedAlarms = activeAlarms.Where(a => !string.IsNullOrEmpty(a.Alarm.Mnemonic))
                .Where(a => a.Alarm.Mnemonic.Equals(Mnemonic, StringComparison.OrdinalIgnoreCase));

            // The result is lazy; Alert calls ToArray after combining conditions.
            return conditionnedAlarms;
        }
    }
}
