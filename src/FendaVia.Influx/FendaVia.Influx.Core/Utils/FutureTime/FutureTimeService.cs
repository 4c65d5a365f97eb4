using System;

namespace FendaVia.Influx.Utils.FutureTime;

/// <summary>
/// Tells whether a time lies in the future, i.e. after the present UTC time: there, the observed data is replaced
/// by the fallback (forecast) data.
/// </summary>
public class FutureTimeService : IFutureTimeService
{
    private readonly Func<DateTime> utcNow;

    public FutureTimeService()
        : this(() => DateTime.UtcNow)
    {
    }

    public FutureTimeService(Func<DateTime> utcNow)
    {
        this.utcNow = utcNow ?? throw new ArgumentNullException(nameof(utcNow));
    }

    public bool IsFutureTime(DateTime dateTime)
    {
        var utcTime = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
        return utcTime > utcNow();
    }
}
