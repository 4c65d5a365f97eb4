/*
 * A configured SMS recipient: a mobile number and a name, both persisted with the alert
 * configuration. SmsAlert reads only the number.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace FendaVia.Influx
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResources), "SmsAlertRecipient")]
    public class SmsAlertRecipient
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        #region Datamembers

        /// <summary>
        /// Copied unchanged into the SmsRecipient built for each send.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "MobilePhoneNumber")]
        public string MobilePhoneNumber { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "Name")]
        public string Name { get; set; }

        #endregion Datamembers

        public SmsAlertRecipient()
        {
        }
    }
}
