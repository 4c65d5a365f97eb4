/*
 * Stores samples edited by a user into a time series and, unless disabled, queues recomputation of
 * the series' dependents. SaveUserDataSamples picks the path from the series' source: a manual
 * source receives the samples as raw samples with a compute horizon, while any other source gets
 * them as user samples on the series itself. Each path opens a dispatcher from the factory, saves,
 * then appends a compute and flushes it before the dispatcher is disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.TimeSeries {
  public static class TimeSeriesUserChangesHelper {
    static readonly TraceSource TraceSource = Consts.CreateTraceSource();

    public static void SaveUserDataSamples<T>(TimeSeriesBase<T> timeSeries,
        DateTime startTime, DateTime endTime, IEnumerable<DataSample<T>> dataSamples, DateTime forecastTime, bool disableDependenciesComputation, Execution.IComputeDispatcherFactory factory) {
      // dataSamples is enumerated several times (here, in Any and in Select), so a lazy sequence
      // is evaluated again on each pass.
      TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(TimeSeriesResources.SavingUserDataSamples, timeSeries.Name, dataSamples.Count()));
      if (timeSeries.Source is IManualDataSource) {

        SaveUserDataSamplesWithManualSource<T>(timeSeries, startTime, endTime, dataSamples, forecastTime, disableDependenciesComputation, factory);
      }  else {
        if (disableDependenciesComputation) {
          throw new NotSupportedException("Computation of dependencies cannot be disabled with non manual data source.");
        }
        // The test is inclusive: with forecastTime 12:00, a sample at exactly 12:00 throws.
        if (dataSamples.Any(d => d.Time >= forecastTime)) {
          throw new NotSupportedException("Forecast data is not allowed for this type of data source");
        }
        SaveUserDataSamplesWithoutManualSource<T>(timeSeries, startTime, endTime, dataSamples, disableDependenciesComputation, factory);
      }
    }


    public static void SaveUserDataSamplesWithoutManualSource<T>(TimeSeriesBase<T> timeSeries,
      DateTime startTime, DateTime endTime, IEnumerable<DataSample<T>> dataSamples, bool disableDependenciesComputation, Execution.IComputeDispatcherFactory factory)
    {
      // An empty sequence creates no dispatcher, saves nothing and triggers no compute.
      if (dataSamples.Count() > 0)
      {
        using (var computeDispatcher = factory.Create("User changes"))
        {
          var user = dataSamples.Select(d => InfluxDataSampleHelper.CreateUser(d.Time, d.Value, d.IsValid, d.Quality)).ToList();

          timeSeries.SaveDataSamples(user);

          if (!disableDependenciesComputation) {
            // The compute range is the caller's startTime to endTime, not the span covered by the
            // samples.
            computeDispatcher.AppendObservedCompute(startTime, endTime, timeSeries);
            computeDispatcher.Flush();
          }
        }
      }
    }

    private static void SaveUserDataSamplesWithManualSource<T>(TimeSeriesBase<T> timeSeries,
        DateTime startTime, DateTime endTime, IEnumerable<DataSample<T>> dataSamples, DateTime forecastTime, bool disableDependenciesComputation, Execution.IComputeDispatcherFactory factory) {
      DateTime computeTo;
      // With dependencies disabled, the save horizon becomes the maximum UTC value instead of
      // forecastTime.
      if (disableDependenciesComputation) {
        computeTo = DateTimeHelper.UtcMaxValueInSeconds;
      } else {
        computeTo = forecastTime;
      }

      if (dataSamples.Count() > 0) {
        var source = timeSeries.Source;

        using (var computeDispatcher = factory.Create("User changes")) {
          var raw = dataSamples.Select(d => InfluxDataSampleHelper.CreateRaw(d.Time, d.Value, d.IsValid, d.Quality)).ToList();
          
          source.SaveDataSamples(raw, computeTo);

          if (!disableDependenciesComputation)
          {
            // Runs only after the source save and uses the same raw list and horizon.
            computeDispatcher.AppendObservedAndForecastCompute(raw, computeTo, timeSeries);
            computeDispatcher.Flush();
          }
        }
      }
    }
  }
}
