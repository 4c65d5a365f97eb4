/*
 * Hands out one forecast-data repository per kind of time series, each built through the Influx
 * factory only when first requested. The constructor sets up five lazy slots but builds no
 * repository. GetRepository matches the series' runtime class to a slot and returns that slot's
 * repository, which is then reused for every later request of the same kind. Scalar series use the
 * Double options section, while the four other kinds share the Binary options section and differ
 * only by serializer.
 */
using System;
using System.Threading;
using Microsoft.Extensions.Options;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.DataSamples;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Em2s.TimeSeries.ForecastData.Sql;
using FendaVia.Em2s.TimeSeries.Sql;
using FendaVia.Em2s.TimeSeries.Sql.ForecastData;

namespace FendaVia.Influx.Em2sExtensions.TimeSeries
{
    public class InfluxForecastTimeSeriesRepositoryManager : ITimeSeriesForecastDataRepositoryManager
    {
        private readonly IInfluxTimeSeriesRepositoryFactory factory;
        /// <summary>
        /// Each slot keeps its repository once built, so each kind's repository is built at most
        /// once for this manager.
        /// </summary>
        private readonly Lazy<ITimeSeriesForecastDataRepository<double>> doubleRepository;
        private readonly Lazy<ITimeSeriesForecastDataRepository<SpatialField>> spatialFieldRepository;
        private readonly Lazy<ITimeSeriesForecastDataRepository<SpatialVector2DField>> spatialVector2DFieldRepository;
        private readonly Lazy<ITimeSeriesForecastDataRepository<Vector2D>> vector2DFieldRepository;
        private readonly Lazy<ITimeSeriesForecastDataRepository<TableField>> tableFieldRepository;

        /// <summary>
        /// Only options.Value is read here, and only when each slot is set up.
        /// </summary>
        public InfluxForecastTimeSeriesRepositoryManager(IInfluxTimeSeriesRepositoryFactory factory, ISiteApplicationInstance application, IOptions<SqlTimeSeriesForecastDataRepositoryManagerOptions> options)
        {
            this.factory = factory;

            doubleRepository = this.CreateDoubleRepository(application, options.Value);
            spatialFieldRepository = this.CreateBinaryRepository(application, options.Value, SpatialFieldBinarySerializer.Instance);
            vector2DFieldRepository = this.CreateBinaryRepository(application, options.Value, Vector2DBinarySerializer.Instance);
            spatialVector2DFieldRepository = this.CreateBinaryRepository(application, options.Value, SpatialVector2DFieldBinarySerializer.Instance);
            tableFieldRepository = this.CreateBinaryRepository(application, options.Value, TableFieldBinarySerializer.Instance);
        }

        /// <summary>
        /// The checks run in order and the first match wins. The cast assumes each series class
        /// carries the value type of its slot: for example, ScalarTimeSeries pairs with double.
        /// </summary>
        public ITimeSeriesForecastDataRepository<TValue> GetRepository<TValue>(TimeSeriesBase<TValue> timeSeries)
        {
            if (timeSeries is ScalarTimeSeries)
            {
                return (ITimeSeriesForecastDataRepository<TValue>)doubleRepository.Value;
            }

            if (timeSeries is SpatialTimeSeries)
            {
                return (ITimeSeriesForecastDataRepository<TValue>)spatialFieldRepository.Value;
            }

            if (timeSeries is SpatialVector2DTimeSeries)
            {
                return (ITimeSeriesForecastDataRepository<TValue>)spatialVector2DFieldRepository.Value;
            }

            if (timeSeries is Vector2DTimeSeries)
            {
                return (ITimeSeriesForecastDataRepository<TValue>)vector2DFieldRepository.Value;
            }

            if (timeSeries is TableTimeSeries)
            {
                return (ITimeSeriesForecastDataRepository<TValue>)tableFieldRepository.Value;
            }

            // The message names the value type, not the series class that failed to match.
            throw new NotSupportedException("No repository has been associated with a timeseries of type "+ typeof(TValue).Name);
        }

        private Lazy<ITimeSeriesForecastDataRepository<double>> CreateDoubleRepository(ISiteApplicationInstance application, SqlTimeSeriesForecastDataRepositoryManagerOptions options)
        {
            // ExecutionAndPublication lets only one thread run the factory call. If that call
            // throws, Lazy caches the exception and rethrows it on each later access.
            return new Lazy<ITimeSeriesForecastDataRepository<double>>(() => 
            factory.CreateForecastRepository(application, Options.Create(options.Double)),
            LazyThreadSafetyMode.ExecutionAndPublication);
        }

        /// <summary>
        /// The binary kinds share options.Binary and get separate repositories, told apart by the
        /// serializer passed in.
        /// </summary>
        private Lazy<ITimeSeriesForecastDataRepository<TValue>> CreateBinaryRepository<TValue>(ISiteApplicationInstance application, SqlTimeSeriesForecastDataRepositoryManagerOptions options, IDataSampleValueBinarySerializer<TValue> serializer)
        {
            return new Lazy<ITimeSeriesForecastDataRepository<TValue>>(() =>
            factory.CreateForecastRepository(application, Options.Create(options.Binary), serializer),
            LazyThreadSafetyMode.ExecutionAndPublication);
        }
    }
}
