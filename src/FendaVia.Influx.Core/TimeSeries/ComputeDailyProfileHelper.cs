/*
 * Builds an hourly profile over local days. Each output hour is the mean of the same local hour's
 * weighted hourly average on recent comparable days. Comparable days come from one daily validity
 * pass over the look-back window: enough samples, no gap above MaxAllowedGap, no context value of
 * 1, and values within the thresholds. Each hour then takes the newest valid days of the same
 * IsDayOff kind and averages them.
 */
using FendaVia.Em2s.TimeSeries;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using FendaVia.Em2s;

namespace FendaVia.Influx.TimeSeries
{
  public class ComputeDailyProfileHelper
  {
    private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

    public ComputeDailyProfileHelper()
    {
      // Looks back 30 days and uses at most 10 matching days. MinThreshold 0 means any valid
      // negative sample disqualifies its day.
      HistoricComputeDepthDays = 30;
      MinCorrespondingDays = 1;
      MaxCorrespondingDays = 10;
      MinThreshold = 0;
      InputDatSamples = new List<DataSample<double>>();
      ContextDataSamples = null;
      MaxAllowedGap = TimeSpan.FromHours(1);
    }

    public int HistoricComputeDepthDays { get; set; }

    public int MinCorrespondingDays { get; set; }

    public int MaxCorrespondingDays { get; set; }

    public double MinThreshold { get; set; }

    public double? MaxThreshold { get; set; }

    public TimeSpan MaxAllowedGap { get; set; }

    /// <summary>
    /// Read in list order. GetDataSamplesWithPrevious treats the last earlier entry as the value in
    /// force, so samples are expected to be sorted by time.
    /// </summary>
    public List<DataSample<double>> InputDatSamples { get; set; }

    public List<DataSample<double>> ContextDataSamples { get; set; }

    /// <summary>
    /// Returns one sample per hourly interval between the local midnights of start's and end's
    /// days. Each sample is raw when a value could be computed and missing otherwise. Cancellation
    /// is checked before each hour.
    /// </summary>
    public DataSample<double>[] Compute(DateTime start, DateTime end, CancellationToken cancellationToken = default)
    {
      var outputSamples = new List<DataSample<double>>();
      // Both bounds snap to local midnight and are converted back to UTC, so a start at 15:20
      // local yields hours that begin at 00:00 local that day.
      DateTime historicStartOfBuild = start.ToLocalTime().RoundToBeginningOfDay().ToUniversalTime();
      DateTime historicEndOfBuild = end.ToLocalTime().RoundToBeginningOfDay().ToUniversalTime();
      var intervals = ComputePeriod.CreateFullIntervals(historicStartOfBuild, historicEndOfBuild, InfluxPeriodSpan.FromHours(1));
      // The look-back begins HistoricComputeDepthDays before the first day, so even the first hour
      // can draw on earlier days.
      DateTime minStart = historicStartOfBuild.AddDays(-HistoricComputeDepthDays);

      // Précalcul des données pour éviter les accès répétés
      List<DataSample<double>> initialDataSample = GetDataSamplesWithPrevious(minStart, historicEndOfBuild, InputDatSamples);
      // Day validity is judged on raw samples, while the values averaged later come from the
      // hourly weighted means below.
      List<InfluxPeriodInterval> validIntervals = GetValidIntervals(minStart, historicEndOfBuild, initialDataSample);
      List<DataSample<double>> hourlyAverages = InfluxDataSampleHelper.AggregateDataSamples(minStart, historicEndOfBuild, TimeSpan.FromHours(1),
          AggregationFunction.WeightedMean, initialDataSample, cancellationToken).ToList();

      foreach (var interval in intervals.Intervals)
      {
        cancellationToken.ThrowIfCancellationRequested();

        DateTime time = interval.StartTime;
        DateTime endHourTime = interval.EndTime;

        bool dayOff = time.ToLocalTime().IsDayOff();
        DateTime historicStartOfCurrentDay = interval.StartTime.AddDays(-HistoricComputeDepthDays);

        // Keeps valid days that start within the depth window and before this hour ends, so the
        // hour's own day counts if it is valid. Only days of the same day-off kind are kept,
        // newest first, capped at MaxCorrespondingDays.
        var matchingIntervals = validIntervals
          .Where(i => i.StartTime >= historicStartOfCurrentDay && i.StartTime < endHourTime)
          .Where(i => i.StartTime.ToLocalTime().IsDayOff() == dayOff)
          .OrderByDescending(i => i.StartTime)
          .Take(MaxCorrespondingDays)
          .ToList();

        double? result = ComputeHourlyData(time, matchingIntervals, hourlyAverages);

        var resultDataSample = result.HasValue && !double.IsNaN(result.Value)
          ? InfluxDataSampleHelper.CreateRaw(time, result.Value)
          : InfluxDataSampleHelper.CreateMissing<double>(time);

        outputSamples.Add(resultDataSample);
      }

      return outputSamples.ToArray();
    }

