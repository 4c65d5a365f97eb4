// Stand-in for the Em2s platform's date and time helpers (rounding to a period, start of day / week / month, days off).
namespace FendaVia.Em2s
{
    /// <summary>Date rounding helpers. Rounding keeps the <see cref="DateTime.Kind"/> of the time it is given.</summary>
    public static partial class DateExtensions
    {
        /// <summary>
        /// The start of the <paramref name="period"/> the time is in: periods are counted from the start of the time
        /// scale (0001-01-01, a Monday), so one day rounds to midnight, one hour to the hour, seven days to Monday.
        /// </summary>
        public static DateTime RoundDate(this DateTime time, TimeSpan period)
        {
            if (period <= TimeSpan.Zero)
            {
                return time;
            }
            return new DateTime(time.Ticks - time.Ticks % period.Ticks, time.Kind);
        }

        /// <summary>The end of the <paramref name="period"/> the time is in (the time itself when it is on a boundary).</summary>
        public static DateTime RoundDateToUpper(this DateTime time, TimeSpan period)
        {
            DateTime rounded = RoundDate(time, period);
            if (rounded == time || period <= TimeSpan.Zero)
            {
                return time;
            }
            return rounded.Ticks > DateTime.MaxValue.Ticks - period.Ticks ? new DateTime(DateTime.MaxValue.Ticks, time.Kind) : rounded + period;
        }

        /// <summary>Midnight of the day of the time.</summary>
        public static DateTime RoundToBeginningOfDay(this DateTime time) => DateTime.SpecifyKind(time.Date, time.Kind);

        /// <summary>Midnight of the Monday of the week of the time.</summary>
        public static DateTime RoundToBeginningOfWeek(this DateTime time)
        {
            int offset = ((int)time.DayOfWeek + 6) % 7;
            return RoundToBeginningOfDay(time).AddDays(-offset);
        }

        /// <summary>Midnight of the first day of the month of the time.</summary>
        public static DateTime RoundToBeginningOfMonth(this DateTime time) => new DateTime(time.Year, time.Month, 1, 0, 0, 0, time.Kind);

        /// <summary>Drops the fraction of a second.</summary>
        public static DateTime TruncateMillisecond(this DateTime time) => new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, time.Kind);

        /// <summary>Saturdays and Sundays.</summary>
        public static bool IsDayOff(this DateTime time) => time.DayOfWeek == DayOfWeek.Saturday || time.DayOfWeek == DayOfWeek.Sunday;

        /// <summary>The time in local time, null staying null.</summary>
        public static DateTime? ToNullableLocalTime(this DateTime? time) => time?.ToLocalTime();
    }
}

namespace FendaVia
{
    /// <summary>Time helpers of the maker's base library: smallest / largest of two times, day steps, checks.</summary>
    public static partial class DateTimeExtensions
    {
        public static DateTime Min(this DateTime first, DateTime second) => first <= second ? first : second;

        public static DateTime Max(this DateTime first, DateTime second) => first >= second ? first : second;

        /// <summary>The starts of the steps of <paramref name="step"/> from <paramref name="startTime"/> (included) up to <paramref name="endTime"/> (excluded).</summary>
        public static IEnumerable<DateTime> GetIntervals(this DateTime startTime, DateTime endTime, TimeSpan step)
        {
            if (step <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(step), step, "The step must be positive.");
            }
            var starts = new List<DateTime>();
            for (DateTime time = startTime; time < endTime; time += step)
            {
                starts.Add(time);
            }
            return starts;
        }

        /// <summary>Requires a time that is not later than the present UTC time.</summary>
        public static void IsLowerThanCurrentUtcTime(this DateTime time)
        {
            if (time.ToUniversalTime() > DateTime.UtcNow)
            {
                throw new ArgumentOutOfRangeException(nameof(time), time, "The time must not be later than the present time.");
            }
        }
    }
}
