/*
 * Emails a publication as attachments, either one zip or each file of the folder, and sends a
 * separate copy of the message to every configured recipient. Validate checks recipient syntax on
 * its own; SavePublication does not call it, so sending does not depend on validation.
 */
namespace FendaVia.Influx {
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Net.Mail;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;
    using Microsoft.Extensions.Logging;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.Diagnostics;

    [DataContract(Namespace="http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "PublicationRepositoryMail")]
    public class PublicationRepositoryMail : PublicationRepository, IContextualValidatableObject {
        /// <summary>
        /// Starts with an empty recipient list, so SavePublication and Validate can iterate it on a
        /// freshly constructed instance.
        /// </summary>
        public PublicationRepositoryMail() {
            this.Recipients = new Collection<string>();
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "Recipients")]
        public Collection<string> Recipients {
            get;
            set;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "CompressPublication")]
        public bool CompressPublication {
            get;
            set;
        }

        public override void SavePublication(PublicationBase publication, string publicationDirectory, string publicationName, ILogger<PublicationBase> logger) {
            using (var message = new MailMessage()) {
                message.Subject = publication.Name;
                message.Body = SystemResourcesUI.PublicationMailMessage;
                message.IsBodyHtml = false;

                if (this.CompressPublication) {
                    string zipFileName = this.CreateZipFile(publicationDirectory, publicationName);

                    var attachment = new Attachment(zipFileName) {
                        Name = PathHelper.GetValidStringForFileName(Path.GetFileName(zipFileName))
                    };

                    message.Attachments.Add(attachment);
                } else {
                    // GetFiles returns only the top-level files, so content in subfolders is not
                    // attached.
                    foreach (string fileName in Directory.GetFiles(publicationDirectory)) {
                        var attachment = new Attachment(fileName);
                        // The name is passed through PathHelper so the recipient sees a valid file
                        // name.
                        attachment.Name = PathHelper.GetValidStringForFileName(Path.GetFileName(fileName));

                        message.Attachments.Add(attachment);
                    }
                }

                // Sent inside the using block, so the message and its attachments are still alive
                // while every copy goes out.
                this.SendMessageToRecipients(message);

                // Logged even when Recipients is empty and nothing was sent.
                logger.LogInformation("Messages sent for " + publication.Name);
            }
        }

        #region IValidatableObject Members

        /// <summary>
        /// Execute a validation.
        /// </summary>
        /// <param name="context">Validation context.</param>
        public void Validate(IObjectValidationContext context) {
            // Accepts a local part of letters, digits, underscore, hyphen, dot and plus. After the
            // at sign it takes either dot-terminated domain labels followed by a top-level part of
            // two or more letters, or a bracketed numeric form whose last group is one to three
            // digits, with an optional closing bracket.
            var regex = new Regex(@"^([a-zA-Z0-9_\-\.\+]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$");
            foreach (string recipient in this.Recipients) {
                if (!regex.IsMatch(recipient)) {
                    // Each bad recipient adds its own error, and checking continues through the
                    // rest of the list.
                    context.AddError(new ObjectValidationError(
                        ObjectValidationErrorType.Error,
                       StringHelper.FormatCurrentCulture(SystemResources.InvalidEmailValue, recipient)));
                }
            }
        }

        #endregion

        #region Non-public methods

        /// <summary>
        /// Reuses one message. Clearing To before each add means every recipient gets a message
        /// addressed only to them, and with N recipients Send runs N times.
        /// </summary>
        private void SendMessageToRecipients(MailMessage mailMessage) {
            foreach (string recipient in this.Recipients) {
                mailMessage.To.Clear();
                mailMessage.To.Add(recipient);
                EmailSender.Send(mailMessage);
            }
        }

        #endregion
    }
}