    /// <summary>
    /// Averages the values at this hour's local clock hour across the matching days. Returns null
    /// when fewer than MinCorrespondingDays days match, or when none of them has a valid,
    /// non-missing value.
    /// </summary>
    internal double? ComputeHourlyData(DateTime time, List<InfluxPeriodInterval> matchingIntervals, IEnumerable<DataSample<double>> samples)
    {
      double? result = null;

      List<double> valuesList = new List<double>();

      if (matchingIntervals.Count < MinCorrespondingDays)
      {
        TraceSource.TraceWarning(TimeSeriesResources.NotEnoughHistoricValidDays.FormatCurrentUICulture(matchingIntervals.Count, HistoricComputeDepthDays, MinCorrespondingDays));
        return null;
      }

      foreach (var intervalWithMatchingConditions in matchingIntervals)
      {
        var localIntervalStart = intervalWithMatchingConditions.StartTime.ToLocalTime();
        // Combines the day's local date, the target hour's local hour, and the day's minute and
        // second, then converts to UTC to match the aggregate time stamps. For example, target
        // 14:00 and a day starting at 00:00 give 14:00 local on that day.
        var intervalTime = new DateTime(localIntervalStart.Year, localIntervalStart.Month, localIntervalStart.Day, time.ToLocalTime().Hour, localIntervalStart.Minute, localIntervalStart.Second, DateTimeKind.Local).ToUniversalTime();
        var optionalDataSampleOfTheHistHour = samples.SingleOrDefault(e => e.Time == intervalTime);

        if (optionalDataSampleOfTheHistHour != null && optionalDataSampleOfTheHistHour.IsValidAndNotMissing())
        {
          valuesList.Add(optionalDataSampleOfTheHistHour.Value);
        }
      }

      if (valuesList.Any())
      {
        result = valuesList.Average();
      }

      return result;
    }

    /// <summary>
    /// Keeps a day when its samples in the closed range [start, end] number at least two and the
    /// largest gap is within MaxAllowedGap. The gaps checked include the lead-in from start and the
    /// tail to end, and samples are assumed to be time-ordered.
    /// </summary>
    internal List<InfluxPeriodInterval> FilterValidIntervals(List<InfluxPeriodInterval> intervals, IEnumerable<DataSample<double>> dataSamples)
    {
      var validIntervals = new List<InfluxPeriodInterval>();

      foreach (var interval in intervals)
      {

        var samples = dataSamples.Where(s => s.Time >= interval.StartTime && s.Time <= interval.EndTime);

        // vérification de données suffisante
        if (samples.Count() < 2)
        {
          TraceSource.TraceVerbose(TimeSeriesResources.NotEnoughSamples);
          continue;
        }
        // restituer la valeur de discontinuité maximale
        TimeSpan maxInteriorDiscontinuity = samples.Zip(samples.Skip(1), (current, next) => next.Time - current.Time).Max();

        TimeSpan maxExteriorDiscontinuityStart = samples.First().Time - interval.StartTime;

        TimeSpan maxExteriorDiscontinuityEnd = interval.EndTime - samples.Last().Time;

        // With a one-hour limit, samples every 30 minutes from 00:20 to 23:50 give gaps of 20, 30
        // and 10 minutes and pass; a two-hour hole anywhere fails the day.
        long maxdiscontinuity = Math.Max(maxInteriorDiscontinuity.Ticks, Math.Max(maxExteriorDiscontinuityStart.Ticks, maxExteriorDiscontinuityEnd.Ticks)); // in ticks

        var maxDiscontinuityTimeSpan = TimeSpan.FromTicks(maxdiscontinuity);

        // vérification de la continuité maxdiscontinuity <= maxAllowedGab
        if ((maxdiscontinuity) <= MaxAllowedGap.Ticks)
        {
          TraceSource.TraceVerbose(TimeSeriesResources.ValidityConditionMet.FormatCurrentCulture(interval.StartTime));
          validIntervals.Add(interval);
        }
        else
        {
          TraceSource.TraceVerbose(TimeSeriesResources.ValidityConditionNotMet.FormatCurrentCulture(MaxAllowedGap, maxDiscontinuityTimeSpan));
        }
      }

      return validIntervals;
    }

