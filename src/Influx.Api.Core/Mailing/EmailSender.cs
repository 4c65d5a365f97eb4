using System;
using System.Diagnostics;
using System.Net.Mail;

namespace FendaVia.Influx
{
    /// <summary>
    /// Sends the module's mails (alerts, publications, event workflows) through an <see cref="ISmtpMailSender"/>,
    /// by default the SMTP server of the application's configuration.
    /// </summary>
    public static class EmailSender
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        private static ISmtpMailSender sender = new SmtpMailSender();

        /// <summary>
        /// Gets or sets the sender used by <see cref="Send"/> (a host may replace the SMTP one).
        /// </summary>
        public static ISmtpMailSender Sender
        {
            get => sender;
            set => sender = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// Sends <paramref name="message"/> to its recipients.
        /// </summary>
        public static void Send(MailMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (message.To.Count == 0 && message.CC.Count == 0 && message.Bcc.Count == 0)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "Mail '" + message.Subject + "' without recipient: nothing is sent.");
                return;
            }

            sender.SendMailMessage(message);
            TraceSource.TraceEvent(TraceEventType.Information, 0, "Mail '" + message.Subject + "' sent to " + message.To);
        }
    }
}
