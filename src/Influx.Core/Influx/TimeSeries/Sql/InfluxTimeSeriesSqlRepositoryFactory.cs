/*
 * Maps each repository request to a concrete SQL repository. Observed data goes to the time series
 * repositories and forecast data to the forecast repositories, with double values or generic
 * values stored in binary through a serializer. The class holds no state, and every call
 * constructs a new repository from the given application and options.
 */
using Microsoft.Extensions.Options;
using FendaVia.Em2s.TimeSeries.DataSamples;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Em2s.TimeSeries.ForecastData.Sql;

namespace FendaVia.Em2s.TimeSeries.Sql;

public class InfluxTimeSeriesSqlRepositoryFactory : IInfluxTimeSeriesRepositoryFactory
{
    /// <summary>
    /// This overload is used for double values.
    /// </summary>
    public ITimeSeriesRepository<double> CreateObservedRepository(
        ISiteApplicationInstance application,
        IOptions<DoubleSqlTimeSeriesRepositoryOptions> options)
    {
        return new DoubleSqlTimeSeriesRepository(application, options);
    }

    /// <summary>
    /// Values of TValue go to binary storage, and the serializer converts them to bytes and back.
    /// </summary>
    public ITimeSeriesRepository<TValue> CreateObservedRepository<TValue>(
        ISiteApplicationInstance application,
        IOptions<BinarySqlTimeSeriesRepositoryOptions> options,
        IDataSampleValueBinarySerializer<TValue> serializer)
    {
        return new BinarySqlTimeSeriesRepository<TValue>(application, options, serializer);
    }

    public ITimeSeriesForecastDataRepository<double> CreateForecastRepository(
        ISiteApplicationInstance application,
        IOptions<DoubleSqlTimeSeriesForecastDataRepositoryOptions> options)
    {
        return new DoubleSqlTimeSeriesForecastDataRepository(application, options);
    }

    /// <summary>
    /// This is the generic forecast path, which uses the serializer for TValue values in binary
    /// forecast storage.
    /// </summary>
    public ITimeSeriesForecastDataRepository<TValue> CreateForecastRepository<TValue>(
        ISiteApplicationInstance application,
        IOptions<ForecastData.BinarySqlTimeSeriesForecastDataRepositoryOptions> options,
        IDataSampleValueBinarySerializer<TValue> serializer)
    {
        return new BinarySqlTimeSeriesForecastDataRepository<TValue>(application, options, serializer);
    }
}
