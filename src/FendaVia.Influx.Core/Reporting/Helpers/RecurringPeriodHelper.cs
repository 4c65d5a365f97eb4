/*
 * Extension methods that find, for daily, weekly, monthly and yearly recurring periods, the
 * boundary strictly after or strictly before a UTC instant, and split a UTC range into consecutive
 * boundary-to-boundary intervals. Each calculator converts the instant into the given time zone
 * and builds a candidate boundary in local wall-clock time. It steps one period forward or back
 * when the candidate falls on the wrong side, then converts the result back to UTC. The
 * RecurringPeriod overloads dispatch on the runtime type, and ComputePeriods chains them to walk a
 * range.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Reporting;

public static class RecurringPeriodHelper
{
  /// <summary>
  /// Builds the candidate from DateTimeHelper.Round on a one-day step plus Offset. The &lt;= test
  /// makes the result strictly later than the input, so an input exactly on a boundary yields the
  /// following day's boundary.
  /// </summary>
  public static DateTime GetNextPeriod(this DailyRecurringPeriod recurringPeriod, DateTime date, TimeZoneInfo timeZoneInfo)
  {
    var actualTime = TimeZoneInfo.ConvertTimeFromUtc(date, timeZoneInfo);
    var delta = TimeSpan.FromDays(1);
    var dt = DateTimeHelper.Round(actualTime, delta);
    dt = dt.Add(recurringPeriod.Offset);
    if (dt <= actualTime)
    {
      dt = dt.Add(delta);
    }
    return TimeZoneInfo.ConvertTimeToUtc(dt, timeZoneInfo);
  }

  /// <summary>
  /// Mirrors the daily GetNextPeriod: the &gt;= test steps back one day so the result is strictly
  /// earlier than the input, which is why an input lying exactly on a boundary gets the one before
  /// it.
  /// </summary>
  public static DateTime GetPreviousPeriod(this DailyRecurringPeriod recurringPeriod, DateTime date, TimeZoneInfo timeZoneInfo)
  {
    var actualTime = TimeZoneInfo.ConvertTimeFromUtc(date, timeZoneInfo);
    var delta = TimeSpan.FromDays(1);
    var dt = DateTimeHelper.Round(actualTime, delta);
    dt = dt.Add(recurringPeriod.Offset);
    if (dt >= actualTime)
    {
      dt = dt.Add(-delta);
    }
    return TimeZoneInfo.ConvertTimeToUtc(dt, timeZoneInfo);
  }

  public static DateTime GetNextPeriod(this MonthlyRecurringPeriod recurringPeriod, DateTime date, TimeZoneInfo timeZoneInfo)
  {
    var actualTime = TimeZoneInfo.ConvertTimeFromUtc(date, timeZoneInfo);
    // Months back to the first month of the current block of Value months, counted from January:
    // with Value 3 and May, (5 - 1) % 3 = 1, so the block starts in April, and blocks start in
    // January, April, July and October.
    var firstMonthOfPeriod = (actualTime.Month - 1) % (int)recurringPeriod.Value;
    var firstDateOfPeriod = actualTime.AddMonths(-firstMonthOfPeriod);
    // OffsetDay is capped at the month length, so day 31 in a 30-day month becomes day 30; the new
    // DateTime also drops actualTime's time of day before OffsetTime is added.
    var dayOfMonth = Math.Min((int)recurringPeriod.OffsetDay, DateTime.DaysInMonth(firstDateOfPeriod.Year, firstDateOfPeriod.Month));
    var dt = new DateTime(firstDateOfPeriod.Year, firstDateOfPeriod.Month, dayOfMonth);
    dt = dt.Add(recurringPeriod.OffsetTime);
    if (dt <= actualTime)
    {
      // Only one block is stepped forward, and the day is capped again against the next block's
      // own month length.
      var nextDateOfPeriod = firstDateOfPeriod.AddMonths((int)recurringPeriod.Value);
      dt = new DateTime(nextDateOfPeriod.Year, nextDateOfPeriod.Month, Math.Min((int)recurringPeriod.OffsetDay, DateTime.DaysInMonth(nextDateOfPeriod.Year, nextDateOfPeriod.Month)));
      dt = dt.Add(recurringPeriod.OffsetTime);
    }
    return TimeZoneInfo.ConvertTimeToUtc(dt, timeZoneInfo);
  }

  public static DateTime GetPreviousPeriod(this MonthlyRecurringPeriod recurringPeriod, DateTime date, TimeZoneInfo timeZoneInfo)
  {
    var actualTime = TimeZoneInfo.ConvertTimeFromUtc(date, timeZoneInfo);
    var firstMonthOfPeriod = (actualTime.Month - 1) % (int)recurringPeriod.Value;
    var firstDateOfPeriod = actualTime.AddMonths(-firstMonthOfPeriod);
    var dayOfMonth = Math.Min((int)recurringPeriod.OffsetDay, DateTime.DaysInMonth(firstDateOfPeriod.Year, firstDateOfPeriod.Month));
    var dt = new DateTime(firstDateOfPeriod.Year, firstDateOfPeriod.Month, dayOfMonth);
    dt = dt.Add(recurringPeriod.OffsetTime);
    // Steps back one block of Value months when the candidate is not strictly earlier; otherwise
    // the current block's boundary is kept.
    if (dt >= actualTime)
    {
      var nextDateOfPeriod = firstDateOfPeriod.AddMonths(-(int)recurringPeriod.Value);
      dt = new DateTime(nextDateOfPeriod.Year, nextDateOfPeriod.Month, Math.Min((int)recurringPeriod.OffsetDay, DateTime.DaysInMonth(nextDateOfPeriod.Year, nextDateOfPeriod.Month)));
      dt = dt.Add(recurringPeriod.OffsetTime);
    }
    return TimeZoneInfo.ConvertTimeToUtc(dt, timeZoneInfo);
  }

  public static DateTime GetNextPeriod(this YearlyRecurringPeriod recurringPeriod, DateTime date, TimeZoneInfo timeZoneInfo)
  {
    var actualTime = TimeZoneInfo.ConvertTimeFromUtc(date, timeZoneInfo);
    // The yearly boundary is OffsetMonth, day and OffsetTime in the local year; GetDayOffset caps
    // the day, so day 29 in February becomes 28 in 2023.
    int dayOffset = GetDayOffset(actualTime.Year, recurringPeriod.OffsetMonth, recurringPeriod.OffsetDay);
    var dt = new DateTime(actualTime.Year, (int)recurringPeriod.OffsetMonth, dayOffset);
    dt = dt.Add(recurringPeriod.OffsetTime);
    // Written as actualTime >= dt, but it is the same strict rule as the other Next methods: an
    // input exactly on the boundary moves to next year.
    if (actualTime >= dt)
    {
      dayOffset = GetDayOffset(actualTime.Year + 1, recurringPeriod.OffsetMonth, recurringPeriod.OffsetDay);
      dt = new DateTime(actualTime.Year + 1, (int)recurringPeriod.OffsetMonth, dayOffset);
      dt = dt.Add(recurringPeriod.OffsetTime);
    }
    return TimeZoneInfo.ConvertTimeToUtc(dt, timeZoneInfo);
  }

  public static DateTime GetPreviousPeriod(this YearlyRecurringPeriod recurringPeriod, DateTime date, TimeZoneInfo timeZoneInfo)
  {
    var actualTime = TimeZoneInfo.ConvertTimeFromUtc(date, timeZoneInfo);
    int dayOffset = GetDayOffset(actualTime.Year, recurringPeriod.OffsetMonth, recurringPeriod.OffsetDay);
    var dt = new DateTime(actualTime.Year, (int)recurringPeriod.OffsetMonth, dayOffset);
    dt = dt.Add(recurringPeriod.OffsetTime);
    // An input on or before this year's boundary uses last year's, so the result is strictly
    // earlier.
    if (dt >= actualTime)
    {
      dayOffset = GetDayOffset(actualTime.Year - 1, recurringPeriod.OffsetMonth, recurringPeriod.OffsetDay);
      dt = new DateTime(actualTime.Year - 1, (int)recurringPeriod.OffsetMonth, dayOffset);
      dt = dt.Add(recurringPeriod.OffsetTime);
    }
    return TimeZoneInfo.ConvertTimeToUtc(dt, timeZoneInfo);
  }

  public static DateTime GetNextPeriod(this WeeklyRecurringPeriod recurringPeriod, DateTime date, TimeZoneInfo timeZoneInfo)
  {
    var actualTime = TimeZoneInfo.ConvertTimeFromUtc(date, timeZoneInfo);
    // The period length is Value weeks, and the same length is used to step forward or back.
    var delta = TimeSpan.FromDays(7 * (int)recurringPeriod.Value);
    var dt = DateTimeHelper.Round(actualTime, delta);
    // Moves forward 0 to 6 days to the target weekday, comparing the enum as an integer with
    // DayOfWeek (Sunday = 0): from Wednesday (3) to 1 gives (1 - 3 + 7) % 7 = 5 days, landing on
    // Monday.
    var dayPeriod = ((int)recurringPeriod.OffsetDayOfWeek - (int)dt.DayOfWeek + 7) % 7;
    dt = dt.AddDays(dayPeriod);
    dt = dt.Add(recurringPeriod.OffsetTime);
    if (dt <= actualTime)
    {
      dt = dt.Add(delta);
    }
    return TimeZoneInfo.ConvertTimeToUtc(dt, timeZoneInfo);
  }

  public static DateTime GetPreviousPeriod(this WeeklyRecurringPeriod recurringPeriod, DateTime date, TimeZoneInfo timeZoneInfo)
  {
    var actualTime = TimeZoneInfo.ConvertTimeFromUtc(date, timeZoneInfo);
    var delta = TimeSpan.FromDays(7 * (int)recurringPeriod.Value);
    var dt = DateTimeHelper.Round(actualTime, delta);
    var dayPeriod = ((int)recurringPeriod.OffsetDayOfWeek - (int)dt.DayOfWeek + 7) % 7;
    dt = dt.AddDays(dayPeriod);
    dt = dt.Add(recurringPeriod.OffsetTime);
    if (dt >= actualTime)
    {
      dt = dt.Add(-delta);
    }
    return TimeZoneInfo.ConvertTimeToUtc(dt, timeZoneInfo);
  }

  /// <summary>
  /// Dispatches on the runtime type. Hour, minute and second periods use the period's own GetNext
  /// instead of a calculator here, and any other type throws InvalidOperationException.
  /// </summary>
  public static DateTime GetNextPeriod(this RecurringPeriod period, DateTime date, TimeZoneInfo timeZoneInfo)
  {
    if (period is DailyRecurringPeriod)
      return ((DailyRecurringPeriod)period).GetNextPeriod(date, timeZoneInfo);
    if (period is MonthlyRecurringPeriod)
      return ((MonthlyRecurringPeriod)period).GetNextPeriod(date, timeZoneInfo);
    if (period is HourRecurringPeriod)
      return period.GetNext(date, timeZoneInfo);
    if (period is MinuteRecurringPeriod)
      return period.GetNext(date, timeZoneInfo);
    if (period is SecondRecurringPeriod)
      return period.GetNext(date, timeZoneInfo);
    if (period is WeeklyRecurringPeriod)
      return ((WeeklyRecurringPeriod)period).GetNextPeriod(date, timeZoneInfo);
    if (period is YearlyRecurringPeriod)
      return ((YearlyRecurringPeriod)period).GetNextPeriod(date, timeZoneInfo);
    throw new InvalidOperationException("Unknow reccuring period type.");
  }

  /// <summary>
  /// Same dispatch as GetNextPeriod, in the backward direction.
  /// </summary>
  public static DateTime GetPreviousPeriod(this RecurringPeriod period, DateTime date, TimeZoneInfo timeZoneInfo)
  {
    if (period is DailyRecurringPeriod)
      return ((DailyRecurringPeriod)period).GetPreviousPeriod(date, timeZoneInfo);
    if (period is MonthlyRecurringPeriod)
      return ((MonthlyRecurringPeriod)period).GetPreviousPeriod(date, timeZoneInfo);
    if (period is HourRecurringPeriod)
      return period.GetPrevious(date, timeZoneInfo);
    if (period is MinuteRecurringPeriod)
      return period.GetPrevious(date, timeZoneInfo);
    if (period is SecondRecurringPeriod)
      return period.GetPrevious(date, timeZoneInfo);
    if (period is WeeklyRecurringPeriod)
      return ((WeeklyRecurringPeriod)period).GetPreviousPeriod(date, timeZoneInfo);
    if (period is YearlyRecurringPeriod)
      return ((YearlyRecurringPeriod)period).GetPreviousPeriod(date, timeZoneInfo);
    throw new InvalidOperationException("Unknow reccuring period type.");
  }

  /// <summary>
  /// Returns at least one interval when end &gt;= start. Intervals are contiguous, each starting
  /// where the previous one ended. The first starts at the boundary strictly before start, and the
  /// last ends at now when the next boundary lies later than now.
  /// </summary>
  public static IntervalTime[] ComputePeriods(this RecurringPeriod period, ITimeService timeService, DateTime start, DateTime end, DateTime now)
  {
    if (end < start)
    {
      throw new InvalidOperationException("The end time must be greater than or equal to the start time");
    }

    var list = new List<IntervalTime>();
    // Clamping end to now stops the loop from producing intervals wholly in the future.
    if (end > now)
    {
      end = now;
    }

    // A null time zone falls back to UTC, so boundaries are then computed on UTC wall-clock time.
    var timeZoneInfo = timeService.TimeZone == null ? TimeZoneInfo.Utc : timeService.TimeZone;
    var dt1 = period.GetPreviousPeriod(start, timeZoneInfo);
    var dt2 = period.GetNextPeriod(dt1, timeZoneInfo);
    // If the first period has not finished yet, a single partial interval up to now is returned.
    if (dt2 > now)
    {
      list.Add(new IntervalTime(dt1, now));
      return list.ToArray();
    }

    list.Add(new IntervalTime(dt1, dt2));
    // Example with daily boundaries at UTC midnight, start day 1 10:00, end day 3 10:00 and now
    // later: intervals are day 1 to day 2, day 2 to day 3 and day 3 to day 4. The loop runs while
    // the last boundary is still before end, so the last interval may reach past end but not past
    // now.
    while (dt2 < end)
    {
      dt1 = dt2;
      dt2 = period.GetNextPeriod(dt1, timeZoneInfo);
      if (dt2 > now)
      {
        list.Add(new IntervalTime(dt1, now));
        break;
      }

      list.Add(new IntervalTime(dt1, dt2));
    }

    return list.ToArray();
  }

  /// <summary>
  /// Maps a day offset to a day number in the given month and year: LastDay means the month's
  /// length, and other values are their integer value capped at that length.
  /// </summary>
  private static int GetDayOffset(int year, Month monthOffset, RecurringPeriodDayOffset dayOffset)
  {
    var num = (int)dayOffset;
    if (dayOffset == RecurringPeriodDayOffset.LastDay)
      num = DateTime.DaysInMonth(year, (int)monthOffset);
    return Math.Min(num, DateTime.DaysInMonth(year, (int)monthOffset));
  }
}
