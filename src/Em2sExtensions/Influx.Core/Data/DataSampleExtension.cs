using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Em2s.TimeSeries;

using System.Linq;

/// <summary>
/// Provides extension methods for <see cref="IDataSample"/> and <see cref="DataSample"/> implementations.
/// </summary>
public static class DataSampleExtension
{
    /// <summary>
    /// Duplicates the current data sample and set an updated time which corresponds to the arrival time of the sample in
    /// the system.
    /// </summary>
    /// <typeparam name="TValue">The <see cref="IDataSample.Value"/> type.</typeparam>
    /// <param name="dataSample">The current data sample instance.</param>
    /// <param name="updatedTime">The arrival time of the duplicated sample in the system.</param>
    /// <returns>The duplicated data sample.</returns>
    public static DataSample<TValue> DuplicateWithArrivalTime<TValue>(this DataSample<TValue> dataSample, DateTime updatedTime)
    {
        // The time checks run before the builder is created, and the other time-setting duplicates
        // repeat them. Keep them in step.
        ValidationHelper.IsUtcDateTime(updatedTime);
        ValidationHelper.HasNoMillisecond(updatedTime);

        return new DataSampleBuilder<TValue>(dataSample).WithUpdatedTime(updatedTime).Build();
    }

    /// <summary>
    /// Create a copy of a data sample.
    /// </summary>
    /// <typeparam name="TValue">The type of the field in the data sample.</typeparam>
    /// <param name="dataSample">The instance to copy.</param>
    /// <returns>A new data sample instance that is a clone of the parameter.</returns>
    public static DataSample<TValue> Duplicate<TValue>(this DataSample<TValue> dataSample)
        => new DataSampleBuilder<TValue>(dataSample).Build();

    /// <summary>
    /// Copies the sample with a new sample time. The time goes through the same UTC and millisecond
    /// checks as the arrival time.
    /// </summary>
    public static DataSample<TValue> DuplicateWithTime<TValue>(this DataSample<TValue> dataSample, DateTime time)
    {
        ValidationHelper.IsUtcDateTime(time);
        ValidationHelper.HasNoMillisecond(time);

        return new DataSampleBuilder<TValue>(dataSample).WithTime(time).Build();
    }

    /// <summary>
    /// Same as DuplicateWithTime, but the status is also replaced, after the time is set.
    /// </summary>
    public static DataSample<TValue> DuplicateWithTimeAndStatus<TValue>(this DataSample<TValue> dataSample, DateTime time, DataSampleStatus status)
    {
        ValidationHelper.IsUtcDateTime(time);
        ValidationHelper.HasNoMillisecond(time);

        return new DataSampleBuilder<TValue>(dataSample).WithTime(time).WithStatus(status).Build();
    }

    /// <summary>
    /// Same as DuplicateWithTimeAndStatus, and a tag is also added by name with the given status.
    /// </summary>
    public static DataSample<TValue> DuplicateWithTimeStatusAndTag<TValue>(this DataSample<TValue> dataSample, DateTime time, DataSampleStatus status, string tag)
    {
        ValidationHelper.IsUtcDateTime(time);
        ValidationHelper.HasNoMillisecond(time);

        return new DataSampleBuilder<TValue>(dataSample).WithTime(time).WithStatus(status).WithTag(tag).Build();
    }

    /// <summary>
    /// There are no time checks here because neither time is changed.
    /// </summary>
    public static DataSample<TValue> DuplicateWithStatus<TValue>(this DataSample<TValue> dataSample, DataSampleStatus status)
        => new DataSampleBuilder<TValue>(dataSample).WithStatus(status).Build();

    /// <summary>
    /// Missing samples are rejected because they have no value to replace.
    /// </summary>
    public static DataSample<TValue> DuplicateWithValue<TValue>(this DataSample<TValue> dataSample, TValue value)
    {
        if (dataSample.IsMissing)
        {
            throw new InvalidOperationException("This method should not be called with a missing data sample.");
        }

        // A forecast sample takes its arrival time as the updated time. Any other sample keeps its
        // own updated time, set explicitly on the builder.
        if (dataSample is IForecastDataSample ads)
        {
            return new DataSampleBuilder<TValue>(dataSample)
                .WithUpdatedTime(ads.ArrivalTime)
                .WithValue(value).Build();
        }

        return new DataSampleBuilder<TValue>(dataSample)
            .WithUpdatedTime(dataSample.UpdatedTime)
            .WithValue(value).Build();
    }

