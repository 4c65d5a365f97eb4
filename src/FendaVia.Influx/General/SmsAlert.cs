/*
 * Sends alert notifications as a single SMS campaign to all configured recipients. Start and stop
 * both send only the configured message text; the alarm list and times that Alert passes in are
 * not included. The SMS service is looked up from the execution context on every send.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Execution;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx
{
    [LocalizableDisplayName(typeof(SystemResources), "SmsAlert")]
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class SmsAlert : Alert
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        #region Datamembers

        /// <summary>
        /// Only each recipient's mobile number is used when sending.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "Recipients")]
        public Collection<SmsAlertRecipient> Recipients { get; set; }

        #endregion Datamembers

        public SmsAlert()
        {
            Recipients = new Collection<SmsAlertRecipient>();
        }

        #region Protected

        protected override void SendBegin(IInfluxTaskExecutionContext context, DateTime alertStartTime, string message, AlarmSample[] activeAlarms)
        {
            var smsService = context.ServiceProvider.GetService<ISmsService>();
            SendMessageToRecipients(smsService, message);
        }

        protected override void SendEnd(IInfluxTaskExecutionContext context, DateTime alertStartTime, DateTime alertEndTime, string message, AlarmSample[] alarms)
        {
            var smsService = context.ServiceProvider.GetService<ISmsService>();
            SendMessageToRecipients(smsService, message);
        }

        private void SendMessageToRecipients(ISmsService smsService, string messageBody)
        {
            // One message carries every recipient's number, so all recipients get the same text in
            // a single SendSmsCampaign call.
            var message = new SmsMessage();
            message.Message = messageBody;

            message.Recipients.AddRange(Recipients.Select(r =>
                new SmsRecipient { MobilePhoneNumber = r.MobilePhoneNumber }));
            SmsSender.SendSmsCampaign(smsService, message);

        }
        #endregion Protected
    }
}
