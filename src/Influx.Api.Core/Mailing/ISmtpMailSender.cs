/*
 * Sends one System.Net.Mail MailMessage through an SMTP sender.
 */
using System.Net.Mail;

namespace FendaVia.Influx
{
    public interface ISmtpMailSender
    {
        void SendMailMessage(MailMessage message);
    }
}
