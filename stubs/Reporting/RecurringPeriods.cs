// Stand-in for the Em2s platform's recurring periods (FendaVia.Em2s): every N seconds, minutes, hours,
// every day, week, month or year at an offset, in a time zone; reports aggregate their series by them.
using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Computes the start times of recurring periods. GetNext and GetPrevious convert a UTC date
    /// into the given time zone, or UTC when none is given. They then ask the subclass for a start
    /// at or before that local time, step with Advance one occurrence at a time until the start is
    /// strictly after (or strictly before) it, and convert the result back to UTC. Fixed-length
    /// periods align on local midnight plus an offset and step by a length of at least one unit.
    /// Weekly, monthly and yearly periods step by calendar weeks, months or years, clamping the day
    /// to the month's length and taking LastDay as its final day.
    /// </summary>
    public enum Month
    {
        January = 1, February, March, April, May, June, July, August, September, October, November, December,
    }

    /// <summary>A day of the month; <see cref="LastDay"/> is the last day, whatever the month.</summary>
    public enum RecurringPeriodDayOffset
    {
        Day1 = 1, Day2, Day3, Day4, Day5, Day6, Day7, Day8, Day9, Day10, Day11, Day12, Day13, Day14, Day15,
        Day16, Day17, Day18, Day19, Day20, Day21, Day22, Day23, Day24, Day25, Day26, Day27, Day28,
        LastDay = 99,
    }

    /// <summary>A period that recurs; the start times of its occurrences are computed in a time zone.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public abstract partial class RecurringPeriod
    {
        /// <summary>The first start time strictly after the (UTC) date.</summary>
        public DateTime GetNext(DateTime date, TimeZoneInfo timeZoneInfo)
        {
            DateTime local = TimeZoneInfo.ConvertTimeFromUtc(date, timeZoneInfo ?? TimeZoneInfo.Utc);
            DateTime start = GetStartAtOrBefore(local);
            while (start <= local)
            {
                start = Advance(start, 1);
            }
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(start, DateTimeKind.Unspecified), timeZoneInfo ?? TimeZoneInfo.Utc);
        }

        /// <summary>The last start time strictly before the (UTC) date.</summary>
        public DateTime GetPrevious(DateTime date, TimeZoneInfo timeZoneInfo)
        {
            DateTime local = TimeZoneInfo.ConvertTimeFromUtc(date, timeZoneInfo ?? TimeZoneInfo.Utc);
            DateTime start = GetStartAtOrBefore(local);
            while (start >= local)
            {
                start = Advance(start, -1);
            }
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(start, DateTimeKind.Unspecified), timeZoneInfo ?? TimeZoneInfo.Utc);
        }

        /// <summary>A start time at or before the local time (not necessarily the last one).</summary>
        protected abstract DateTime GetStartAtOrBefore(DateTime local);

        /// <summary>The start time <paramref name="count"/> occurrences after (or before, when negative) a start time.</summary>
        protected abstract DateTime Advance(DateTime start, int count);
    }

    /// <summary>Periods of a fixed length, aligned on midnight, shifted by an offset.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public abstract partial class FixedLengthRecurringPeriod : RecurringPeriod
    {
        protected abstract TimeSpan Length { get; }

        protected abstract TimeSpan StartOffset { get; }

        protected override DateTime GetStartAtOrBefore(DateTime local)
        {
            DateTime origin = local.Date + StartOffset;
            if (origin > local)
            {
                origin = origin.AddDays(-1);
            }
            long steps = (local - origin).Ticks / Length.Ticks;
            return origin.AddTicks(steps * Length.Ticks);
        }

        protected override DateTime Advance(DateTime start, int count) => start.AddTicks(count * Length.Ticks);
    }

    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class SecondRecurringPeriod : FixedLengthRecurringPeriod
    {
        [DataMember]
        public int Value { get; set; } = 1;

        protected override TimeSpan Length => TimeSpan.FromSeconds(Math.Max(1, Value));

        protected override TimeSpan StartOffset => TimeSpan.Zero;
    }

    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class MinuteRecurringPeriod : FixedLengthRecurringPeriod
    {
        [DataMember]
        public int Value { get; set; } = 1;

        /// <summary>Seconds after the start of the minute.</summary>
        [DataMember]
        public int Offset { get; set; }

        protected override TimeSpan Length => TimeSpan.FromMinutes(Math.Max(1, Value));

        protected override TimeSpan StartOffset => TimeSpan.FromSeconds(Offset);
    }

    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class HourRecurringPeriod : FixedLengthRecurringPeriod
    {
        [DataMember]
        public int Value { get; set; } = 1;

        [DataMember]
        public TimeSpan Offset { get; set; }

        protected override TimeSpan Length => TimeSpan.FromHours(Math.Max(1, Value));

        protected override TimeSpan StartOffset => Offset;
    }

    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class DailyRecurringPeriod : FixedLengthRecurringPeriod
    {
        /// <summary>Time of day the days start at.</summary>
        [DataMember]
        public TimeSpan Offset { get; set; }

        protected override TimeSpan Length => TimeSpan.FromDays(1);

        protected override TimeSpan StartOffset => Offset;
    }

    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class WeeklyRecurringPeriod : RecurringPeriod
    {
        /// <summary>Number of weeks of a period.</summary>
        [DataMember]
        public int Value { get; set; } = 1;

        [DataMember]
        public DayOfWeek OffsetDayOfWeek { get; set; } = DayOfWeek.Monday;

        [DataMember]
        public TimeSpan OffsetTime { get; set; }

        protected override DateTime GetStartAtOrBefore(DateTime local)
        {
            int back = ((int)local.DayOfWeek - (int)OffsetDayOfWeek + 7) % 7;
            DateTime start = local.Date.AddDays(-back) + OffsetTime;
            return start > local ? start.AddDays(-7) : start;
        }

        protected override DateTime Advance(DateTime start, int count) => start.AddDays(7 * Math.Max(1, Value) * count);
    }

    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class MonthlyRecurringPeriod : RecurringPeriod
    {
        /// <summary>Number of months of a period.</summary>
        [DataMember]
        public int Value { get; set; } = 1;

        [DataMember]
        public RecurringPeriodDayOffset OffsetDay { get; set; } = RecurringPeriodDayOffset.Day1;

        [DataMember]
        public TimeSpan OffsetTime { get; set; }

        protected override DateTime GetStartAtOrBefore(DateTime local)
        {
            DateTime start = StartOfMonth(local.Year, local.Month);
            return start > local ? Advance(start, -1) : start;
        }

        protected override DateTime Advance(DateTime start, int count)
        {
            var month = new DateTime(start.Year, start.Month, 1).AddMonths(Math.Max(1, Value) * count);
            return StartOfMonth(month.Year, month.Month);
        }

        private DateTime StartOfMonth(int year, int month)
        {
            int days = DateTime.DaysInMonth(year, month);
            int day = OffsetDay == RecurringPeriodDayOffset.LastDay ? days : Math.Min((int)OffsetDay, days);
            return new DateTime(year, month, day) + OffsetTime;
        }
    }

    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class YearlyRecurringPeriod : RecurringPeriod
    {
        [DataMember]
        public Month OffsetMonth { get; set; } = Month.January;

        [DataMember]
        public RecurringPeriodDayOffset OffsetDay { get; set; } = RecurringPeriodDayOffset.Day1;

        [DataMember]
        public TimeSpan OffsetTime { get; set; }

        protected override DateTime GetStartAtOrBefore(DateTime local)
        {
            DateTime start = StartOfYear(local.Year);
            return start > local ? StartOfYear(local.Year - 1) : start;
        }

        protected override DateTime Advance(DateTime start, int count) => StartOfYear(start.Year + count);

        private DateTime StartOfYear(int year)
        {
            int days = DateTime.DaysInMonth(year, (int)OffsetMonth);
            int day = OffsetDay == RecurringPeriodDayOffset.LastDay ? days : Math.Min((int)OffsetDay, days);
            return new DateTime(year, (int)OffsetMonth, day) + OffsetTime;
        }
    }
}
