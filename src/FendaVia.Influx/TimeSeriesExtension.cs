/*
 * Gives time series blocking versions of the asynchronous sample queries: each method hands its
 * arguments unchanged to the matching TimeSeriesExtensionAsync call through
 * AsyncHelper.RunSynchronously and returns that call's result. One GetBestValidDataSamples
 * overload instead runs several awaited queries inside a single delegate and merges their results.
 * GetQuantityId reads a property without any query.
 */
using System;
using System.Linq;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx;

public static class TimeSeriesExtension
{
    /// <summary>
    /// The optional snapshotTime is forwarded as given, null by default. The ranges,
    /// includePrevious flags and query flags of the methods below are passed through the same way
    /// and are never read here.
    /// </summary>
    public static DataSample<T> GetDataSample<T>(this TimeSeriesBase<T> timeSeries, DateTime time, DateTime? snapshotTime = null)
    {
        return AsyncHelper.RunSynchronously(() => TimeSeriesExtensionAsync.GetDataSampleAsync(timeSeries, time, snapshotTime));
    }

    public static DataSample<T> GetValidDataSample<T>(this TimeSeriesBase<T> timeSeries, DateTime time, DateTime? snapshotTime = null)
    {
        return AsyncHelper.RunSynchronously(() => TimeSeriesExtensionAsync.GetValidDataSampleAsync(timeSeries, time, snapshotTime));
    }

    public static DataSample<T>[] GetDataSamples<T>(this TimeSeriesBase<T> timeSeries, DateTime startTime, DateTime endTime,
        bool includePrevious = false, TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty, DateTime? snapshotTime = null)
    {
        return AsyncHelper.RunSynchronously(() => TimeSeriesExtensionAsync.GetDataSamplesAsync(timeSeries, startTime, endTime, includePrevious, options, snapshotTime));
    }

    public static DataSample<T>[] GetValidDataSamples<T>(this TimeSeriesBase<T> timeSeries, DateTime startTime, DateTime endTime,
        bool includePrevious = false, TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty, DateTime? snapshotTime = null)
    {
        return AsyncHelper.RunSynchronously(() => TimeSeriesExtensionAsync.GetValidDataSamplesAsync(timeSeries, startTime, endTime, includePrevious, options, snapshotTime));
    }

    /// <summary>
    /// Forwards to GetForecastTimesAsync, the only wrapper here whose name differs from the name of
    /// its async target.
    /// </summary>
    public static DateTime[] GetAllForecastTimes<T>(this TimeSeriesBase<T> timeSeries, DateTime startTime, DateTime endTime)
    {
        return AsyncHelper.RunSynchronously(() => TimeSeriesExtensionAsync.GetForecastTimesAsync(timeSeries, startTime, endTime));
    }

    /// <summary>
    /// This overload passes only the forecast time and flags, while the one below also passes a
    /// start and end time.
    /// </summary>
    public static DataSample<T>[] GetForecastDataSamples<T>(this TimeSeriesBase<T> timeSeries,
        DateTime forecastTime, TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty)
    {
        return AsyncHelper.RunSynchronously(() => TimeSeriesExtensionAsync.GetForecastDataSamplesAsync(timeSeries, forecastTime, options));
    }

    public static DataSample<T>[] GetForecastDataSamples<T>(this TimeSeriesBase<T> timeSeries,
        DateTime startTime, DateTime endTime, DateTime forecastTime, TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty)
    {
        return AsyncHelper.RunSynchronously(() => TimeSeriesExtensionAsync.GetForecastDataSamplesAsync(timeSeries, startTime, endTime, forecastTime, options));
    }

    public static DataSample<T>[] GetLastForecastDataSamples<T>(this TimeSeriesBase<T> timeSeries,
        DateTime forecastTime, TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty)
    {
        return AsyncHelper.RunSynchronously(() => TimeSeriesExtensionAsync.GetLastForecastDataSamplesAsync(timeSeries, forecastTime, options));
    }

    public static DataSample<T>[] GetLastForecastDataSamples<T>(this TimeSeriesBase<T> timeSeries,
        DateTime startTime, DateTime endTime, DateTime forecastTime, TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty)
    {
        return AsyncHelper.RunSynchronously(() => TimeSeriesExtensionAsync.GetLastForecastDataSamplesAsync(timeSeries, startTime, endTime, forecastTime, options));
    }

    public static DataSample<T>[] GetBestDataSamples<T>(this TimeSeriesBase<T> timeSeries,
        DateTime startTime, DateTime endTime, bool includePrevious = false, TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty)
    {
        return AsyncHelper.RunSynchronously(() => TimeSeriesExtensionAsync.GetBestDataSamplesAsync(timeSeries, startTime, endTime, includePrevious, options));
    }

