/*
 * Server-side record of one user forcing rule, serialized by data contract into the rules file. It
 * stores the target series, start and creation times held to UTC and whole seconds, and a duration
 * from which EndTime is derived. It also holds the action and a numeric replace value. IsActive
 * combines the enabled flag with whether EndTime is still in the future.
 */
namespace FendaVia.Influx.Execution
{
    using System;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;

    /// <summary>
    /// Defines a rule that has been set by user to validate or invalidate data samples.
    /// </summary>
    [DataContract(Namespace = XmlNamespace.Influx1)]
    public class UserDataValidationRule
    {
        private DateTime startTime;

        /// <summary>
        /// EffectiveStartTime is stored and serialized with no checks, unlike StartTime and
        /// CreationTime.
        /// </summary>
        private DateTime effectiveStartTime;

        private DateTime creationTime;

        public UserDataValidationRule()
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
                ValidationHelper.HasNoMillisecond(value);
                ValidationHelper.IsUtcDateTime(value);
                this.startTime = value;
            }
        }

        [DataMember]
        public TimeSpan Duration { get; set; }

        [DataMember]
        public DateTime EffectiveStartTime
        {
            get
            {
                return this.effectiveStartTime;
            }

            set
            {
                this.effectiveStartTime = value;
            }
        }

        /// <summary>
        /// EndTime is not a data member, so it is recomputed after loading. Example: start 06:00
        /// with a duration of 30 min gives 06:30.
        /// </summary>
        public DateTime EndTime => this.StartTime + this.Duration;

        [DataMember]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Read against the live clock each time, so a rule turns inactive once its window passes
        /// without any stored change. SaveRules counts with it and UserDataValidator checks it for
        /// each sample.
        /// </summary>
        public bool IsActive => this.EndTime > DateTime.UtcNow && this.IsEnabled;

        [DataMember]
        public UserDataValidationRuleType Action { get; set; }

        /// <summary>
        /// Value if validity is forced.
        /// </summary>
        [DataMember]
        public double ReplaceValue { get; set; }

        [DataMember]
        public DateTime CreationTime
        {
            get
            {
                return this.creationTime;
            }

            set
            {
                // Same UTC and whole-second checks as the StartTime setter.
                ValidationHelper.HasNoMillisecond(value);
                ValidationHelper.IsUtcDateTime(value);
                this.creationTime = value;
            }
        }
    }
}
