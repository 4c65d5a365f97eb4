namespace FendaVia.Influx
{
    /// <summary>
    /// A recipient of a <see cref="SmsMessage"/>.
    /// </summary>
    public class SmsRecipient
    {
        /// <summary>
        /// Gets or sets the mobile phone number the SMS is sent to.
        /// </summary>
        public string MobilePhoneNumber { get; set; }
    }
}
