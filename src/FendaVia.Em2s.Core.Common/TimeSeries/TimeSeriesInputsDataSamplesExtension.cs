namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Defines extensions methods for having missing values in inputs.
/// </summary>
public static class TimeSeriesInputsDataSamplesExtension
{
    /// <summary>
    /// Get the last data sample before than the passed time.
    /// </summary>
    /// <typeparam name="TValue">The TValue.</typeparam>
    /// <param name="inputs">The time series inputs.</param>
    /// <param name="input">The associated time series instance to inspect.</param>
    /// <param name="time">The time before which to search.</param>
    /// <returns>The last data sample before the time, or a missing data sample if there is none.</returns>
    public static DataSample<TValue> GetBeforeOrDefault<TValue>(this TimeSeriesInputsDataSamples inputs, TimeSeriesBase<TValue> input, DateTime time)
    {
        // LastOrDefault takes the final sample GetBefore yields. Null means nothing precedes the
        // time.
        var last = inputs.GetBefore(input, time).LastOrDefault();
        if (last == null)
        {
            // The missing placeholder is stamped with the query time, not with any sample's time.
            return (DataSample<TValue>)DataSample<TValue>.CreateMissing(time);
        }

        return last;
    }

    /// <summary>
    /// Check if one or more time series has missing values.
    /// </summary>
    /// <typeparam name="TValue">The type of the values in the time series.</typeparam>
    /// <param name="inputs">The time series inputs.</param>
    /// <param name="timeSeries">The time serie to inspect.</param>
    /// <returns>True if one or more data samples are <see cref="IDataSample.IsMissing"/>.</returns>
    public static bool HasMissingValues<TValue>(this TimeSeriesInputsDataSamples inputs, params TimeSeriesBase<TValue>[] timeSeries)
    {
        // The first null series or missing sample returns true at once. An empty list returns
        // false.
        foreach (TimeSeriesBase<TValue> time in timeSeries)
        {
            if (time == null)
            {
                return true;
            }

            // A null sample counts as missing, just like one flagged IsMissing.
            if (inputs.Get(time).Any(d => d == null || d.IsMissing))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Check if one or more time series has missing values at a time.
    /// </summary>
    /// <typeparam name="TValue">The type of the values in the time series.</typeparam>
    /// <param name="inputs">The time series inputs.</param>
    /// <param name="time">The time to inspect.</param>
    /// <param name="timeSeries">The time serie to inspect.</param>
    /// <returns>True if one or more data samples are <see cref="IDataSample.IsMissing"/>.</returns>
    public static bool HasMissingValues<TValue>(this TimeSeriesInputsDataSamples inputs, DateTime time, params TimeSeriesBase<TValue>[] timeSeries)
    {
        foreach (TimeSeriesBase<TValue> serie in timeSeries)
        {
            if (serie == null)
            {
                return true;
            }

            // This checks only the sample at that exact time. A null result counts as missing.
            DataSample<TValue>? d = inputs.Get(serie, time);
            if (d == null || d.IsMissing)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Check if one or more time series has missing values at a time.
    /// </summary>
    /// <typeparam name="TValue">The type of the values in the time series.</typeparam>
    /// <param name="inputs">The time series inputs.</param>
    /// <param name="time">The time to inspect.</param>
    /// <param name="timeSeries">The time series to inspect.</param>
    /// <returns>True if one or more data samples are <see cref="IDataSample.IsMissing"/>.</returns>
    public static bool HasMissingValues<TValue>(this TimeSeriesInputsDataSamples inputs, DateTime time, IEnumerable<TimeSeriesBase<TValue>> timeSeries)
    {
        // This overload copies the sequence into an array and reuses the params version.
        return inputs.HasMissingValues(time, timeSeries.ToArray());
    }

    /// <summary>
    /// Check if one or more time series has missing or invalid values for the entire time series data.
    /// </summary>
    /// <typeparam name="TValue">The type of the values in the time series.</typeparam>
    /// <param name="inputs">The time series inputs.</param>
    /// <param name="timeSeries">The time serie to inspect.</param>
    /// <returns>True if one or more data samples are <see cref="IDataSample.IsMissing"/> or <see
    /// cref="IDataSample.IsInvalid"/>.</returns>
    public static bool HasMissingOrInvalidValues<TValue>(this TimeSeriesInputsDataSamples inputs, params TimeSeriesBase<TValue>[] timeSeries)
    {
        foreach (TimeSeriesBase<TValue> time in timeSeries)
        {
            if (time == null)
            {
                return true;
            }

            // This is the same scan as HasMissingValues, but an invalid sample also counts.
            if (inputs.Get(time).Any(d => d == null || d.IsInvalidOrMissing()))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Check if one or more time series has missing values for entire time series.
    /// </summary>
    /// <typeparam name="TValue">The type of the values in the time series.</typeparam>
    /// <param name="inputs">The time series inputs.</param>
    /// <param name="timeSeries">The time series to inspect.</param>
    /// <returns>True if one or more data samples are <see cref="IDataSample.IsMissing"/>.</returns>
    public static bool HasMissingdValues<TValue>(this TimeSeriesInputsDataSamples inputs, IEnumerable<TimeSeriesBase<TValue>> timeSeries)
    {
        // This forwards to the whole-series HasMissingValues.
        return inputs.HasMissingValues(timeSeries.ToArray());
    }

    /// <summary>
    /// Check if one or more time series has missing or invalid values at a time.
    /// </summary>
    /// <typeparam name="TValue">The type of the values in the time series.</typeparam>
    /// <param name="inputs">The time series inputs.</param>
    /// <param name="time">The time to inspect.</param>
    /// <param name="timeSeries">The time series to inspect.</param>
    /// <returns>True if one or more data samples are <see cref="IDataSample.IsMissing"/> or <see
    /// cref="IDataSample.IsInvalid"/>.</returns>
    public static bool HasMissingOrInvalidValue<TValue>(this TimeSeriesInputsDataSamples inputs, DateTime time, params TimeSeriesBase<TValue>[] timeSeries)
    {
        foreach (TimeSeriesBase<TValue> serie in timeSeries)
        {
            if (serie == null)
            {
                return true;
            }

            // A null sample counts as missing. Otherwise the sample must be neither invalid nor
            // missing.
            var d = inputs.Get(serie, time);
            if (d == null || d.IsInvalidOrMissing())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Check if one or more time series has missing values at a time.
    /// </summary>
    /// <typeparam name="TValue">The type of the values in the time series.</typeparam>
    /// <param name="inputs">The time series inputs.</param>
    /// <param name="time">The time to inspect.</param>
    /// <param name="timeSeries">The time series to inspect.</param>
    /// <returns>True if one or more data samples are <see cref="IDataSample.IsMissing"/>.</returns>
    public static bool HasMissingValue<TValue>(this TimeSeriesInputsDataSamples inputs, DateTime time, IEnumerable<TimeSeriesBase<TValue>> timeSeries)
    {
        // This forwards to the time-specific HasMissingValues, not to HasMissingOrInvalidValue.
        return inputs.HasMissingValues(time, timeSeries.ToArray());
    }

    /// <summary>
    /// Check if one or more time series has invalid values.
    /// </summary>
    /// <typeparam name="TValue">The type of the values in the time series.</typeparam>
    /// <param name="inputs">The time series inputs.</param>
    /// <param name="timeSeries">The time series to inspect.</param>
    /// <returns>True if one or more data samples are <see cref="IDataSample.IsInvalid"/>.</returns>
    public static bool HasInvalidValues<TValue>(this TimeSeriesInputsDataSamples inputs, TimeSeriesBase<TValue> timeSeries)
    {
        // A null series counts as invalid, matching how the other checks treat null.
        if (timeSeries == null)
        {
            return true;
        }

        // Missing samples are skipped, so only samples that are present and invalid make this
        // true.
        if (inputs.Get(timeSeries).Any(d => d.IsNotMissing() && d.IsInvalid()))
        {
            return true;
        }

        return false;
    }
}
