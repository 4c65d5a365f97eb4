namespace FendaVia.Influx.Events
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;

    /// <summary>
    /// Represents an event occurrence.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0", Name = "Occurrence")]
    public sealed class EventOccurrence : IWeightedValue<double>
    {
        /// <summary>
        /// The source of data
        /// </summary>
        [DataMember(Name = "Source")]
        private readonly EventSource source;

        /// <summary>
        /// The source detail.
        /// </summary>
        [DataMember(Name = "SourceDetail")]
        private readonly string sourceDetail;

        /// <summary>
        /// The interval is the live state; the serialized start and end fields are filled only
        /// while serializing.
        /// </summary>
        private IntervalTime interval;

        /// <summary>
        /// Start time.
        /// </summary>
        [DataMember(Name = "StartTime")]
        private DateTime startTimeSerialized;

        /// <summary>
        /// End time.
        /// </summary>
        [DataMember(Name = "EndTime")]
        private DateTime? endTimeSerialized;

        private long id;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventOccurrence"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        public EventOccurrence(EventSource source, DateTime startTime, DateTime endTime)
            : this(source, startTime, endTime, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventOccurrence"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="sourceDetail">The source detail.</param>
        public EventOccurrence(EventSource source, DateTime startTime, DateTime endTime, string sourceDetail)
        {
            // The constructor checks only that startTime is UTC; the millisecond, ordering and
            // overlap checks apply only through the property setters.
            ValidationHelper.IsUtcDateTime(startTime);
            this.interval = new IntervalTime(startTime, endTime);
            this.source = source;
            this.sourceDetail = sourceDetail;
        }

        /// <summary>
        /// Gets or sets the event.
        /// </summary>
        /// <value>
        /// The event.
        /// </value>
        public Event Event { get; internal set; }

        /// <summary>
        /// Gets the start time.
        /// </summary>
        /// <value>
        /// The start time.
        /// </value>
        public DateTime StartTime
        {
            get => this.interval.Start.Value;

            internal set
            {
                ValidationHelper.IsUtcDateTime(value);
                ValidationHelper.HasNoMillisecond(value);

                // Compared with the current EndTime, so start may equal end, giving a zero-length
                // occurrence.
                if (value > this.EndTime)
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(value), value, EventsResources.OccurrenceEventStartTimeShouldBeBeforeEndTime);
                }

                var newInterval = new IntervalTime(value, this.EndTime);

                if (this.Event != null)
                {
                    // An occurrence attached to an event may not start before that event does.
                    if (value < this.Event.StartTime)
                    {
                        throw new ArgumentOutOfRangeException(
                            nameof(value),
                            value,
                            EventsResources.EventOccurenceStartTimeAfterEventStartTime);
                    }

                    // Un occurence d'un évènement ne peut se trouver à cheval sur un autre occurence du même évènement.
                    if (this.Event.Occurrences
                        .Where(occurrence => occurrence != this)
                        .Any(occurrence => occurrence.Interval.OverlapsWith(newInterval)))
                    {
                        // The check skips this occurrence itself, so moving it within its own old
                        // range is allowed.
                        throw new InvalidOperationException(EventsResources.UnableToOverlapsEventOccurrence);
                    }
                }

                this.interval = newInterval;
            }
        }

        /// <summary>
        /// Gets the end time.
        /// </summary>
        /// <value>
        /// The end time.
        /// </value>
        public DateTime EndTime
        {
            get => this.interval.End.Value;

            internal set
            {
                ValidationHelper.IsUtcDateTime(value);
                ValidationHelper.HasNoMillisecond(value);
                // StartTime equal to the new value is accepted, giving a zero-length occurrence.
                ContractUtils.Requires<ArgumentOutOfRangeException>(this.StartTime <= value);

                // Only the end moves here, so the event start check used in the StartTime setter
                // is not repeated.
                var newInterval = new IntervalTime(this.interval.Start, value);

                // Un occurence d'un évènement ne peut se trouver à cheval sur un autre occurence du même évènement.
                if (this.Event != null && (this.Event.Occurrences
                            .Where(occurrence => occurrence != this)
                            .Any(occurrence => occurrence.Interval.OverlapsWith(newInterval))))
                {
                    throw new InvalidOperationException(EventsResources.UnableToOverlapsEventOccurrence);
                }

                this.interval = newInterval;
            }
        }

        /// <summary>
        /// Gets the quantification.
        /// </summary>
        /// <value>
        /// The quantification.
        /// </value>
        [DataMember(Name = "Quantification")]
        public double Quantification { get; set; }

        /// <summary>
        /// Get a string quantification value.
        /// </summary>
        [DataMember]
        public string QuantificationTextValue { get; internal set; }

        /// <summary>
        /// Gets the source by which this event occurred.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public EventSource Source => this.source;

        /// <summary>
        /// Gets the source detail.
        /// </summary>
        public string SourceDetail => this.sourceDetail;

        public IntervalTime Interval => this.interval;

        /// <summary>
        /// Gets the value.
        /// </summary>
        double IWeightedValue<double>.Value => this.Quantification;

        /// <summary>
        /// Gets the weight.
        /// </summary>
        double IWeightedValue<double>.Weight => (this.EndTime - this.StartTime).TotalSeconds;

        internal long Id
        {
            get => this.id;

            set
            {
                // The value must pass IsValidId before it is stored.
                ValidationHelper.IsValidId(value);
                this.id = value;
            }
        }

        public void UpdateInterval(DateTime currentEventDataTime)
        {
            // Unlike the EndTime setter, this skips the UTC, millisecond, ordering and overlap
            // checks and replaces the end directly.
            this.interval = new IntervalTime(this.interval.Start, currentEventDataTime);
        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The end goes through StringHelper.ToString, while the start and quantification use
            // current-culture formatting.
            return "{0} -> {1} (Quantification: {2})".FormatCurrentCulture(
                        this.StartTime,
                        StringHelper.ToString(this.EndTime),
                        this.Quantification);
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // The live interval is copied into the data members just before writing, because only
            // those fields are serialized.
            this.startTimeSerialized = this.interval.Start.Value;
            // The end is written as nullable and may be absent.
            this.endTimeSerialized = this.interval.End;
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // Deserializing always throws; this type can be written but never read back through
            // the data contract.
            throw new NotSupportedException();
        }
    }
}