    /// <summary>
    /// Adds loadMultipleForecasts, which goes to the async call between includePrevious and the
    /// flags.
    /// </summary>
    public static DataSample<T>[] GetBestDataSamples<T>(this TimeSeriesBase<T> timeSeries,
        DateTime startTime, DateTime endTime, bool includePrevious, bool loadMultipleForecasts, TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty)
    {
        return AsyncHelper.RunSynchronously(() => TimeSeriesExtensionAsync.GetBestDataSamplesAsync(timeSeries, startTime, endTime, includePrevious, loadMultipleForecasts, options));
    }

    public static DataSample<T>[] GetBestValidDataSamples<T>(this TimeSeriesBase<T> timeSeries,
        DateTime startTime, DateTime endTime, bool includePrevious, TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty)
    {
        return AsyncHelper.RunSynchronously(() => TimeSeriesExtensionAsync.GetBestValidDataSamplesAsync(timeSeries, startTime, endTime, includePrevious, options));
    }

    /// <summary>
    /// Gets the best valid samples of the range; with <paramref name="alsoGetDataSampleBeforeAndAfterRange"/>, the last
    /// valid sample before the range and the first one after it are included too.
    /// </summary>
    public static DataSample<T>[] GetBestValidDataSamples<T>(this TimeSeriesBase<T> timeSeries,
        DateTime startTime, DateTime endTime, bool includePrevious, bool alsoGetDataSampleBeforeAndAfterRange, TimeSpan maximumLookupPeriod,
        TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty)
    {
        // All three queries run inside one asynchronous delegate, so a single blocking call covers
        // them, and ConfigureAwait(false) keeps their continuations off the caller's context.
        return AsyncHelper.RunSynchronously(async () =>
        {
            // The fixed false fills the async overload's argument after includePrevious.
            // maximumLookupPeriod is used only by this first query and not by the two border
            // lookups below.
            var samples = (await TimeSeriesExtensionAsync.GetBestValidDataSamplesAsync(timeSeries, startTime, endTime, includePrevious, false, maximumLookupPeriod, options).ConfigureAwait(false)).ToList();
            if (alsoGetDataSampleBeforeAndAfterRange)
            {
                // Queries one second before startTime for a valid, non-missing sample and inserts
                // it only when it is earlier than the first range sample, which avoids repeating a
                // range sample and keeps the order ascending. Example: range samples at 10:00 and
                // 11:00 and a result at 09:30 give 09:30, 10:00, 11:00.
                var before = await timeSeries.GetDataSampleAsync(new InstantTimeSeriesQuery(startTime.AddSeconds(-1)) { IsValid = true, IsMissing = false }).ConfigureAwait(false);
                if (before != null && (samples.Count == 0 || before.Time < samples[0].Time))
                {
                    samples.Insert(0, before);
                }

                // Queries one second after endTime with AfterTime set and appends the result only
                // when it is later than the last sample. Because the earlier border sample is
                // inserted first, an empty range can return just the two border samples, and the
                // later one is kept only when its time follows the earlier one.
                var after = await timeSeries.GetDataSampleAsync(new InstantTimeSeriesQuery(endTime.AddSeconds(1)) { IsValid = true, IsMissing = false, AfterTime = true }).ConfigureAwait(false);
                if (after != null && (samples.Count == 0 || after.Time > samples[samples.Count - 1].Time))
                {
                    samples.Add(after);
                }
            }

            return samples.ToArray();
        });
    }

    /// <summary>
    /// Forwards both the range and the forecast time, together with inclurePrevious and the flags,
    /// to the combined async query.
    /// </summary>
    public static DataSample<T>[] GetHindcastAndForecastDataSamples<T>(this TimeSeriesBase<T> timeSeries,
        DateTime startTime, DateTime endTime, DateTime forecastTime, bool inclurePrevious, TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty)
    {
        return AsyncHelper.RunSynchronously(() => TimeSeriesExtensionAsync.GetHindcastAndForecastDataSamplesAsync(timeSeries, startTime, endTime, forecastTime, inclurePrevious, options));
    }

    /// <summary>
    /// Reads QuantityId straight from the series, with no query and no blocking call, so a null id
    /// is returned as null.
    /// </summary>
    public static Guid? GetQuantityId<T>(this TimeSeriesBase<T> timeSeries)
    {
        return timeSeries.QuantityId;
    }
}
