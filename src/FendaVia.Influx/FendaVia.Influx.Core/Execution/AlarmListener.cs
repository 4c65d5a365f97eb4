/*
 * Reacts to alarm raise, end and acknowledge events by rebroadcasting the full alarm counts
 * through AlarmHelper.PushNotification. The event arguments are ignored, so every call resends a
 * fresh snapshot rather than a change.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Execution;

namespace FendaVia.Influx.Execution
{
    public sealed class AlarmListener : IAlarmListener
    {
        private readonly INotificationManager notificationManager;
        private readonly IExecutionApplication executionApplication;
    
        public AlarmListener(INotificationManager notificationManager, IExecutionApplication executionApplication)
        {
            this.notificationManager = notificationManager;
            this.executionApplication = executionApplication;
        }
        
        public void Acknowledge(AlarmSample sample, string userName)
        {
            PushNotification();
        }

        public void End(IAlarm alarm)
        {
            PushNotification();
        }

        public void Raise(IAlarm alarm)
        {
            PushNotification();
        }
        
        /// <summary>
        /// The IAlarmManager is looked up from the execution manager's entity store on each call
        /// rather than being cached in the constructor.
        /// </summary>
        private void PushNotification()
        {
            AlarmHelper.PushNotification(executionApplication.ExecutionManager.EntityStore.GetService<IAlarmManager>(), notificationManager);
        }
    }
}
