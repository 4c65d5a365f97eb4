using System;
using System.Diagnostics;
using System.Linq;

namespace FendaVia.Influx
{
    /// <summary>
    /// Sends SMS campaigns through the registered <see cref="ISmsService"/>, leaving out the recipients without number.
    /// </summary>
    public static class SmsSender
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        /// <summary>
        /// Sends <paramref name="message"/> with <paramref name="smsService"/>.
        /// Failures are traced, not thrown, so that an alert never stops the task that raises it.
        /// </summary>
        public static void SendSmsCampaign(ISmsService smsService, SmsMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (smsService == null)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "No SMS service is registered: the SMS is not sent.");
                return;
            }

            message.Recipients.RemoveAll(r => r == null || string.IsNullOrWhiteSpace(r.MobilePhoneNumber));
            if (message.Recipients.Count == 0)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "SMS without recipient: nothing is sent.");
                return;
            }

            try
            {
                smsService.SendSmsCampaign(message);
                TraceSource.TraceEvent(TraceEventType.Information, 0,
                    "SMS sent to " + string.Join(", ", message.Recipients.Select(r => r.MobilePhoneNumber)));
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Error while sending SMS: " + ex);
            }
        }
    }
}
