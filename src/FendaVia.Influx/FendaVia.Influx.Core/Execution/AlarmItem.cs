/*
 * Flattens an AlarmSample and its alarm into a data-contract item for serialization. Times,
 * identity and acknowledgement state are copied once at construction, so later changes to the
 * sample do not show up here.
 */
using System.Runtime.Serialization;
using System;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution
{
    [DataContract(Namespace = InfluxNamespaces.Influx10Namespace)]
    public class AlarmItem
    {
        public AlarmItem(AlarmSample alarmSample)
        {
            Name = alarmSample.Alarm.Name;
            StartTime = alarmSample.StartTime;
            EndTime = alarmSample.EndTime;
            Id = alarmSample.Id;
            AcknowledgeTime = alarmSample.AcknowledgeTime;
            AcknowledgeUserName = alarmSample.AcknowledgeUserName;
            IsAcknowledge = alarmSample.IsAcknowledge;
            IsActive = alarmSample.IsActive;

            // Mnemonic, Description and IsCritical are filled only for scalar time-series alarms;
            // for any other alarm type they stay null and false.
            if (alarmSample.Alarm is ScalarTimeSeriesAlarm sa)
            {
                Mnemonic = sa.Mnemonic;
                Description = sa.Description;
                IsCritical = sa.Level == AlarmLevel.Critical;
            }
        }

        /// <summary>Default constructor required for serialization.</summary>
        public AlarmItem()
        { }
        
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// A null value here matches the samples that AlarmHelper counts as not acknowledged.
        /// </summary>
        [DataMember]
        public DateTime? AcknowledgeTime { get; set; }

        [DataMember]
        public string AcknowledgeUserName { get; set; }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public bool IsAcknowledge { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// True only when the source alarm is a ScalarTimeSeriesAlarm at AlarmLevel.Critical.
        /// </summary>
        [DataMember]
        public bool IsCritical { get; set; }

        [DataMember]
        public string Mnemonic { get; set; }
    }
}
