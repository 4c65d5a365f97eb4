/*
 * Computes daily steady-flow diagnostics for each local calendar day of a requested period and
 * saves them to the model's time series. Weather-type samples are first turned into dry intervals,
 * which are then narrowed to whole days whose hourly flows all pass the model's flow condition; a
 * daily hourly profile is built from flow history. For each day with enough flow data, the total,
 * dry, rain, steady and waste-water volumes and the night flow are derived and the hourly profile
 * and hourly excess volumes are saved at once. The daily metrics are gathered and saved together
 * at the end, through a dispatcher that lives for one Compute call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities.Models.HydraulicDiagnostic;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Entities;

/// <summary>
/// Holds one model and one cancellation token; every long loop checks the token so a cancelled run
/// stops between steps by throwing.
/// </summary>
public class SteadyFlowDiagnosticRun
{
    static readonly TraceSource TraceSource = Consts.CreateTraceSource();

    private readonly IComputeDispatcherFactory dispatcherFactory;
    private readonly SteadyFlowDiagnosticModel model;
    private readonly ISteadyFlowMetricsValidator metricsValidator;
    private CancellationToken cancellationToken;
    /// <summary>
    /// Aggregation step for the weighted-mean flow check in FilterFlowDays.
    /// </summary>
    private TimeSpan computePeriod = TimeSpan.FromHours(1);

    public SteadyFlowDiagnosticRun(SteadyFlowDiagnosticModel model, CancellationToken token,
        ISteadyFlowMetricsValidator metricsValidator, IComputeDispatcherFactory dispatcherFactory)
    {
        this.model = model;
        this.cancellationToken = token;
        this.metricsValidator = metricsValidator;
        this.dispatcherFactory = dispatcherFactory;
    }

    public void Compute(InfluxPeriodInterval computationInterval)
    {
        var start = computationInterval.StartTime.ToUniversalTime();
        var end = computationInterval.EndTime.ToUniversalTime();
        // History starts MaxHistory before the requested start, so the profile and night flow can
        // look back past the first computed day.
        var maxStart = start.Add(-model.MaxHistory);

        TraceSource.TraceVerbose(EntitiesResources.StartSteadyFlowCompute, model.Name, start, end);

        var dryIntervals = FilterDryIntervals(maxStart, end);
        // Dry intervals that survive the flow filter, cut into one-day intervals; only whether
        // this array is empty is used below.
        var computeDays = FilterFlowDays(dryIntervals).SelectMany(interval =>
                DateTimeExtensions.GetIntervals(interval.Start!.Value, interval.End!.Value, TimeSpan.FromDays(1)))
            .ToArray();

        var dateStart = start.ToLocalTime();
        var dateEnd = end.ToLocalTime();

        var interval = new InfluxPeriodSpan(1, InfluxPeriodSpanUnit.Days);
        // Days follow local midnight boundaries and are converted back to UTC, so a day may not
        // start at 00:00 UTC.
        var days =
            interval.GetIntervals(dateStart, dateEnd)
                .Select(interval => interval.ToUniversalTime());
        var flows = model.FlowTimeSeries.GetValidDataSamples(maxStart, end, false).ToList();
        var weatherTypeSamples = model.WeatherTypeTimeSeries.GetValidDataSamples(maxStart, end, true).ToList();
        var hourlyRainOverVolumeComputer = new ComputeDailyProfileHelper()
        {
            HistoricComputeDepthDays = model.MaxHistory.Days,
            MinCorrespondingDays = (int)model.Occurences.Minimum,
            MaxCorrespondingDays = (int)model.Occurences.Maximum,
            MinThreshold = model.Flows.Minimum,
            MaxThreshold = model.Flows.Maximum,
            MaxAllowedGap = model.MaxAllowedGap,
            InputDatSamples = flows,
            ContextDataSamples = weatherTypeSamples
        };
        // The returned array serves as the daily hourly profile for the rest of the method,
        // including the night-flow search.
        var hourlyRainOverVolume = hourlyRainOverVolumeComputer.Compute(maxStart, end, cancellationToken);
        // The dispatcher is disposed when Compute returns, after the final SaveMetricsSamples
        // call.
        using var dispatcher = this.dispatcherFactory.Create(model.Name);
        var samples = new SteadyFlowMetricsSamples();

        foreach (var day in days)
        {
            cancellationToken.ThrowIfCancellationRequested();

            TraceSource.TraceVerbose(EntitiesResources.SteadyFlowComputeDay, day);
            var startDay = day.StartTime;
            var endDay = day.EndTime;

            // Both day ends are inclusive, and the query is lazy, so IsDataValid, First and Last
            // each run it again.
            var dayDatasamples = flows.Where(e => e.Time >= startDay && e.Time <= endDay);

            var metrics = new SteadyFlowMetrics();

            if (IsDataValid(dayDatasamples, startDay, endDay))
            {
                // Trapezoidal integral from the first to the last sample of the day, not from the
                // day boundaries.
                metrics.TotalVolume.Value = dayDatasamples.First().Time.Integral(dayDatasamples.Last().Time, dayDatasamples, TimeSpan.FromHours(1), IntegralOrder.Trapezis);
                // Defaults used when no night flow is found or the day's end lies in a dry
                // interval: dry equals total and rain is zero.
                metrics.DryVolume.Value = metrics.TotalVolume.Value;
                metrics.RainVolume.Value = 0;

                // With no qualifying days, the previous day's values are carried forward instead;
                // the continue skips AddFromMetrics, so this day adds nothing to the final metric
                // lists.
                if (computeDays.Length == 0)
                {
                    CopyAndSavePreviousDaySample(model.DryWeatherFlowTimeSeries, startDay, dispatcher);
                    CopyAndSavePreviousDaySample(model.DryWeatherVolumeTimeSeries, startDay, dispatcher);
                    CopyAndSavePreviousDaySample(model.SteadyVolumeTimeSeries, startDay, dispatcher);
                    CopyAndSavePreviousDaySample(model.RainVolumeTimeSeries, startDay, dispatcher);
                    CopyAndSavePreviousDaySample(model.NightlyFlowTimeSeries, startDay, dispatcher);
                    CopyAndSavePreviousDaySample(model.WasteWaterVolumeTimeSeries, startDay, dispatcher);
                    continue;
                }

                // Half-open range, so the sample at endDay belongs to the next day.
                var dailyHourlyProfileSamples = hourlyRainOverVolume.Where(s =>
                    s.Time >= startDay && s.Time < endDay).ToArray();

                var hourlyRainOverVolumeList = new List<DataSample<double>>();

                foreach (var time in dailyHourlyProfileSamples.Select(s => s.Time))
                {
                    var computed = ComputeHourlyRainOverVolume(time, flows, dailyHourlyProfileSamples.ToList(),
                        weatherTypeSamples);
                    // NaN and null results become missing samples; negative results are still
                    // stored, with the third argument false.
                    hourlyRainOverVolumeList.Add(computed is { } && !double.IsNaN(computed.Value)
                        ? InfluxDataSampleHelper.CreateRaw<double>(time, computed.Value, computed >= 0, DataSampleQuality.Raw)
                        : InfluxDataSampleHelper.CreateMissing<double>(time));
                }

                // Uses the whole profile array, because the search walks back over up to
                // MaxHistory days.
                metrics.NightFlow.Value = ComputeNightlyFlow(startDay, hourlyRainOverVolume);
                if (metrics.NightFlow.HasValue)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // 86400 is the seconds in a day; for example, night flow 0.01 with coefficient
                    // 0.8 gives 0.01 × 0.8 × 86400 = 691.2.
                    metrics.SteadyVolume.Value =
                        (metrics.NightFlow.Value * model.AttenuationCoefficient) * 24 * 60 * 60;
                    // The profile integral replaces the default dry volume only when endDay lies
                    // outside every dry interval.
                    if (!dryIntervals.Any(e => endDay >= e.Start && endDay <= e.End))
                    {
                        metrics.DryVolume.Value = startDay.Integral(endDay, dailyHourlyProfileSamples, TimeSpan.FromHours(1),
                            IntegralOrder.Trapezis);
                    }

                    if (metrics.DryVolume.HasValue)
                    {
                        // Example: total 1000, dry 800, steady 300 gives waste water 500 and rain
                        // 200.
                        metrics.WasteWaterVolume.Value = metrics.DryVolume.Value - metrics.SteadyVolume.Value;
                        if (metrics.TotalVolume.HasValue)
                        {
                            metrics.RainVolume.Value = metrics.TotalVolume.Value - metrics.DryVolume.Value;
                        }
                    }
                }

                // Validation runs before the profile and hourly samples are saved, and before the
                // metrics join the collection.
                metricsValidator.Validate(metrics);

                model.DryWeatherFlowTimeSeries.Source.SaveDataSamples(dailyHourlyProfileSamples);
                dispatcher.AppendObservedCompute(dailyHourlyProfileSamples, model.DryWeatherFlowTimeSeries);

                model.HourlyRainOverVolumeTimeSeries.Source.SaveDataSamples(hourlyRainOverVolumeList);
                dispatcher.AppendObservedCompute(hourlyRainOverVolumeList,
                    model.HourlyRainOverVolumeTimeSeries);
            }

            // Reached both for valid days and for days that failed IsDataValid, in which case the
            // metrics are left unset.
            samples.AddFromMetrics(metrics, startDay);
        }

        SaveMetricsSamples(samples, dispatcher);
    }

    /// <summary>
    /// Shifts every sample of the previous day forward by one day and saves it as Raw; if there are
    /// none, a single missing sample at time is saved instead.
    /// </summary>
    internal static void CopyAndSavePreviousDaySample(ScalarTimeSeries serie, DateTime time, IComputeDispatcher dispatcher)
    {
        var firstDatasamples = serie.GetDataSamples(time.AddDays(-1), time, false);
        if (firstDatasamples.Length > 0)
        {
            var next = firstDatasamples
                .Select(e => new DataSampleBuilder<double>(e).WithStatus(DataSampleStatus.Raw).WithTime(e.Time.AddDays(1)).Build());
            serie.Source.SaveDataSamples(next, time);
            dispatcher.AppendObservedCompute(next, serie);
        }
        else
        {
            var missingDataSample = InfluxDataSampleHelper.CreateMissing<double>(time);
            serie.Source.SaveDataSample(missingDataSample);
            dispatcher.AppendObservedCompute(new List<DataSample<double>>(){missingDataSample}, serie);
        }
    }

    /// <summary>
    /// Walks back one day at a time from startTime and returns the minimum valid, non-missing
    /// sample inside the MinFlowWindow of the most recent day that has any; days off in local time
    /// are skipped, and null means no day qualified.
    /// </summary>
    internal double? ComputeNightlyFlow(DateTime startTime, DataSample<double>[] samples)
    {
        var maxStart = model.MaxHistory;
        var computeDays = startTime.AddDays(-maxStart.Days).GetIntervals(startTime, TimeSpan.FromDays(1));

        foreach (var day in computeDays.OrderByDescending(e => e))
        {
            var periodStart = day.Add(model.MinFlowWindow.StartTime);
            var periodEnd = day.Add(model.MinFlowWindow.EndTime);

            // A window whose end is before its start crosses midnight; for example, 22:00–04:00 on
            // day D becomes D−1 22:00 to D 04:00.
            if (model.MinFlowWindow.EndTime < model.MinFlowWindow.StartTime)
            {
                periodStart = periodStart.AddDays(-1);
            }

            var dayValidSamples = samples.Where(e => e.IsValidAndNotMissing()).Where(e => !e.Time.ToLocalTime().IsDayOff()).Where(e =>
                e.Time >= periodStart && e.Time <= periodEnd).ToList();

            if (dayValidSamples.Any())
            {
                return dayValidSamples.Min(e => e.Value);
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the flow integral minus the profile integral over the hour starting at time, 0 when
    /// the latest weather sample before the hour's end is not a valid 1, and null when either
    /// integral is unavailable.
    /// </summary>
    internal double? ComputeHourlyRainOverVolume(DateTime time, List<DataSample<double>> flowSamples,
        List<DataSample<double>> dailyHourlyProfileSamples, List<DataSample<double>> weatherSamples)
    {
        double? hourlyValue = null;
        var hourEnd = time.AddHours(1);
        var equalDryWeatherSample = weatherSamples
            .OrderBy(e => e.Time).LastOrDefault(e => e.Time < hourEnd);
        if (equalDryWeatherSample is { } && equalDryWeatherSample.IsValidAndNotMissing() && equalDryWeatherSample.Value == 1)
        {
            var hourlyVolume = time.Integral(hourEnd, flowSamples, TimeSpan.FromHours(1),
                IntegralOrder.Trapezis);
            var hourlyProfileVolume = time.Integral(hourEnd, dailyHourlyProfileSamples,
                TimeSpan.FromHours(1), IntegralOrder.Trapezis);
            if (hourlyVolume is { } && hourlyProfileVolume is { })
            {
                hourlyValue = hourlyVolume.Value - hourlyProfileVolume.Value;
            }
            else
            {
                // Names the missing integral or integrals in the warning before null is returned.
                var faultyItems = new List<string>();
                if (!hourlyProfileVolume.HasValue)
                {
                    faultyItems.Add(EntitiesResources.HourlyVolumeDailyProfile);
                }

                if (!hourlyVolume.HasValue)
                {
                    faultyItems.Add(EntitiesResources.HourlyVolumeRaw);
                }

                TraceSource.TraceWarning(EntitiesResources.HourlyRainOverVolumeNotPossible, time, string.Join(",", faultyItems));
            }
        }
        else
        {
            hourlyValue = 0;
        }

        return hourlyValue;
    }

    /// <summary>
    /// Splits intervals around each date whose hourly weighted-mean flow is invalid, missing or
    /// fails model.Flows, and removes intervals left too short.
    /// </summary>
    internal IntervalTime[] FilterFlowDays(IntervalTime[] intervals)
    {
        TraceSource.TraceVerbose(EntitiesResources.FilterFlowDays);
        var result = intervals.ToList();
        foreach (var interval in intervals)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var dataSamples = model.FlowTimeSeries.GetValidDataSamples(interval.Start!.Value, interval.End!.Value, true).ToArray();
            var aggregateSamples = InfluxDataSampleHelper.AggregateDataSamples(interval.Start.Value, interval.End.Value,
                computePeriod, AggregationFunction.WeightedMean, dataSamples, cancellationToken);
            foreach (var date in aggregateSamples.Where(e =>
                         e.IsInvalidOrMissing() || !model.Flows.IsConditionVerified(e.Value)).Select(e => e.Time.Date)
                         .Distinct())
            {
                cancellationToken.ThrowIfCancellationRequested();
                // SingleOrDefault requires that no two intervals in the working list both contain
                // the date; a date already removed matches none and is skipped.
                var tmpInterval = result.SingleOrDefault(e => date >= e.Start && date <= e.End);

                if (tmpInterval is {})
                {
                    // Example: for the interval Jan 1–Jan 5 and bad date Jan 1, it becomes Jan
                    // 2–Jan 5; for Jan 3 it splits into Jan 1–Jan 3 and Jan 4–Jan 5.
                    if (tmpInterval.Start == date && tmpInterval.Start.Value.AddDays(1) < tmpInterval.End)
                    {
                        result.Add(new IntervalTime(tmpInterval.Start.Value.AddDays(1), tmpInterval.End));
                    }
                    else if (tmpInterval.End == date && tmpInterval.Start!.Value < tmpInterval.End.Value.AddDays(-1))
                    {
                        result.Add(new IntervalTime(tmpInterval.Start, tmpInterval.End.Value.AddDays(-1)));
                    }
                    else if (date > tmpInterval.Start && date < tmpInterval.End)
                    {
                        result.Add(new IntervalTime(tmpInterval.Start, date));
                        if (date.AddDays(1) < tmpInterval.End)
                        {
                            result.Add(new IntervalTime(date.AddDays(1), tmpInterval.End));
                        }
                    }

                    // The original interval is always dropped, so an interval with no room to
                    // split disappears entirely.
                    result.Remove(tmpInterval);
                }
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Builds the spans where the weather type is not 1, trimmed to day boundaries; an empty array
    /// is returned when there are no weather samples.
    /// </summary>
    internal IntervalTime[] FilterDryIntervals(DateTime startTime, DateTime endTime)
    {
        cancellationToken.ThrowIfCancellationRequested();
        TraceSource.TraceVerbose(EntitiesResources.FilterDryInterval, startTime, endTime);
        var result = new List<IntervalTime>();
        var weatherTypeSamples = model.WeatherTypeTimeSeries.GetValidDataSamples(startTime, endTime, true).ToArray();
        if (weatherTypeSamples.Length == 0) return result.ToArray();

        var isValid = false;
        // The state starts from the earliest sample, even if it lies before startTime; the loop
        // below only sees samples strictly inside the range.
        var firstSample = weatherTypeSamples.OrderBy(e => e.Time).First();
        var referenceStart = startTime;
        if (firstSample.Time > referenceStart) referenceStart = firstSample.Time;
        isValid = firstSample.Value == 1;
        foreach (var sample in weatherTypeSamples
                     .Where(e => e.Time > startTime && e.Time < endTime).OrderBy(e => e.Time).ToArray())
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A change to 1 closes the open interval one hour before the start of that sample's
            // day, if the interval is not empty.
            if (sample.Value == 1 && !isValid)
            {
                var timetmp = sample.Time.RoundToBeginningOfDay();
                var referenceEnd = timetmp.AddHours(-1);
                if (referenceStart < referenceEnd)
                    result.Add(new IntervalTime(referenceStart, referenceEnd));
                referenceStart = referenceEnd;

                isValid = true;
            }
            else if (sample.Value == 0 & isValid)
            {
                var timetmp = sample.Time;
                timetmp = timetmp.ToLocalTime();
                var timetmp2 = timetmp.AddDays(1);
                referenceStart = new DateTime(timetmp2.Year, timetmp2.Month, timetmp2.Day, 0, 0, 0, DateTimeKind.Utc);
                isValid = false;
            }
        }

        cancellationToken.ThrowIfCancellationRequested();

        // An interval still open at the end is closed at the start of endTime's day.
        if (referenceStart < endTime.RoundToBeginningOfDay() && !isValid)
            result.Add(new IntervalTime(referenceStart, endTime.RoundToBeginningOfDay()));

        return result.ToArray();
    }
    
    /// <summary>
    /// Needs at least two samples, and the largest of the inner gaps, the gap from start to the
    /// first sample and the gap from the last sample to end must be strictly below MaxAllowedGap.
    /// </summary>
    internal bool IsDataValid(IEnumerable<DataSample<double>> samples, DateTime start, DateTime end)
    {
        if (samples.Count() < 2)
        {
            TraceSource.TraceVerbose(EntitiesResources.NotEnoughSamples);
            return false;
        }

        // Example: samples every 15 minutes from 00:00 to 23:45 with end at 24:00 give a largest
        // gap of 15 minutes, which passes a one-hour limit.
        var maxSampleGap = samples.Zip(samples.Skip(1), (current, next) => next.Time - current.Time).Max(e => e);
        var maxline = samples.First().Time - start;
        var maxEndline = end - samples.Last().Time;
        var maxGap = Math.Max(maxSampleGap.Ticks, Math.Max(maxline.Ticks, maxEndline.Ticks));
        var maxGapTimespan = TimeSpan.FromTicks(maxGap);

        if (maxGap < model.MaxAllowedGap.Ticks)
        {
            TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(EntitiesResources.ValidityConditionMet, start));

            return true;
        }

        TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(EntitiesResources.ValidityConditionNotMet, model.MaxAllowedGap, maxGapTimespan));

        return false;
    }

    /// <summary>
    /// Writes each of the six collected metric lists to its matching time series, even when a list
    /// is empty.
    /// </summary>
    internal void SaveMetricsSamples(SteadyFlowMetricsSamples samples, IComputeDispatcher dispatcher)
    {
        SaveSamples(samples.DryVolumes, model.DryWeatherVolumeTimeSeries, dispatcher);
        SaveSamples(samples.NightFlows, model.NightlyFlowTimeSeries, dispatcher);
        SaveSamples(samples.RainVolumes, model.RainVolumeTimeSeries, dispatcher);
        SaveSamples(samples.SteadyVolumes, model.SteadyVolumeTimeSeries, dispatcher);
        SaveSamples(samples.TotalVolumes, model.TotalVolumeTimeSeries, dispatcher);
        SaveSamples(samples.WasteWaterVolumes, model.WasteWaterVolumeTimeSeries, dispatcher);
    }

    /// <summary>
    /// A missing series or source is logged and skipped, so the other metric lists are still saved.
    /// </summary>
    private void SaveSamples(List<DataSample<double>> samples, ScalarTimeSeries timeSeries, IComputeDispatcher dispatcher)
    {
        if (timeSeries == default)
        {
            Trace.TraceError("The time series is undefined.");
            return;
        }

        if (timeSeries.Source == default)
        {
            Trace.TraceError("The time series source is undefined.");
            return;
        }

        timeSeries.Source.SaveDataSamples(samples);
        dispatcher.AppendObservedCompute(samples, timeSeries);
    }
}
