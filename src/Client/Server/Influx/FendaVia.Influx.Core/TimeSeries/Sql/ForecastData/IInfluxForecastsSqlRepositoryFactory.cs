/*
 * Exposes one forecast deletion repository for double-valued data and one for binary data.
 */
namespace FendaVia.Em2s.TimeSeries.Sql
{
    public interface IInfluxForecastsSqlRepositoryFactory
    {
        IInfluxForecastsSqlRepository DoubleForecastsSqlRepository { get; }

        IInfluxForecastsSqlRepository BinaryForecastsSqlRepository { get; }
    }
}
