/*
 * Data contract form of a user validation rule exchanged with clients. It carries the target
 * series, a time window, the action and a formatted replace value. EndTime and IsActive are
 * computed on read and are not serialized.
 */
namespace FendaVia.Influx.Execution
{
    using System;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Influx.Client;

    /// <summary>
    /// <see cref="UserDataValidationRule"/> version fit for client-server exchange.
    /// </summary>
    [DataContract(Namespace = XmlNamespace.Influx1)]
    public class ClientUserDataValidationRule
    {
        private DateTime startTime;

        public ClientUserDataValidationRule()
        {
        }

        [DataMember]
        public Guid TimeSeriesId { get; set; }

        [DataMember]
        public string TimeSeriesName { get; set; }

        [DataMember]
        public string TimeSeriesPath { get; set; }

        [DataMember]
        public string UserDescription { get; set; }

        [DataMember]
        public DateTime StartTime
        {
            get
            {
                return this.startTime;
            }

            set
            {
                // Before the start time is stored, it goes through the same no-millisecond and UTC
                // checks used by UserDataValidationRule.
                ValidationHelper.HasNoMillisecond(value);
                ValidationHelper.IsUtcDateTime(value);
                this.startTime = value;
            }
        }

        [DataMember]
        public TimeSpan Duration { get; set; }

        public DateTime EndTime => this.StartTime + this.Duration;

        [DataMember]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// A rule is active only while it is enabled and its end time is still ahead of the UTC
        /// clock. Example: start 08:00 with a duration of 2h is active at 09:30 but not at 10:00.
        /// </summary>
        public bool IsActive => this.EndTime > DateTime.UtcNow && this.IsEnabled;

        [DataMember]
        public UserDataValidationRuleType Action { get; set; }

        [DataMember]
        public ClientFormattedDoubleValue ReplaceValue { get; set; }
    }
}
