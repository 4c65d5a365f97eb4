/*
 * Builds samples for a set of time series of doubles on one shared time grid by carrying each
 * series' last value forward. ResampleAsync gathers the distinct times of all valid, non-missing
 * samples at or after the start time. It optionally adds periodic times, sorts them, then
 * resamples each series in turn on a worker task. ResampleSerie first emits a start-time sample
 * from the last value at or before the start. It then walks the grid with a sample index, taking
 * the series' own sample where its time matches and otherwise copying the current value at the
 * grid time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx;

public class ProlongationDataSampleResampler
{
    /// <summary>
    /// Returns one entry per input series, in input order, keeping each TimeSeries, and awaits the
    /// series one after another. If no series holds a valid, non-missing sample, the input comes
    /// back as a plain list without resampling, and an empty collection gives an empty list.
    /// </summary>
    public async Task<List<TimeSeriesDataSamples<double>>> ResampleAsync(
        IEnumerable<TimeSeriesDataSamples<double>> timeSeriesDataSamplesCollection,
        DataSampleResamplingOptions options,
        CancellationToken cancellationToken = default)
    {
        timeSeriesDataSamplesCollection.IsNotNull();
        options.IsNotNull();

        var inputSamples = timeSeriesDataSamplesCollection.SelectMany(timeSeriesDataSample => timeSeriesDataSample.DataSamples)
            .Where(sample => sample.IsValidAndNotMissing())
            .ToList();
        if (!inputSamples.Any()) return timeSeriesDataSamplesCollection.ToList();

        var allTimes = inputSamples.Where(
            sample => sample.Time >= options.StartTime).Select(sample => sample.Time).Distinct().ToList();
        if (options.AddPeriodicAddition) allTimes = CompleteTimesWithAggregationTimeSpan(allTimes, options).ToList();
        var allOrderedTimes = allTimes.OrderBy(time => time).ToList();

        var allTimeSeriesDataSamples = new List<TimeSeriesDataSamples<double>>();
        foreach (var timeSeriesDataSamples in timeSeriesDataSamplesCollection)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var resultSample = await ResampleSerieAsync(timeSeriesDataSamples, options.StartTime, allOrderedTimes, cancellationToken).ConfigureAwait(false);
            allTimeSeriesDataSamples.Add(
                new TimeSeriesDataSamples<double>(timeSeriesDataSamples.TimeSeries, resultSample));
        }

        return allTimeSeriesDataSamples;
    }

    private async Task<List<DataSample<double>>> ResampleSerieAsync(
        TimeSeriesDataSamples<double> timeSeriesDataSample,
        DateTime startTime, List<DateTime> allTimes,
        CancellationToken cancellationToken)
    {
        return await Task.Run(() =>
                ResampleSerie(timeSeriesDataSample, startTime, allTimes, cancellationToken))
            .ConfigureAwait(false);
    }

    private List<DataSample<double>> ResampleSerie(
        TimeSeriesDataSamples<double> timeSeriesDataSample, DateTime startTime,
        List<DateTime> allTimes, CancellationToken cancellationToken)
    {
        // Capacity covers the optional start-time sample plus one entry per grid time. A series
        // with no valid sample yields an empty list even when other series fill the grid.
        var resultList = new List<DataSample<double>>(allTimes.Count + 1);

        var timeSeriesSamplesArray = timeSeriesDataSample.DataSamples
            .Where(sample => sample.IsValidAndNotMissing()).ToArray();
        if (timeSeriesSamplesArray.Length == 0) return resultList;

        DataSample<double>? previousSample = null;
        // The search stops at the first sample later than the start, so it relies on the valid
        // samples being in time order.
        var lastSampleBeforeSearchResult = SearchLastSampleBeforeOrAtStart(startTime, timeSeriesSamplesArray);

        // The same CurrentSampleAndIndex object is passed in, so when the last sample lies before
        // the start, its copy at startTime replaces it there and becomes the value carried
        // forward.
        resultList = AddAtStartTimeIfLastSampleBeforeIsBeforeOrAtStart(resultList, lastSampleBeforeSearchResult, startTime);

        // With nothing at or before the start, carrying begins at the first sample with index 0,
        // so grid times before that sample are skipped and produce no entry.
        lastSampleBeforeSearchResult.Sample ??= timeSeriesSamplesArray[0];

        for (var i = 0; i < allTimes.Count; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var currentTime = allTimes[i];
            if (currentTime == startTime) continue;
            if (currentTime < lastSampleBeforeSearchResult.Sample.Time) continue;

            previousSample = lastSampleBeforeSearchResult.Sample;
            var movedBufferToCurrentTime =
                MoveBufferToLastBeforeCurrentTime(
                    new CurrentSampleAndIndex {Sample = previousSample, Index = lastSampleBeforeSearchResult.Index},
                    timeSeriesSamplesArray, currentTime);
            // Every time of this series at or after the start is in the grid, so its own samples
            // are met here exactly and the index moves only on such a match.
            if (movedBufferToCurrentTime.Sample.Time == currentTime)
            {
                resultList.Add(movedBufferToCurrentTime.Sample);
                lastSampleBeforeSearchResult.Sample = movedBufferToCurrentTime.Sample;
                lastSampleBeforeSearchResult.Index = movedBufferToCurrentTime.Index;
                continue;
            }

            // No sample exists at this grid time, so the carried value is copied there with its
            // status, and the copy's later time lets the following grid times pass the check
            // above. Example: samples 01:00=5 and 03:00=7 on grid 01:00, 02:00, 03:00 give 5, then
            // 5 copied at 02:00, then 7.
            lastSampleBeforeSearchResult.Sample = lastSampleBeforeSearchResult.Sample.DuplicateWithTimeAndStatus(
                allTimes[i], lastSampleBeforeSearchResult.Sample.Status);
            resultList.Add(lastSampleBeforeSearchResult.Sample);
        }

        return resultList;
    }

    /// <summary>
    /// Starting at Index, this loads samples while the held one is earlier than currentTime. It
    /// stops on the first sample at or after currentTime without consuming its index, or on the
    /// last sample when the array runs out.
    /// </summary>
    private CurrentSampleAndIndex MoveBufferToLastBeforeCurrentTime(CurrentSampleAndIndex buffer,
        DataSample<double>[] validSamples, DateTime currentTime)
    {
        while (buffer.Index < validSamples.Length && buffer.Sample.Time.Ticks < currentTime.Ticks)
        {
            buffer.Sample = validSamples[buffer.Index];
            if (buffer.Sample.Time.Ticks < currentTime.Ticks) buffer.Index++;
        }

        return buffer;
    }

    /// <summary>
    /// Returns the last sample at or before startTime, or null if the first one is already later.
    /// Index is the position of the first sample after startTime, or the array length.
    /// </summary>
    private CurrentSampleAndIndex SearchLastSampleBeforeOrAtStart(DateTime startTime,
        DataSample<double>[] samples)
    {
        var i = 0;
        DataSample<double>? lastSample = null;
        for (; i < samples.Length && samples[i].Time <= startTime; i++) lastSample = samples[i];

        return new CurrentSampleAndIndex {Sample = lastSample, Index = i};
    }

    /// <summary>
    /// Adds times from StartTime in steps of PeriodicAddition up to but not including the latest
    /// collected time, skipping ones already present, and leaves the sorting to the caller.
    /// Example: start 00:00, step 1 h and times 00:30 and 02:15 add 00:00, 01:00 and 02:00.
    /// </summary>
    private IEnumerable<DateTime> CompleteTimesWithAggregationTimeSpan(IEnumerable<DateTime> allTimes, DataSampleResamplingOptions options)
    {
        if (!allTimes.Any()) return allTimes;

        var allTimesList = allTimes.ToList();
        var maxDateTime = allTimes.Max();
        for (var currentDateTime = options.StartTime; currentDateTime < maxDateTime; currentDateTime = currentDateTime.Add(options.PeriodicAddition))
        {
            if (!allTimesList.Contains(currentDateTime)) allTimesList.Add(currentDateTime);
        }

        return allTimesList;
    }

    private List<DataSample<double>> AddAtStartTimeIfLastSampleBeforeIsBeforeOrAtStart(
        List<DataSample<double>> resultList, CurrentSampleAndIndex lastSample, DateTime startTime)
    {

        // A sample exactly at the start is added as it is, and an earlier one is copied with
        // startTime. Nothing is added when no sample lies at or before the start.
        if (lastSample.Sample == null) return resultList;
        if (lastSample.Sample.Time < startTime)
        {
            lastSample.Sample = lastSample.Sample.DuplicateWithTime(startTime);
            resultList.Add(lastSample.Sample);
        }
        else if (lastSample.Sample.Time == startTime)
        {
            resultList.Add(lastSample.Sample);
        }

        return resultList;
    }

    /// <summary>
    /// A mutable reference holder for the carried sample and the index to resume scanning from.
    /// ResampleSerie relies on changes made through one reference being seen through the others.
    /// </summary>
    private sealed class CurrentSampleAndIndex
    {
        public DataSample<double>? Sample { get; set; }
        public int Index { get; set; }
    }
}
