/*
 * Exposes alarm queries and acknowledgement over an IAlarmManager, converting the returned samples
 * into serializable AlarmItem arrays.
 */
using FendaVia.Em2s.Alarms;

namespace FendaVia.Influx.Execution
{
    internal class AlarmService
    {
        private readonly IAlarmManager alarmManager;
        
        public AlarmService(IAlarmManager alarmManager)
        {
            this.alarmManager = alarmManager;
        }
        
        public AlarmItem[] GetActiveAlarms()
        {
            var alarms = alarmManager.Get(new AlarmSampleQuery
            {
                Status = AlarmStatusFilter.Current
            });

            return alarms.Select(a => new AlarmItem(a)).ToArray();
        }

        /// <summary>
        /// Returns previous alarms; the time window is passed to the manager unchanged.
        /// </summary>
        public AlarmItem[] GetAlarms(DateTime startTime, DateTime endTime)
        {
            var alarms = alarmManager.Get(new AlarmSampleQuery
            {
                Status = AlarmStatusFilter.Previous,
                StartTime = startTime,
                EndTime = endTime,
            });

            return alarms.Select(a => new AlarmItem(a)).ToArray();
        }

        public void AcknowledgeAlarm(long alarmId, string userName)
        {
            // Only current alarms are searched. An id that is unknown or that belongs to a
            // previous alarm is ignored without error, and SingleOrDefault throws if two current
            // samples share the id.
            var alarmSample = alarmManager.Get(new AlarmSampleQuery { Status = AlarmStatusFilter.Current }).SingleOrDefault(e => e.Id == alarmId);

            if (alarmSample != null)
            {
                alarmManager.Acknowledge(alarmSample, userName);
            }
        }
    }
}
