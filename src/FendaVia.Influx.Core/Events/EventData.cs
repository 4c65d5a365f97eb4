/*
 * Holds one timestamped sample used as input to event detection: a UTC, whole-second time and an
 * optional value, where a missing value marks an empty sample. Instances are built only through
 * the two factories or DuplicateWithTime, and all three end in the validating private constructor.
 */
using FendaVia.Em2s;
using System;

namespace FendaVia.Influx.Events
{
    public sealed class EventData
    {
        private readonly Nullable<double> value;
        private readonly DateTime time;

        private EventData(DateTime time, Nullable<double> value)
        {
            ValidationHelper.IsUtcDateTime(time);
            ValidationHelper.HasNoMillisecond(time);

            this.time = time;
            this.value = value;
        }

        public DateTime Time
        {
            get { return this.time; }
        }

        public Nullable<double> Value
        {
            get { return this.value; }
        }

        public object ContextualData { get; set; }

        public bool IsEmpty
        {
            // A sample is empty only when it has no value; a value of zero still counts as data.
            get
            {
                if (this.value.HasValue)
                    return false;

                return true;
            }
        }

        public bool HasData
        {
            get { return !this.IsEmpty; }
        }

        public static EventData Create(DateTime time, double value)
        {
            ValidationHelper.IsUtcDateTime(time);
            ValidationHelper.HasNoMillisecond(time);

            return new EventData(time, value);
        }

        public static EventData CreateEmpty(DateTime time)
        {
            ValidationHelper.IsUtcDateTime(time);
            ValidationHelper.HasNoMillisecond(time);

            return new EventData(time, null);
        }

        public EventData DuplicateWithTime(DateTime time)
        {
            // The new time goes through the private constructor, so it must also be UTC with no
            // milliseconds. ContextualData is not carried over.
            return new EventData(time, this.value);
        }

        public override string ToString()
        {
            return StringHelper.FormatCurrentCulture("[{0}] = {1}", this.Time, StringHelper.ToString(this.Value));
        }
    }
}
