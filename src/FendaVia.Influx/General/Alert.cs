/*
 * Decides on each execution pass whether an alert starts or stops, and hands the outgoing
 * notification to a subclass through SendBegin or SendEnd. ProcessAlert runs every Conditions
 * query over the active alarms. It raises the alert once the earliest matching alarm has lasted
 * DetectionDelay, and clears it on the first pass where nothing matches. A notification is sent
 * only when the message body for that transition has Send set. IsAlertRaised and LastRaisedTime
 * carry state between passes as execution data, while the other members are configuration.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Influx.Execution;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx
{
    [DataContract(Name = "Alert", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResources), "Alert")]
    public abstract class Alert : InfluxEntity
    {
        #region Data member

        [DataMember]
        [ConfigurationPersistableAttribute]
        [LocalizableDisplayNameAttribute(typeof(SystemResources), "DetectionDelay")]
        [PositiveValue(true)]
        public TimeSpan DetectionDelay { get; set; }

        [DataMember]
        [ConfigurationPersistableAttribute]
        [LocalizableDisplayNameAttribute(typeof(SystemResources), "Conditions")]
        public Collection<AlertQuery> Conditions { get; set; }

        [DataMember]
        [ConfigurationPersistableAttribute]
        [LocalizableDisplayNameAttribute(typeof(SystemResources), "BodyWhenAlertStarts")]
        [Required]
        public AlertMessageBody BodyWhenAlertStarts { get; set; }

        [DataMember]
        [ConfigurationPersistableAttribute]
        [LocalizableDisplayNameAttribute(typeof(SystemResources), "BodyWhenAlertStops")]
        [Required]
        public AlertMessageBody BodyWhenAlertStops { get; set; }

        /// <summary>
        /// Changes only inside ProcessAlert; the calling task saves an alert whenever this value
        /// flips.
        /// </summary>
        [ExecutionPersistable]
        public bool IsAlertRaised { get; set; }

        /// <summary>
        /// Set only when the alert is raised, and later used as the start of the archived-alarm
        /// window in the stop notification.
        /// </summary>
        [ExecutionPersistable]
        public DateTime LastRaisedTime { get; set; }
        #endregion

        /// <summary>
        /// The defaults are a one-minute delay, the start message enabled, the stop message
        /// disabled, and LastRaisedTime at midnight UTC of the current day.
        /// </summary>
        protected Alert()
        {
            Conditions = new Collection<AlertQuery>();
            IsAlertRaised = false;
            DetectionDelay = TimeSpan.FromMinutes(1);
            BodyWhenAlertStarts = new AlertMessageBody() { Send = true };
            BodyWhenAlertStops = new AlertMessageBody() { Send = false };
            LastRaisedTime = DateTime.UtcNow.Date;
        }

        #region protected

        protected abstract void SendBegin(IInfluxTaskExecutionContext context, DateTime alertStartTime, string message, AlarmSample[] activeAlarms);

        protected abstract void SendEnd(IInfluxTaskExecutionContext context, DateTime alertStartTime, DateTime alertEndTime, string message, AlarmSample[] alarms);

        protected override void OnValidate(IObjectValidationContext context)
        {
            ValidationHelper.IsNotNull(context);
            base.OnValidate(context);

            // An alert without conditions can never match an alarm, so validation rejects both a
            // null and an empty collection.
            if (Conditions == null || Conditions.Count == 0)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, SystemResources.MissingAlertCondition));
            }
        }
        #endregion

        internal void ProcessAlert(IInfluxTaskExecutionContext context, AlarmSample[] activeAlarms)
        {
            // Distinct merges an alarm matched by several conditions into one entry, and ToArray
            // evaluates the lazy condition queries once.
            var conditionnedAlarms = Conditions
                .SelectMany(c => c.IsVerified(activeAlarms))
                .Distinct()
                .ToArray();

            // Only an alert that is not yet raised can start, so an alarm that keeps going does
            // not resend the start message on each pass.
            if (conditionnedAlarms.Length > 0 && !IsAlertRaised)
            {
                var alarmStartTime = conditionnedAlarms.Min(a => a.StartTime);

                // Example: the earliest matching alarm starts at 10:00 with a one-minute delay. A
                // pass at 10:00:30 does nothing and the alert stays unraised, so the check repeats
                // next pass; a pass at 10:01 or later raises it.
                if (alarmStartTime + DetectionDelay <= context.CurrentTime)
                {
                    if (BodyWhenAlertStarts.Send)
                    {
                        var message = BodyWhenAlertStarts.GetMessage(
                            false,
                            context.CurrentTime, context.CurrentTime);
                        // The earliest alarm start, not the current time, is passed as the alert
                        // start.
                        SendBegin(context, alarmStartTime, message, conditionnedAlarms);
                    }
                    // The raised state is set even when no start message is sent.
                    IsAlertRaised = true;
                    LastRaisedTime = context.CurrentTime;
                }
            }

            // Cannot run in the same pass as the start branch, because it needs zero matches.
            if (conditionnedAlarms.Length == 0 && IsAlertRaised)
            {
                if (BodyWhenAlertStops.Send)
                {
                    var startTime = LastRaisedTime;
                    var endTime = context.CurrentTime;

                    // Keeps the query window at least one second wide: an alert raised and cleared
                    // at 10:05:00 queries 10:04:59 to 10:05:00.
                    if (startTime >= endTime) startTime = endTime.AddSeconds(-1);

                    var alertManager = context.ServiceProvider.GetService<IAlarmManager>();

                    // Alarms archived within the raised window are queried because no matching
                    // alarm is active any more.
                    var archivedAlarms = alertManager.Get(new AlarmSampleQuery
                    {
                        StartTime = startTime,
                        EndTime = endTime,
                        Status = AlarmStatusFilter.Archived
                    });

                    // Uses the same condition filtering as for active alarms, so the stop message
                    // lists only alarms this alert matches.
                    var archivedConditionnedAlarms = Conditions.SelectMany(c => c.IsVerified(archivedAlarms))
                        .Distinct()
                        .ToArray();               

                    var message = BodyWhenAlertStops.GetMessage(
                        true,
                        startTime, endTime);
                    SendEnd(context, startTime, endTime, message, archivedConditionnedAlarms);
                }
                // Cleared even when no stop message is sent.
                IsAlertRaised = false;
            }
        }
    }
}
