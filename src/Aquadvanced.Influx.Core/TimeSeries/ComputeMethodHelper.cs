/*
 * Static helpers for compute methods. They filter input samples, compute sample quality with
 * DefaultDataSampleQualityMethod, and merge validity flags. The params overloads turn their
 * arguments into lists or sequences and pass them on to the collection-based overloads.
 */
using FendaVia.Em2s.TimeSeries;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.TimeSeries;

public static class ComputeMethodHelper
{
    /// <summary>
    /// The array becomes a List, which fits IReadOnlyCollection, so the call goes to the extension
    /// overload below. That overload drops null entries.
    /// </summary>
    public static DataSampleQuality ComputeDefaultDataSampleQualityMethod<TValue>(params DataSample<TValue>[] dataSamples)
    {
        return ComputeDefaultDataSampleQualityMethod(dataSamples.ToList());
    }

    /// <summary>
    /// Returns null when timeSeries is null or inputs.Get gives null. Otherwise it drops null and
    /// missing samples, so the result can be an empty array.
    /// </summary>
    public static DataSample<TValue>[] GetNonMissingOrNull<TValue>(this TimeSeriesInputsDataSamples inputs, TimeSeriesBase<TValue> timeSeries)
    {
        if (timeSeries == null) return null;

        var result = inputs.Get(timeSeries);
        if (result != null)
        {
            return result.Where(d => d != null && !d.IsMissing).ToArray();
        }

        return null;
    }

    /// <summary>
    /// Null entries are removed before a new DefaultDataSampleQualityMethod computes the quality.
    /// </summary>
    public static DataSampleQuality ComputeDefaultDataSampleQualityMethod<TValue>(this IReadOnlyCollection<DataSample<TValue>> dataSamples)
    {
        return new DefaultDataSampleQualityMethod { }
            .Compute(dataSamples.Where(d => d != null).ToList());
    }

    public static DataSampleQuality Compute<TValue>(this IDataSampleQualityMethod method, params DataSample<TValue>[] dataSamples)
    {
        return method.Compute(dataSamples.ToList());
    }

    /// <summary>
    /// Null samples are skipped, so only the IsValid of the samples that are present counts.
    /// </summary>
    public static bool GetMergedValidity(this IEnumerable<DataSample> dataSamples)
    {
        return GetMergedValidity(dataSamples.Where(s => s != null).Select(d => d.IsValid));
    }

    public static bool GetMergedValidity(params DataSample[] dataSamples)
    {
        return GetMergedValidity(dataSamples.Where(s => s != null).Select(d => d.IsValid));
    }

    public static bool GetMergedValidity(params bool[] validities)
    {
        return GetMergedValidity(validities.ToList());
    }

    /// <summary>
    /// Returns true only when no flag is false. For example, (true, false, true) gives false, and
    /// an empty sequence gives true.
    /// </summary>
    public static bool GetMergedValidity(IEnumerable<bool> validities)
    {
        return !validities.Any(v => !v);
    }
}
