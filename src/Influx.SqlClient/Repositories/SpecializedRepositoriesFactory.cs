/*
 * Hands out data contexts from SpecializedRepository.CreateRepository; constructing an instance
 * first calls InfluxEnvironment.CheckDatabaseVersion with the "Default" connection string, once
 * per instance.
 */
using FendaVia.Em2s.Data.Sql;
using FendaVia.Em2s.TimeSeries.Sql;
using Microsoft.Data.SqlClient;

namespace FendaVia.Influx.SpecializedRepositories
{
    public class SpecializedRepositoriesFactory : ISpecializedRepositoriesFactory
    {
        public SpecializedRepositoriesFactory()
        {
            InfluxEnvironment.CheckDatabaseVersion(SqlClientFactory.Instance, SqlConfiguration.GetConnectionString("Default", InfluxEnvironment.ConfigurationRoot), this);
        }

        public ISpecializedRepositoriesDataContext CreateDataContext() => SpecializedRepository.CreateRepository();
    }
}
