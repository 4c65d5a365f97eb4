/*
 * Represents a period length as a positive count of calendar units and turns it into
 * calendar-aligned intervals. Parse reads texts such as "3 months", and ToString writes them back.
 * GetInterval and GetIntervals use GetPeriodStart to snap a time to the start of its period and
 * Add to step to the next one. Units up to weeks step by a fixed TimeSpan, while month-based units
 * step with AddMonths, so periods follow the real month lengths. The year to date is handled
 * separately, as a single interval starting on January 1st.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace FendaVia.Influx
{
    /// <summary>
    /// A calendar period of a number of units (days, months, years, year to date...): the length of an aggregation or
    /// of a query period. The periods are aligned on the calendar (days at midnight, months on the 1st, weeks on
    /// Monday, years on January 1st).
    /// </summary>
    public readonly struct InfluxPeriodSpan : IEquatable<InfluxPeriodSpan>
    {
        /// <summary>
        /// The pattern takes an optional signed integer, optional spaces, then letters: "15Minutes"
        /// gives 15 and "Minutes", and "YTD" gives no value group. The sign lets "-3 days" match,
        /// so the constructor, not the pattern, rejects it.
        /// </summary>
        private static readonly Regex Pattern = new Regex(@"^\s*(?<value>[+-]?\d+)?\s*(?<unit>[A-Za-z]+)\s*$", RegexOptions.Compiled);

        public InfluxPeriodSpan(int value, InfluxPeriodSpanUnit unit)
        {
            // Zero and negative counts are refused for every unit except YTD. A YTD count is
            // always stored as 1, so "0 YTD" equals "YTD".
            if (value <= 0 && unit != InfluxPeriodSpanUnit.YTD)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "A period span must be positive.");
            }

            Value = unit == InfluxPeriodSpanUnit.YTD ? 1 : value;
            Unit = unit;
        }

        public int Value { get; }

        public InfluxPeriodSpanUnit Unit { get; }

        public static InfluxPeriodSpan FromHours(int hours) => new InfluxPeriodSpan(hours, InfluxPeriodSpanUnit.Hours);

        public static InfluxPeriodSpan FromDays(int days) => new InfluxPeriodSpan(days, InfluxPeriodSpanUnit.Days);

        public static InfluxPeriodSpan FromMonths(int months) => new InfluxPeriodSpan(months, InfluxPeriodSpanUnit.Months);

        /// <summary>
        /// Reads a period written "value unit" (e.g. "1 Days", "15Minutes", "3 months", "YTD"); the unit is an
        /// <see cref="InfluxPeriodSpanUnit"/> name, singular or plural, in any case.
        /// </summary>
        public static InfluxPeriodSpan Parse(string text, IFormatProvider provider)
        {
            // Whitespace-only text is also reported as ArgumentNullException, not as a format
            // error.
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentNullException(nameof(text));
            }

            var match = Pattern.Match(text);
            if (!match.Success)
            {
                throw new FormatException("'" + text + "' is not a period span (e.g. '1 Days').");
            }

            // Without digits the count is 1, so "days" means one day. A count beyond the int range
            // makes int.Parse throw OverflowException.
            int value = match.Groups["value"].Success
                ? int.Parse(match.Groups["value"].Value, NumberStyles.Integer, provider ?? CultureInfo.InvariantCulture)
                : 1;
            return new InfluxPeriodSpan(value, ParseUnit(match.Groups["unit"].Value, text));
        }

        /// <summary>
        /// The approximate duration of the period (a month counts 30 days, a year 365).
        /// </summary>
        public TimeSpan ToTimeSpan()
        {
            // Years, YTD and any unit not listed fall to the default of 365 days per unit.
            // GetPeriodStart and Add use these fixed lengths for units up to weeks.
            switch (Unit)
            {
                case InfluxPeriodSpanUnit.Seconds: return TimeSpan.FromSeconds(Value);
                case InfluxPeriodSpanUnit.Minutes: return TimeSpan.FromMinutes(Value);
                case InfluxPeriodSpanUnit.Hours: return TimeSpan.FromHours(Value);
                case InfluxPeriodSpanUnit.Days: return TimeSpan.FromDays(Value);
                case InfluxPeriodSpanUnit.Weeks: return TimeSpan.FromDays(7.0 * Value);
                case InfluxPeriodSpanUnit.Months: return TimeSpan.FromDays(30.0 * Value);
                case InfluxPeriodSpanUnit.Quarters: return TimeSpan.FromDays(91.0 * Value);
                case InfluxPeriodSpanUnit.HalfYears: return TimeSpan.FromDays(182.0 * Value);
                default: return TimeSpan.FromDays(365.0 * Value);
            }
        }

        /// <summary>
        /// The calendar period holding <paramref name="time"/> (for the year to date: from January 1st to the time).
        /// </summary>
        public InfluxPeriodInterval GetInterval(DateTime time)
        {
            if (Unit == InfluxPeriodSpanUnit.YTD)
            {
                // The YTD interval ends at the time itself rather than on a period boundary, and
                // it keeps the time's Kind.
                return new InfluxPeriodInterval(new DateTime(time.Year, 1, 1, 0, 0, 0, time.Kind), time);
            }

            // Other units give a full period, from its aligned start to the start of the next one:
            // 1 Months at 2024-05-10 gives May 1st to June 1st.
            var start = GetPeriodStart(time);
            return new InfluxPeriodInterval(start, Add(start, 1));
        }

        /// <summary>
        /// The same period as <see cref="GetInterval"/>, with the calendar of the local time zone, in UTC.
        /// </summary>
        public InfluxPeriodInterval GetUtcIntervalUsingLocalTimeZone(DateTime time)
        {
            // A UTC time is moved to local time. An Unspecified time is taken as local by
            // ToUniversalTime, so it comes back with the same clock value, now marked Local.
            // Alignment therefore happens on local midnights and month starts before the result is
            // converted to UTC.
            var localTime = time.Kind == DateTimeKind.Local ? time : time.ToUniversalTime().ToLocalTime();
            return GetInterval(localTime).ToUniversalTime();
        }

        /// <summary>
        /// The consecutive calendar periods from the one holding <paramref name="startTime"/> to the one holding
        /// the end (excluded when the end is a period start).
        /// </summary>
        public InfluxPeriodInterval[] GetIntervals(DateTime startTime, DateTime endTime)
        {
            if (Unit == InfluxPeriodSpanUnit.YTD)
            {
                // For YTD the start time is ignored: the single interval runs from January 1st of
                // the end's year to the end.
                return new[] { new InfluxPeriodInterval(new DateTime(endTime.Year, 1, 1, 0, 0, 0, endTime.Kind), endTime) };
            }

            var intervals = new List<InfluxPeriodInterval>();
            var start = GetPeriodStart(startTime);
            // The first interval starts at or before startTime, and the loop stops once a period
            // start reaches endTime. An end on a boundary therefore adds no empty period, and an
            // end at or before the first aligned start gives an empty array.
            while (start < endTime)
            {
                var end = Add(start, 1);
                intervals.Add(new InfluxPeriodInterval(start, end));
                start = end;
            }

            return intervals.ToArray();
        }

        public string ToString(IFormatProvider provider)
        {
            return Value.ToString(provider ?? CultureInfo.InvariantCulture) + " " + Unit;
        }

        public override string ToString() => ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Equality compares the count and unit as written, so 12 Months and 1 Years are different
        /// spans.
        /// </summary>
        public bool Equals(InfluxPeriodSpan other) => Value == other.Value && Unit == other.Unit;

        public override bool Equals(object obj) => obj is InfluxPeriodSpan other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Value, Unit);

        public static bool operator ==(InfluxPeriodSpan left, InfluxPeriodSpan right) => left.Equals(right);

        public static bool operator !=(InfluxPeriodSpan left, InfluxPeriodSpan right) => !left.Equals(right);

        private DateTime GetPeriodStart(DateTime time)
        {
            switch (Unit)
            {
                case InfluxPeriodSpanUnit.Seconds:
                case InfluxPeriodSpanUnit.Minutes:
                case InfluxPeriodSpanUnit.Hours:
                case InfluxPeriodSpanUnit.Days:
                {
                    // Units up to days align on multiples of the span in ticks counted from
                    // DateTime's zero (midnight, January 1st of year 1). So 1 Days snaps to
                    // midnight, and 6 Hours snaps to 00:00, 06:00, 12:00 or 18:00. A count that
                    // does not divide a day, such as 7 Hours, gives boundaries at different clock
                    // times on different days.
                    long ticks = ToTimeSpan().Ticks;
                    return new DateTime(time.Ticks - time.Ticks % ticks, time.Kind);
                }

                case InfluxPeriodSpanUnit.Weeks:
                {
                    // DayOfWeek counts Sunday as 0, so (day + 6) % 7 gives 0 for Monday through 6
                    // for Sunday, which is the number of days back to Monday.
                    var monday = time.Date.AddDays(-(((int)time.DayOfWeek + 6) % 7));
                    // For spans of several weeks, the Monday is moved back to a multiple of Value
                    // weeks counted from DateTime.MinValue. So 2 Weeks groups weeks into fixed
                    // pairs whatever time is asked.
                    long weeks = (monday - DateTime.MinValue.AddDays(0)).Days / 7;
                    return monday.AddDays(-7 * (weeks % Value));
                }

                default:
                {
                    int monthsPerUnit = MonthsPerUnit(Unit);
                    int step = monthsPerUnit * Value;
                    // Month-based units work on a running month index, Year * 12 + Month - 1,
                    // rounded down to a multiple of the step. For 1 Quarters at 2024-05-10 the
                    // step is 3, and index 24292 becomes 24291. That gives year 2024 and month 4,
                    // so the period starts April 1st.
                    int monthIndex = time.Year * 12 + time.Month - 1;
                    monthIndex -= monthIndex % step;
                    return new DateTime(monthIndex / 12, monthIndex % 12 + 1, 1, 0, 0, 0, time.Kind);
                }
            }
        }

        private DateTime Add(DateTime time, int count)
        {
            switch (Unit)
            {
                case InfluxPeriodSpanUnit.Seconds:
                case InfluxPeriodSpanUnit.Minutes:
                case InfluxPeriodSpanUnit.Hours:
                case InfluxPeriodSpanUnit.Days:
                case InfluxPeriodSpanUnit.Weeks:
                    // Units up to weeks add count times the fixed span, with 7 days per week.
                    return time + TimeSpan.FromTicks(ToTimeSpan().Ticks * count);
                default:
                    // Month-based units use AddMonths, so a 1 Months period starting February 1st
                    // ends March 1st whatever February's length. Starts are always on the 1st, so
                    // no day gets clamped.
                    return time.AddMonths(MonthsPerUnit(Unit) * Value * count);
            }
        }

        private static int MonthsPerUnit(InfluxPeriodSpanUnit unit)
        {
            switch (unit)
            {
                case InfluxPeriodSpanUnit.Months: return 1;
                case InfluxPeriodSpanUnit.Quarters: return 3;
                case InfluxPeriodSpanUnit.HalfYears: return 6;
                // Years and any unit without its own case count 12 months.
                default: return 12;
            }
        }

        private static InfluxPeriodSpanUnit ParseUnit(string unit, string text)
        {
            // A unit matches an enum name in any case, or that name without its final "s": "month"
            // and "MONTHS" both give Months. When several names could match, the enum order
            // decides.
            foreach (InfluxPeriodSpanUnit candidate in Enum.GetValues(typeof(InfluxPeriodSpanUnit)))
            {
                string name = candidate.ToString();
                if (string.Equals(unit, name, StringComparison.OrdinalIgnoreCase)
                    || (name.EndsWith("s", StringComparison.Ordinal) && string.Equals(unit, name.Substring(0, name.Length - 1), StringComparison.OrdinalIgnoreCase)))
                {
                    return candidate;
                }
            }

            // Short forms are tried only when no name matched. Here "m" means Months, and minutes
            // must be written "mi" or "min".
            switch (unit.ToLowerInvariant())
            {
                case "s": case "sec": return InfluxPeriodSpanUnit.Seconds;
                case "mi": case "min": return InfluxPeriodSpanUnit.Minutes;
                case "h": return InfluxPeriodSpanUnit.Hours;
                case "d": return InfluxPeriodSpanUnit.Days;
                case "w": return InfluxPeriodSpanUnit.Weeks;
                case "m": case "mo": return InfluxPeriodSpanUnit.Months;
                case "q": return InfluxPeriodSpanUnit.Quarters;
                case "y": return InfluxPeriodSpanUnit.Years;
            }

            // Any other unit ends in a FormatException that quotes the whole text.
            throw new FormatException("Unknown period unit in '" + text + "'.");
        }
    }
}
