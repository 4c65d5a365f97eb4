/*
 * Maps a recurring-period configuration to the TimeSpan a scheduler uses by testing its concrete
 * subtype in turn. Any subtype other than the four handled here throws InvalidOperationException.
 */
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s;

public static class RecurringPeriodConfigurationExtension
{
    public static TimeSpan ParseSchedulerConfiguration(this RecurringPeriodConfiguration period)
    {
        if (period is SecondRecurringPeriodConfiguration s) { return TimeSpan.FromSeconds((int)s.Value); }
        // Minute offsets count in seconds, so Value 5 with Offset 30 gives 00:05:30. The hour and
        // daily Offset is already a TimeSpan and is added as is.
        if (period is MinuteRecurringPeriodConfiguration m) { return TimeSpan.FromMinutes((int)m.Value).Add(TimeSpan.FromSeconds(m.Offset)); }
        if (period is HourRecurringPeriodConfiguration h) { return TimeSpan.FromHours((int)h.Value).Add(h.Offset); }
        if (period is DailyRecurringPeriodConfiguration j) { return TimeSpan.FromDays(1).Add(j.Offset); }

        throw new InvalidOperationException("Unsupported Recurring Period Configuration type " + period.GetType().FullName);
    }
}