    /// <summary>
    /// Missing samples are rejected, as in DuplicateWithValue.
    /// </summary>
    public static DataSample<TValue> DuplicateWithValidity<TValue>(this DataSample<TValue> dataSample, bool isValid)
    {
        if (dataSample.IsMissing)
        {
            throw new InvalidOperationException("This method should not be called with a missing data sample.");
        }

        // When validity already matches, the same instance comes back, not a copy. Callers must
        // not rely on getting a new object here.
        if (dataSample.IsValid == isValid)
        {
            return dataSample;
        }

        return new DataSampleBuilder<TValue>(dataSample).WithValidity(isValid).Build();
    }

    /// <summary>
    /// Adds a name-only tag. The two-argument overload adds a name and value.
    /// </summary>
    public static DataSample<TValue> DuplicateWithTag<TValue>(this DataSample<TValue> dataSample, string tagName)
        => new DataSampleBuilder<TValue>(dataSample).WithTag(tagName).Build();

    public static DataSample<TValue> DuplicateWithTag<TValue>(this DataSample<TValue> dataSample, string tagName, string tagValue)
        => new DataSampleBuilder<TValue>(dataSample).WithTag(tagName, tagValue).Build();

    /// <summary>
    /// The sample is rebuilt from its parts instead of copied whole, so the removed tag is never
    /// carried over. Tags are then re-added one by one.
    /// </summary>
    public static DataSample<TValue> DuplicateWithTagRemoved<TValue>(this DataSample<TValue> dataSample, string tagToRemoveName)
    {
        DataSampleBuilder<TValue> builder;

        if (dataSample.IsMissing)
        {
            // A missing sample has no value or quality to copy. The builder starts from a fresh
            // missing sample at the same time, with the source status.
            builder = new DataSampleBuilder<TValue>(DataSampleHelper.CreateMissing<TValue>(dataSample.Time).DuplicateWithStatus(dataSample.Status));
        }
        else
        {
            // Only time, value, status, quality, validity and updated time are carried over.
            // Anything else on the source is left behind.
            builder = new DataSampleBuilder<TValue>(dataSample.Time, dataSample.Value).WithStatus(dataSample.Status).WithQuality(dataSample.Quality).WithValidity(dataSample.IsValid).WithUpdatedTime(dataSample.UpdatedTime);
        }

        // Every tag with that name is dropped, not just the first. If no tag has the name, the
        // result holds all the source tags.
        foreach (var tag in dataSample.Tags)
        {
            if (tag.Name != tagToRemoveName)
            {
                // Tags without a value are re-added name-only, so they keep their shape.
                if (tag.Value != null)
                {
                    builder.WithTag(tag.Name, tag.Value);
                }
                else
                {
                    builder.WithTag(tag.Name);
                }
            }
        }
        return builder.Build();
    }

    /// <summary>
    /// Gets the forecast start time if the input sample is a forecast one, else return the sample time.
    /// </summary>
    /// <param name="dataSample">The sample.</param>
    /// <returns>The time.</returns>
    public static DateTime GetForecastStartTime(this IDataSample dataSample)
    {
        // For a forecast sample, the start is the forecast's own time rather than the sample time.
        if (dataSample is IForecastDataSample ads)
        {
            return ads.Forecast.Time;
        }

        return dataSample.Time;
    }

    /// <summary>
    /// Checks if the sample is a forecast one.
    /// </summary>
    /// <param name="dataSample">The sample.</param>
    /// <returns>True if forecast else false.</returns>
    public static bool IsForecast(this IDataSample dataSample)
    {
        if (dataSample is IForecastDataSample)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The result is lazy. Each enumeration builds a fresh set of builders from the samples.
    /// </summary>
    public static IEnumerable<DataSampleBuilder<TValue>> AsDataSampleBuilder<TValue>(this IEnumerable<DataSample<TValue>> samples)
    {
        return samples.Select(d => new DataSampleBuilder<TValue>(d));
    }

    /// <summary>
    /// The result is lazy. Each enumeration calls Build again and yields new samples.
    /// </summary>
    public static IEnumerable<DataSample<TValue>> AsDataSamples<TValue>(this IEnumerable<DataSampleBuilder<TValue>> samples)
    {
        return samples.Select(d => d.Build());
    }
}
