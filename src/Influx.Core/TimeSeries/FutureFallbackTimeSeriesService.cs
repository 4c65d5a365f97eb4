using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Utils.FutureTime;

namespace FendaVia.Influx.TimeSeries
{
  /// <summary>
  /// Reads observed data for present and past times. For future times it reads from the model
  /// series of the combined time series registered for the given id.
  /// </summary>
  public class FutureFallbackTimeSeriesService : IFutureFallbackTimeSeriesService
  {
    private readonly ICombinedTimesSeriesRegistrationService combinedTimesSeriesService;
    
    private readonly ITimeSeriesManager timeSeriesManager;

    private readonly IFutureTimeService futureTimeService;

    private readonly IModelFutureFallbackTimeSeriesService modelTimeSeriesService;
    private readonly ILogger<FutureFallbackTimeSeriesService> logger;
    
    public FutureFallbackTimeSeriesService(
      ICombinedTimesSeriesRegistrationService combinedTimesSeriesService,
      IFutureTimeService futureTimeService,
      IModelFutureFallbackTimeSeriesService modelTimeSeriesService,
      ILogger<FutureFallbackTimeSeriesService> logger)
    {
      ValidationHelper.IsNotNull(combinedTimesSeriesService);
      ValidationHelper.IsNotNull(futureTimeService);
      ValidationHelper.IsNotNull(logger);

      this.combinedTimesSeriesService = combinedTimesSeriesService;
      this.futureTimeService = futureTimeService;
      this.modelTimeSeriesService = modelTimeSeriesService;
      this.logger = logger;
    }
    
    public async Task<DataSample<double>> GetDataSampleAsync(
      TimeSeriesBase<double> timeSeries,
      DateTime time, 
      bool isSnapshotMode = false,
      CancellationToken cancellationToken = default)
    {
      ValidationHelper.IsNotNull(timeSeries);
      ValidationHelper.IsUtcDateTime(time);

      // Non-future times read the series directly, asking only for valid, non-missing samples. In
      // snapshot mode the requested time is also the snapshot time.
      if (!futureTimeService.IsFutureTime(time))
      {
        InstantTimeSeriesQuery query = new (time)
        {
          IsValid = true,
          IsMissing = false,
          SnapshotTime = isSnapshotMode ? time : null
        };
        return await timeSeries.GetDataSampleAsync(query, cancellationToken).ConfigureAwait(false);
      }
      else
      {
        // A series with no combined registration, or with no model series, yields null for future
        // times.
        TimeSeriesBase<double> modeledTimeSeries = GetModeledTimeSeries(timeSeries.Id);

        if (modeledTimeSeries == null)
        {
          // No associated model time series found. Returning null
          return null;
        }

        DataSample<double> sample = await modelTimeSeriesService.GetDataSampleAsync(
          modeledTimeSeries,
          time,
          cancellationToken).ConfigureAwait(false);

        // A model sample is kept only if its own timestamp is also in the future. Samples at or
        // before now are dropped, and callers get null.
        if(sample != null && futureTimeService.IsFutureTime(sample.Time))
        {
          // Update the data sample
          return new DataSampleBuilder<double>(sample)
            .WithStatus(DataSampleStatus.Estimated);
        }

        return null;
      }
    }
        
    public Task<DataSample<double>[]> GetDataSamplesAsync(
      TimeSeriesBase<double> timeSeries,
      DateTime queryTime,
      DateTime startTime,
      DateTime endTime,
      DataSamplesTypes dataSamplesType,
      DateTime? snapshotTime,
      CancellationToken cancellationToken = default)
    {
      ValidationHelper.IsNotNull(timeSeries);
      ValidationHelper.IsUtcDateTime(queryTime);
      ValidationHelper.IsUtcDateTime(startTime);
      ValidationHelper.IsUtcDateTime(endTime);

      // Observed always reads the original series. Other types go through the fallback, which may
      // still return the original.
      TimeSeriesBase<double> resolvedTimeSeries = dataSamplesType == DataSamplesTypes.Observed
          ? timeSeries
          : GetFallbackTimeSeries(timeSeries, queryTime);
      
      switch(dataSamplesType)
      {
        case DataSamplesTypes.Observed:
          return resolvedTimeSeries.GetDataSamplesWithPreviousValidAsync(
            startTime, endTime, cancellationToken, snapshotTime);

        case DataSamplesTypes.Best:
          return resolvedTimeSeries.GetBestValidDataSamplesAsync(
            startTime, endTime, true, TimeSeriesExtensionQueryFlags.Empty, snapshotTime);

        case DataSamplesTypes.LastForecast:
          return resolvedTimeSeries.GetValidLastForecastDataSamplesAsync(
            startTime, endTime, queryTime, TimeSeriesExtensionQueryFlags.Empty, snapshotTime);

        // Any enum value not handled above is rejected.
        default:
          throw new ArgumentException(
            $"Unexpected call to FutureFallbackTimeSeriesService.GetDataSamplesAsync. DataSamplesType = '{dataSamplesType}' not managed.");
      }      
    }

    /// <summary>
    /// Gets the time series used as fallback to that passed as parameter.
    /// </summary>
    /// <param name="timeSeries">The time series on which to obtain the fallback time series</param>
    /// <param name="queryTime">The time when the time series will be queried</param>
    /// <returns>The most convenient fallback time series. if there isn't any, returns the original time series passed as parameter</returns>
    private TimeSeriesBase<double> GetFallbackTimeSeries(TimeSeriesBase<double> timeSeries, DateTime queryTime)
    {
      TimeSeriesBase<double> modeledTimeSeries = GetModeledTimeSeries(timeSeries.Id);

      if (modeledTimeSeries == null)
      {
        // No associated model time series found. Returnning the non-modeled time series
        return timeSeries;
      }

      // The model series is used only for a future query time. Otherwise the original series is
      // returned even when a model exists.
      bool isFutureQuery = futureTimeService.IsFutureTime(queryTime);
      if (!isFutureQuery)
      {
        // Return the observed time series
        return timeSeries;
      }
      else
      {
        return modeledTimeSeries;
      }
    }

    /// <summary>
    /// Gets the modeled time series from the time series id or null if a modeled time series is not found.
    /// </summary>
    /// <param name="timeSeriesId">The id.</param>
    private TimeSeriesBase<double> GetModeledTimeSeries(Guid timeSeriesId)
    {
      CombinedTimeSeries<double> combinedTimesSeries = combinedTimesSeriesService.GetCombinedTimeSeries(timeSeriesId);

      // Null when no combined time series is registered for the id.
      return combinedTimesSeries?.ModelTimeSeries;
    }
  }
}
