namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Defines extensions methods for dependent compute Runtime registration.
/// </summary>
public static class TimeSeriesComputeExtension
{
    /// <summary>
    /// Registers a runtime that depends on many other instance of <see cref="TimeSeriesBase{TValue}"/>.
    /// </summary>
    /// <typeparam name="TValue">The <see cref="TimeSeriesBase{TValue}.Value"/> type.</typeparam>
    /// <param name="dependencies">The current <see cref="ITimeSeriesDependencies"/> instance.</param>
    /// <param name="target">The <see cref="TimeSeriesBase{TValue}"/> instance which depends on multiple other
    /// time series.</param>
    /// <param name="sources">All other <see cref="TimeSeriesBase{TValue}"/> that <paramref name="target"/>
    /// depends on.</param>
    public static void RegisterTimeSeries<TValue>(this ITimeSeriesDependencies dependencies, TimeSeriesBase<TValue> target, params TimeSeriesBase<TValue>[] sources)
    {
        // If any source is null, the target is not registered at all and no error is raised. With
        // no sources, the target is registered with an empty array.
        if (sources.Count(s => s == null) > 0)
        {
            return;
        }

        dependencies.Register(target, sources);
    }
}
