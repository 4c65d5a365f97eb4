/*
 * Resolves the connection strings for double and binary forecast storage once, at construction. It
 * then hands out InfluxForecastsSqlRepository instances bound to the TimeSeriesForecastDouble or
 * TimeSeriesForecastBinary table.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Options;
using FendaVia.Em2s.Data.Sql;
using FendaVia.Em2s.TimeSeries.ForecastData.Sql;
using FendaVia.Influx;
using static FendaVia.Em2s.ValidationHelper;

namespace FendaVia.Em2s.TimeSeries.Sql;

public sealed class InfluxForecastsSqlRepositoryFactory : IInfluxForecastsSqlRepositoryFactory
{
    private readonly string doubleConnectionString;
    private readonly string binaryConnectionString;

    public InfluxForecastsSqlRepositoryFactory(
       IOptions<DoubleSqlTimeSeriesForecastDataRepositoryOptions> doubleOptions,
       IOptions<BinaryTimeSeriesForecastDataRepositoryOptions> binaryOptions)
    {
        IsNotNull(doubleOptions);
        IsNotNull(binaryOptions);
        // The DefaultEm2sRepository configuration entry is used only when the option's
        // ConnectionString is null. Binary storage follows the same rule.
        this.doubleConnectionString = doubleOptions.Value.ConnectionString ??
        SqlConfiguration.GetConnectionStringWithDefaultFallback(InfluxEnvironment.ConfigurationRoot, "DefaultEm2sRepository");
        this.binaryConnectionString = binaryOptions.Value.ConnectionString ??
       SqlConfiguration.GetConnectionStringWithDefaultFallback(InfluxEnvironment.ConfigurationRoot, "DefaultEm2sRepository");
    }

    /// <summary>
    /// Each property read creates a new repository. The factory keeps no repository instances, only
    /// the two connection strings.
    /// </summary>
    public IInfluxForecastsSqlRepository DoubleForecastsSqlRepository => new InfluxForecastsSqlRepository(new InfluxTimeSeriesForecastTableDescription("Double"), this.doubleConnectionString);

    public IInfluxForecastsSqlRepository BinaryForecastsSqlRepository => new InfluxForecastsSqlRepository(new InfluxTimeSeriesForecastTableDescription("Binary"), this.binaryConnectionString);
}
