/*
 * Supplies the data behind time-series report entries. It looks up a scalar time series by id in
 * the execution entity store and reads its samples for the requested interval. Those samples
 * become report samples either one-for-one with their latest comment, or aggregated per recurring
 * period. Values are converted into a display unit when one is requested. Store, container and
 * comment services are resolved from the service provider on each call; only the time service and
 * logger are kept as fields.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s;
using IServiceProvider = System.IServiceProvider;
using FendaVia.Em2s.Reporting.TimeSeries;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Reporting;

public class TimeSeriesReportDataProvider : ITimeSeriesReportDataProvider
{
  private readonly ITimeService timeService;
  private readonly IServiceProvider serviceProvider;
  private readonly ILogger<TimeSeriesReportDataProvider> logger;

  public TimeSeriesReportDataProvider(ITimeService timeService, IServiceProvider serviceProvider, ILogger<TimeSeriesReportDataProvider> logger)
  {
    this.timeService = timeService;
    this.serviceProvider = serviceProvider;
    this.logger = logger;
  }

  /// <summary>
  /// Throws InvalidOperationException when the id does not resolve to a ScalarTimeSeries. A display
  /// mode that is neither original nor aggregated with a period set yields an empty list, and the
  /// resampled mode throws NotImplementedException.
  /// </summary>
  public async Task<IReadOnlyList<ReportTimeSeriesDataSample<double>>> GetDataSamplesAsync(TimeSeriesReportDataCriteria criteria, CancellationToken cancellationToken = default)
  {
    var timeSeriesDataContainerManager = serviceProvider.GetService<ITimeSeriesDataContainerManager>();
    var entityStore = serviceProvider.GetService<IExecutionEntityStore>();
    var commentManager = serviceProvider.GetService<IDataSamplesCommentManager>();
    var timeSeriesDataContainer = await timeSeriesDataContainerManager.GetDefaultAsync();
    var timeSeries = entityStore.GetEntityIfExists(criteria.TimeSeries.Id) as ScalarTimeSeries;
    if (timeSeries == null)
    {
      throw new InvalidOperationException("No time series matches the given report time series.");
    }
    var query = new IntervalTimeSeriesQuery(criteria.IntervalTime.Start, criteria.IntervalTime.End);
    var dataSamples = await timeSeries.GetDataSamplesAsync(query);
    // The display unit defaults to the series' own unit. A DisplayUnitId that does not resolve to
    // a Unit leaves it null, and values then pass through unconverted.
    var sampleUnit = timeSeries.Quantity?.Unit;
    if (criteria.TimeSeries.DisplayUnitId.HasValue)
    {
      sampleUnit = entityStore.GetEntityIfExists(criteria.TimeSeries.DisplayUnitId.Value) as Unit;
    }

    var samples = new List<ReportTimeSeriesDataSample<double>>();
    if (criteria.TimeSeries.DisplayMode is OriginalValueTimeSeriesReportDisplayMode)
    {
      var commentCriteria = new DataSamplesCommentCriteria(new IntervalTime(query.StartTime, query.EndTime));
      // The comment lookup covers the same interval as the sample query and is waited on
      // synchronously through GetAwaiter().GetResult() inside this async method.
      var dataSamplesComments = commentManager.FindAsync(timeSeriesDataContainer, timeSeries, commentCriteria, cancellationToken).GetAwaiter().GetResult();
      var originalSamples = GetOriginalSamples(timeSeries, dataSamples, dataSamplesComments, sampleUnit, cancellationToken);
      samples.AddRange(originalSamples);
    }
    else if (criteria.TimeSeries.DisplayMode is AggregatedTimeSeriesReportDisplayMode { Period: not null } aggregatedDisplayMode)
    {
      var aggreatedSamples = AggregateSamples(timeSeries, query, dataSamples, sampleUnit, aggregatedDisplayMode, cancellationToken);
      samples.AddRange(aggreatedSamples);
    }
    else if (criteria.TimeSeries.DisplayMode is ResampledTimeSeriesReportDisplayMode)
    {
      throw new NotImplementedException();
    }

    return samples;
  }

  /// <summary>
  /// Emits one report sample per stored sample in input order, checking cancellation before each
  /// one.
  /// </summary>
  private static List<ReportTimeSeriesDataSample<double>> GetOriginalSamples(ScalarTimeSeries timeSeries, IReadOnlyList<DataSample<double>> dataSamples, DataSamplesComments? comments, Unit? displayUnit, CancellationToken cancellationToken)
  {
    var samples = new List<ReportTimeSeriesDataSample<double>>();
    foreach (var sample in dataSamples)
    {
      cancellationToken.ThrowIfCancellationRequested();
      var comment = (DataSamplesComment?)null;
      if (comments != null)
      {
        // Comments are matched by exact sample time. SingleOrDefault throws if two comment-time
        // entries share that time, and among a time's comments the one with the latest
        // UpdatedDateTime wins.
        var dataSamplesCommentTime = comments.Times.SingleOrDefault(t => t.Time == sample.Time);
        comment = dataSamplesCommentTime?.Comments.OrderBy(c => c.UpdatedDateTime).LastOrDefault();
      }
      samples.Add(CreateReportSample(sample, displayUnit, timeSeries.Quantity!, comment));
    }

    return samples;
  }

  /// <summary>
  /// Splits the query range into recurring-period intervals with ComputePeriods, capped at the
  /// current UTC time in whole seconds. It keeps the first aggregated sample of each interval, and
  /// an interval with no aggregated sample adds nothing.
  /// </summary>
  private List<ReportTimeSeriesDataSample<double>> AggregateSamples(ScalarTimeSeries timeSeries, IntervalTimeSeriesQuery query, IReadOnlyList<DataSample<double>> dataSamples, Unit? displayUnit, AggregatedTimeSeriesReportDisplayMode aggregatedDisplayMode, CancellationToken cancellationToken)
  {
    var reportSamples = new List<ReportTimeSeriesDataSample<double>>();
    var aggregateFunction = GetAggregationFunction(aggregatedDisplayMode);
    foreach (var intervalTime in aggregatedDisplayMode.Period!.ComputePeriods(timeService, query.StartTime, query.EndTime, DateTimeHelper.UtcNowInSeconds))
    {
      cancellationToken.ThrowIfCancellationRequested();
      // Intervals with an open start or end are skipped, since aggregation needs both bounds.
      if (!intervalTime.Start.HasValue || !intervalTime.End.HasValue)
      {
        continue;
      }

      var dataSample = InfluxDataSampleHelper.AggregateDataSamples(intervalTime.Start.Value, intervalTime.End.Value, intervalTime.Duration, aggregateFunction, dataSamples, cancellationToken).FirstOrDefault();
      if (dataSample != null)
      {
        reportSamples.Add(CreateReportSample(dataSample, displayUnit, timeSeries.Quantity!));
      }
    }

    return reportSamples;
  }

  /// <summary>
  /// Unlike GetDataSamplesAsync, this accepts any TimeSeriesBase and does not throw for an unknown
  /// id. Instead it logs a warning and returns the empty placeholder that
  /// ReportExtensions.IsInvalid detects.
  /// </summary>
  public IReportTimeSeries GetTimeSeries(Guid id, Guid? displayUnitId = null)
  {
    var entityStore = serviceProvider.GetService<IExecutionEntityStore>();
    var entityBase = entityStore.GetEntityIfExists(id);
    if (entityBase == null || !(entityBase is TimeSeriesBase))
    {
      logger.LogWarning("#{Identifier} does not match any time series", id);
      return ReportTimeSeriesExtensions.CreateMissing();
    }

    var timeSeriesBase = entityBase as TimeSeriesBase;
    var displayUnit = (entityBase as TimeSeriesBase).Quantity?.Unit;
    if (displayUnitId.HasValue)
    {
      displayUnit = entityStore.GetEntityIfExists(displayUnitId.Value) as Unit;
    }

    return new InfluxReportTimeSeries(timeSeriesBase, displayUnit);
  }

  /// <summary>
  /// Maps the aggregation method type to an AggregationFunction; a null or unrecognised method
  /// gives None.
  /// </summary>
  internal static AggregationFunction GetAggregationFunction(AggregatedTimeSeriesReportDisplayMode aggregatedDisplayMode)
  {
    var aggregationFunction = AggregationFunction.None;
    if (aggregatedDisplayMode.Method != null)
    {
      if (aggregatedDisplayMode.Method is AverageAggregationMethod)
        aggregationFunction = AggregationFunction.Avg;
      else if (aggregatedDisplayMode.Method is IntegrationAggregationMethod)
        aggregationFunction = AggregationFunction.Integral;
      else if (aggregatedDisplayMode.Method is MaximumAggregationMethod)
        aggregationFunction = AggregationFunction.Max;
      else if (aggregatedDisplayMode.Method is MinimumAggregationMethod)
        aggregationFunction = AggregationFunction.Min;
      else if (aggregatedDisplayMode.Method is SumAggregationMethod)
        aggregationFunction = AggregationFunction.Sum;
    }
    return aggregationFunction;
  }

  private static ReportTimeSeriesDataSample<double> CreateReportSample(DataSample<double> sample, Unit? displayUnit, Quantity quantity, DataSamplesComment? comment = null)
  {
    // Missing samples become the Missing value. Otherwise the value is converted from the
    // quantity's unit to the display unit, but only when both units are known.
    var value = sample.IsMissing ? ReportTimeSeriesDataSampleValue<double>.Missing : new ReportTimeSeriesDataSampleValue<double>(displayUnit == null || quantity.Unit == null ? (double)sample.Value : quantity.Unit.ConvertTo((double)sample.Value, displayUnit));
    // The same value object fills both value arguments, and an absent comment gives an empty
    // message string.
    return new ReportTimeSeriesDataSample<double>(sample.Time, value, sample.IsValid, value, sample.Quality, comment == null ? string.Empty : comment.Message);
  }
}