    /// <summary>
    /// Keeps an interval only when it has context samples, including the one in force at its start,
    /// and none of them equals exactly 1. An interval with no context data is dropped.
    /// </summary>
    internal List<InfluxPeriodInterval> FilterIntervalsByContext(List<InfluxPeriodInterval> intervals, List<DataSample<double>> contextDataSamples)
    {
      List<InfluxPeriodInterval> result = new List<InfluxPeriodInterval>();

      foreach (var interval in intervals)
      {
        List<DataSample<double>> dataSamples = GetDataSamplesWithPrevious(interval.StartTime, interval.EndTime, contextDataSamples);

        if (dataSamples.Count > 0)
        {
          if (!dataSamples.Any(d => d.Value == 1))
          {
            result.Add(interval);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Removes from the given list, in place, each interval whose valid samples are empty or
    /// include a value outside [MinThreshold, MaxThreshold]. The samples checked include the one in
    /// force at the interval's start. Returns that same list.
    /// </summary>
    internal List<InfluxPeriodInterval> FilteredIntervalsByThreshold(List<InfluxPeriodInterval> intervals, List<DataSample<double>> data)
    {
      data = data.Where(s => s.IsValidAndNotMissing()).ToList();

      List<InfluxPeriodInterval> intervalsToRemove = new List<InfluxPeriodInterval>();

      foreach (var interval in intervals)
      {
        // Identifier toutes les données correspondant à l'intervalle [interval.StartTime, interval.EndTime]
        List<DataSample<double>> dataSamples = GetDataSamplesWithPrevious(interval.StartTime, interval.EndTime, data);

        bool isInIntervalValidationError = false;

        if (MaxThreshold.HasValue)
        {
          isInIntervalValidationError = dataSamples.Any(l => l.Value < MinThreshold || l.Value > MaxThreshold);
        }
        else
        {
          isInIntervalValidationError = dataSamples.Any(l => l.Value < MinThreshold);
        }

        if (dataSamples.Count == 0 || isInIntervalValidationError)
        {
          intervalsToRemove.Add(interval);
        }
      }

      intervals.RemoveItems(intervalsToRemove);

      return intervals;
    }

    /// <summary>
    /// Returns samples in [startTime, endTime). When none sits exactly at startTime, it prepends
    /// the latest earlier sample; for example, samples at 23:50 and 00:20 with a window from 00:00
    /// give both.
    /// </summary>
    private List<DataSample<double>> GetDataSamplesWithPrevious(DateTime startTime, DateTime endTime, List<DataSample<double>> dataSamples)
    {
      var result = dataSamples.Where(s => s.Time >= startTime && s.Time < endTime).ToList();

      if (!result.Any(result => result.Time == startTime))
      {
        DataSample<double> lastBeforeSample = dataSamples.LastOrDefault(s => s.Time <= startTime);
        if (lastBeforeSample != null)
        {
          result.Insert(0, lastBeforeSample);
        }
      }

      return result;
    }

    /// <summary>
    /// Splits the window into daily intervals and narrows them in order: continuity on raw samples,
    /// then context if present, then thresholds.
    /// </summary>
    private List<InfluxPeriodInterval> GetValidIntervals(DateTime start, DateTime end, List<DataSample<double>> dataSamples)
    {
      List<DataSample<double>> context = null;

      // Remplir intervals par des tranches de 24h du début jusqu'à la fin de la période concernée
      List<InfluxPeriodInterval> intervals = ComputePeriod.CreateFullIntervals(start, end, InfluxPeriodSpan.FromDays(1)).Intervals.ToList();

      //Sélectionne uniquement les intervals avec ses bornes valides et précédemment récupérer les données datasamples[k] si la condition est satisfaite
      List<InfluxPeriodInterval> validIntervals = FilterValidIntervals(intervals, dataSamples);

      // Without context, this is the same list object, which the threshold filter then edits in
      // place.
      List<InfluxPeriodInterval> intervalsAfterFilterRules = validIntervals;

      // Filtrer les intervals restantes avec les conditions du contexte s'il existe
      if (ContextDataSamples != null)
      {
        context = GetDataSamplesWithPrevious(start, end, ContextDataSamples);

        intervalsAfterFilterRules = FilterIntervalsByContext(validIntervals, context);
      }

      // Filtrer les intervals restantes avec les valeurs limites
      return FilteredIntervalsByThreshold(intervalsAfterFilterRules, dataSamples);
    }
  }
}
