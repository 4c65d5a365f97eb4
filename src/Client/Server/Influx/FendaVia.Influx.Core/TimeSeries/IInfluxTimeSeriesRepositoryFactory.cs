namespace FendaVia.Em2s.TimeSeries
{
    using Microsoft.Extensions.Options;
    using FendaVia.Em2s.TimeSeries.DataSamples;
    using FendaVia.Em2s.TimeSeries.ForecastData;
    using FendaVia.Em2s.TimeSeries.ForecastData.Sql;
    using FendaVia.Em2s.TimeSeries.Sql;

    /// <summary>
    /// Creates the repositories for one site application instance, either observed or forecast. The
    /// double variants are fixed to double and take no serializer. The binary variants are generic
    /// over TValue and need a serializer that converts values to and from bytes. Each takes its own
    /// options type.
    /// </summary>
    public interface IInfluxTimeSeriesRepositoryFactory
    {
        /// <summary>
        /// Creates the observed double TS repository.
        /// </summary>
        /// <param name="application">The application instance.</param>
        /// <param name="options">The TS repository options.</param>
        /// <returns>The double TS repository.</returns>
        ITimeSeriesRepository<double> CreateObservedRepository(ISiteApplicationInstance application, IOptions<DoubleSqlTimeSeriesRepositoryOptions> options);

        /// <summary>
        /// Creates the observed binary TS repository.
        /// </summary>
        /// <typeparam name="TValue">The generic type of the data sample value (Any).</typeparam>
        /// <param name="application">The application instance.</param>
        /// <param name="options">The TS repository options.</param>
        /// <param name="serializer">The serializer.</param>
        /// <returns>The binary TS repository.</returns>
        ITimeSeriesRepository<TValue> CreateObservedRepository<TValue>(ISiteApplicationInstance application, IOptions<BinarySqlTimeSeriesRepositoryOptions> options, IDataSampleValueBinarySerializer<TValue> serializer);

        /// <summary>
        /// Creates the forecast double TSF repository.
        /// </summary>
        /// <param name="application">The application instance.</param>
        /// <param name="options">The TS repository options.</param>
        /// <returns>The double TSF repository.</returns>
        ITimeSeriesForecastDataRepository<double> CreateForecastRepository(ISiteApplicationInstance application, IOptions<DoubleSqlTimeSeriesForecastDataRepositoryOptions> options);

        /// <summary>
        /// Creates the forecast binary TSF repository.
        /// </summary>
        /// <typeparam name="TValue">The generic type of the data sample value (Any).</typeparam>
        /// <param name="application">The application instance.</param>
        /// <param name="options">The TS repository options.</param>
        /// <param name="serializer">The serializer.</param>
        /// <returns>The binary TSF repository.</returns>
        ITimeSeriesForecastDataRepository<TValue> CreateForecastRepository<TValue>(ISiteApplicationInstance application, IOptions<Sql.ForecastData.BinarySqlTimeSeriesForecastDataRepositoryOptions> options, IDataSampleValueBinarySerializer<TValue> serializer);
    }
}
