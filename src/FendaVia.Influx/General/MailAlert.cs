/*
 * Sends alert notifications by e-mail, optionally with rendered reports attached. SendBegin and
 * SendEnd build a plain-text body from the configured message plus one line per alarm. Send then
 * attaches each selected report, mails a copy to each recipient in turn, and deletes the temporary
 * report files. Reports are chosen by their SendOnRaise or SendOnClear flags, and are rendered for
 * the alarm start time on raise or the clear time on clear. Validation checks each recipient
 * address against a pattern.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Execution;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

namespace FendaVia.Influx
{
    [LocalizableDisplayName(typeof(SystemResources), "MailAlert")]
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class MailAlert : Alert
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        #region Datamembers

        /// <summary>
        /// Plain address strings; each one is checked in OnValidate and gets its own message.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "Recipients")]
        public Collection<string> Recipients { get; set; }

        /// <summary>
        /// Each entry names a report and how to render it, and says whether it goes with the raise
        /// mail, the clear mail, or both.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "Reports")]
        public Collection<MailAlertReport> Reports { get; set; }

        #endregion Datamembers

        public MailAlert()
        {
            Recipients = new Collection<string>();
            Reports = new Collection<MailAlertReport>();
            // Replaces the base defaults with new bodies whose Send is false, so a new mail alert
            // sends neither start nor stop mail until it is enabled.
            BodyWhenAlertStarts = new AlertMessageBody();
            BodyWhenAlertStops = new AlertMessageBody();
        }

        #region Validate

        #region Protected

        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            // Accepts a local part of letters, digits and _ - . +, then @, then either dotted
            // domain labels or a bracketed numeric prefix, ending in two or more letters or one to
            // three digits.
            Regex _reg = new Regex(@"^([a-zA-Z0-9_\-\.\+]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$");

            foreach (var recipient in Recipients)
            {
                // Each invalid address adds its own error, so all bad entries are reported
                // together.
                if (!_reg.IsMatch(recipient))
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, StringHelper.FormatCurrentCulture(SystemResources.InvalidEmailValue, recipient)));
                }
            }
        }

        #endregion Protected
        #endregion Validate

        #region Protected

        protected override void SendBegin(IInfluxTaskExecutionContext context, DateTime alertStartTime, string message, AlarmSample[] activeAlarms)
        {
            // The start subject is the alert name alone.
            var subject = Name;

            var sb = new StringBuilder();
            sb.Append(message);

            // AppendLine of a newline leaves a blank line between the message text and the alarm
            // list.
            sb.AppendLine(Environment.NewLine);

            sb.AppendLine(SystemResources.AlarmsLabel);
            foreach (var alarm in activeAlarms)
            {
                // One line per alarm: its name, then its start converted to local time and
                // formatted for the current culture.
                sb.AppendLine(String.Format(CultureInfo.CurrentCulture,
                    "{0} : {1}", alarm.Alarm.Name, alarm.StartTime.ToLocalTime()));
            }

            // Send Mail
            Send(subject, sb.ToString(), Reports.Where(r => r.SendOnRaise), alertStartTime);
        }

        protected override void SendEnd(IInfluxTaskExecutionContext context, DateTime alertStartTime, DateTime alertEndTime, string message, AlarmSample[] alarms)
        {
            // The stop subject comes from a localized format that includes the alert name.
            var subject = StringHelper.FormatCurrentUICulture(SystemResources.AlertEndSubject, Name);

            var sb = new StringBuilder();
            sb.Append(message);

            sb.AppendLine(Environment.NewLine);

            sb.AppendLine(SystemResources.AlarmsLabel);
            foreach (var alarm in alarms)
            {
                // Stop lines add the end time, with both times shown in local time.
                sb.AppendLine(String.Format(CultureInfo.CurrentCulture,
                    "{0} : {1} - {2}", alarm.Alarm.Name, alarm.StartTime.ToLocalTime(), alarm.EndTime.ToNullableLocalTime()));
            }

            // Send Mail
            Send(subject, sb.ToString(), Reports.Where(r => r.SendOnClear), alertEndTime);
        }
        #endregion Protected

        /// <summary>
        /// reportTime becomes every report's forecast time. Reports are rendered and attached
        /// first, and the same message goes to every recipient. The files are deleted only after
        /// the using block disposes the message and its attachments, which releases their file
        /// handles.
        /// </summary>
        protected void Send(string subject, string message, IEnumerable<MailAlertReport> reports, DateTime reportTime)
        {
            var reportAttachments = new List<ReportAttachement>();

            using (var mailMessage = new MailMessage())
            {
                mailMessage.Subject = subject;
                mailMessage.Body = message;
                mailMessage.IsBodyHtml = false;

                foreach (var report in reports)
                {
                    var reportAttachement = GenerateReport(report, reportTime);
                    // A null result means no report was set or rendering failed; the mail is still
                    // sent without that attachment.
                    if (reportAttachement != null)
                    {
                        reportAttachments.Add(reportAttachement);

                        // Name makes the attachment show the renderer's report name instead of the
                        // temporary file's name.
                        mailMessage.Attachments.Add(
                            new Attachment(reportAttachement.FilePath) { Name = reportAttachement.ReportName }
                            );
                    }
                }

                SendMessageToRecipients(mailMessage);
            }

            // Delete report files
            reportAttachments.ForEach(r => File.Delete(r.FilePath));
        }

        #region Private

        #region Private method
        private void SendMessageToRecipients(MailMessage mailMessage)
        {
            foreach (var recipient in Recipients)
            {
                // Clearing To before each add sends a separate message to each recipient,
                // addressed only to that recipient.
                mailMessage.To.Clear();
                mailMessage.To.Add(recipient);
                EmailSender.Send(mailMessage);
            }
        }

        /// <summary>
        /// Returns null when no report is set or rendering fails. A failure is logged with the
        /// alert and report names, and the mail is not stopped.
        /// </summary>
        private ReportAttachement GenerateReport(MailAlertReport alertReport, DateTime time)
        {
            if (alertReport.Report != null)
            {
                try
                {
                    // Renders around the given time using the configured hindcast and forecast
                    // durations and the configured format.
                    var reportRenderQuery = new ReportRenderQuery
                    {
                        TimeOfForecast = time,
                        Forecast = alertReport.ForecastDuration,
                        Hindcast = alertReport.HindcastDuration,
                        RenderFormat = alertReport.Format
                    };

                    var reportRender = alertReport.Report.GetReportRender();
                    byte[] reportBytes = reportRender.RenderReport(reportRenderQuery);
                    string reportName = reportRender.GetReportFileName(reportRenderQuery);

                    // The rendered bytes go to a temporary file, which Send deletes after mailing.
                    string attachementFile = InfluxEnvironment.GetTemporaryFilePath();

                    File.WriteAllBytes(attachementFile, reportBytes);

                    return new ReportAttachement(attachementFile, reportName);
                }
                catch (Exception ex)
                {
                    TraceSource.TraceError(StringHelper.FormatCurrentCulture(SystemResources.ErrorProcessingMailReport, Name, alertReport.Report.Name));
                    TraceSource.TraceException(ex);
                }
            }

            return null;
        }

        #endregion Private method
        #endregion Private

        /// <summary>
        /// Pairs a temporary file path with the name shown for the attachment.
        /// </summary>
        private class ReportAttachement
        {
            public ReportAttachement(string filePath, string name)
            {
                FilePath = filePath;
                ReportName = name;
            }

            public string FilePath { get; private set; }

            public string ReportName { get; private set; }
        }
    }
}
