/*
 * Maps instants to calendar-year boundaries. Both Get methods convert to local time through the
 * inner calendar's time service, build local midnight on January 1, and convert that back to UTC.
 * Add is handed to an hourly calendar built in the constructor.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx;

/// <summary>
/// <see cref="IPeriodicCalendar"/>. First day of a year, at local midnight.
/// </summary>
public sealed class LocalYearlyPeriodicCalendar : IPeriodicCalendar
{
    private readonly LocalStandardTimePeriodicCalendar localStandardTimePeriodicCalendar;
    private readonly ITimeService timeService;

    public LocalYearlyPeriodicCalendar(ITimeService timeService)
    {
        this.timeService = timeService;
        // Hourly period with zero offset. It handles Add and supplies the time service used by
        // both Get methods.
        this.localStandardTimePeriodicCalendar =
            new LocalStandardTimePeriodicCalendar(TimeSpan.FromHours(1), TimeSpan.Zero, this.timeService);
    }
    public DateTime GetCurrent(DateTime dateTime)
    {
        var localTime = localStandardTimePeriodicCalendar.TimeService.ConvertTimeToLocal(dateTime);
        var localDate = new DateTime(localTime.Year, 1, 1, 0, 0, 0, DateTimeKind.Local);
        return localStandardTimePeriodicCalendar.TimeService.ConvertTimeToUtc(localDate);
    }

    public DateTime GetNext(DateTime dateTime)
    {
        // Starting from GetCurrent means any instant inside local year Y yields local January 1 of
        // Y+1.
        var localTime = localStandardTimePeriodicCalendar.TimeService.ConvertTimeToLocal(GetCurrent(dateTime));
        var localDate = new DateTime(localTime.AddYears(1).Year, 1, 1, 0, 0, 0, DateTimeKind.Local);
        return localStandardTimePeriodicCalendar.TimeService.ConvertTimeToUtc(localDate);
    }

    public DateTime Add(DateTime dateTime, TimeSpan value)
    {
        return localStandardTimePeriodicCalendar.Add(dateTime, value);
    }
}
