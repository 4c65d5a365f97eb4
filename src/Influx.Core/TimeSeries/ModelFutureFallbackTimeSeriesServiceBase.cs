/*
 * Finds the most recent forecast sample at or before a given time. GetLastForecastDataSampleAsync
 * searches progressively wider look-back windows for forecast times, takes the last one returned,
 * and GetForecastDataSampleAsync reads that forecast's samples up to the requested time. Null is
 * returned when no forecast time or forecast data exists.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Influx.TimeSeries
{
  public abstract class ModelFutureFallbackTimeSeriesServiceBase
  {
    protected async Task<DataSample<T>> GetLastForecastDataSampleAsync<T>(
      TimeSeriesBase<T> timeSeries, 
      DateTime time,
      CancellationToken cancellationToken)
    {
      // Narrow windows are queried first and wider ones only when nothing is found; a forecast
      // issued three days earlier is first found by the seven-day window.
      TimeSpan[] searchWindows =
      [
          TimeSpan.FromHours(1),
          TimeSpan.FromDays(1),
          TimeSpan.FromDays(7),
          TimeSpan.FromDays(30),
      ];

      foreach (TimeSpan window in searchWindows)
      {
        DateTime[] forecastTimes = await timeSeries.GetForecastTimesAsync(time - window, time);

        if (forecastTimes.Length != 0)
        {
          DateTime lastForecastTime = forecastTimes.Last();
          return await GetForecastDataSampleAsync(timeSeries, lastForecastTime, time, cancellationToken);
        }
      }

      return null;
    }

    private async Task<DataSample<T>> GetForecastDataSampleAsync<T>(
      TimeSeriesBase<T> timeSeries,
      DateTime forecastTime,
      DateTime time,
      CancellationToken cancellationToken)
    {
      ValidationHelper.IsLessOrEqualThan(forecastTime, time);

      IntervalTimeSeriesQuery dataSampleIntervalQuery = new (forecastTime, time);

      TimeSeriesForecastDataIntervalQuery forecastDataIntervalQuery = new(
        forecastTime,
        dataSampleIntervalQuery);

      ForecastDataSamples<T> forecastDataSamples = await timeSeries.GetForecastDataSamplesAsync(forecastDataIntervalQuery, cancellationToken);

      // Otherwise, the latest sample at or before time is returned, or null if none qualify.
      if (forecastDataSamples == null)
      {
        // No forecast available for this time series
        return null;
      }

      // Get the last data sample computed in the last forecast
      return forecastDataSamples.DataSamples
        .Where(e => e.Time <= time)
        .OrderByDescending(ds => ds.Time)
        .FirstOrDefault();
    }
    
  }
}
