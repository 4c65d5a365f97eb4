using System.Collections.Generic;

namespace FendaVia.Influx
{
    /// <summary>
    /// A SMS campaign: one text sent to several recipients through an <see cref="ISmsService"/>.
    /// </summary>
    public class SmsMessage
    {
        public SmsMessage()
        {
            Recipients = new List<SmsRecipient>();
        }

        /// <summary>
        /// Gets or sets the text of the SMS.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets the recipients of the SMS.
        /// </summary>
        public List<SmsRecipient> Recipients { get; }
    }
}
