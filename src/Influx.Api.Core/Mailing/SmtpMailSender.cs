/*
 * Sends a mail message through an SMTP server whose address, port, SSL flag, credentials and
 * default From and Reply-To addresses come from a configuration supplier. The supplier is called
 * on every send, so each message uses whatever configuration it returns at that moment.
 */
using System;
using System.Net;
using System.Net.Mail;
using FendaVia.Influx.ApplicationConfiguration;

namespace FendaVia.Influx
{
    /// <summary>
    /// <see cref="ISmtpMailSender"/> sending through the SMTP server of the application's configuration
    /// (<see cref="InfluxSmtpConfiguration"/>).
    /// </summary>
    public class SmtpMailSender : ISmtpMailSender
    {
        private readonly Func<InfluxSmtpConfiguration> configuration;

        public SmtpMailSender()
            : this(() => InfluxEnvironment.ApplicationConfiguration?.Smtp)
        {
        }

        public SmtpMailSender(Func<InfluxSmtpConfiguration> configuration)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public void SendMailMessage(MailMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // A missing configuration falls back to a newly built InfluxSmtpConfiguration, so a
            // null from the supplier does not fail here.
            var smtp = configuration() ?? new InfluxSmtpConfiguration();

            // The configured addresses only fill in what the caller left unset, and they are
            // written into the caller's message: a From or Reply-To already present is kept.
            if (message.From == null && !string.IsNullOrWhiteSpace(smtp.FromAddress))
            {
                message.From = new MailAddress(smtp.FromAddress);
            }

            if (message.ReplyToList.Count == 0 && !string.IsNullOrWhiteSpace(smtp.ReplyAddress))
            {
                message.ReplyToList.Add(new MailAddress(smtp.ReplyAddress));
            }

            // A new SmtpClient is created and disposed for each message.
            using (var client = new SmtpClient(smtp.ServerAddress, smtp.Port))
            {
                client.EnableSsl = smtp.UseSSL;
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                // Credentials are set only when a user name is configured; otherwise the client
                // keeps its default credential settings.
                if (!string.IsNullOrEmpty(smtp.UserName))
                {
                    client.UseDefaultCredentials = false;
                    client.Credentials = new NetworkCredential(smtp.UserName, smtp.Password);
                }

                client.Send(message);
            }
        }
    }
}
