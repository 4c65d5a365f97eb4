/*
 * Builds SpecializedRepositoryContext instances from configured connection strings and can wait
 * for SQL Server to accept connections. The parameterless CreateRepository uses the
 * "SpecializedRepository" connection string, cached in a static field after its first non-blank
 * read, while the named overload reads configuration on every call. CheckDatabaseServerIsRunning
 * retries opening a connection and logs each failure through the shared TraceSource.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using FendaVia.Em2s;
using FendaVia.Em2s.Data.Sql;
using FendaVia.Em2s.TimeSeries.Sql;
using Microsoft.Data.SqlClient;

namespace FendaVia.Influx.SpecializedRepositories
{
    public class SpecializedRepository
    {
        #region Constants

        private const string ConnectionStringName = "SpecializedRepository";

        private class CheckObject { }

        #endregion

        #region Trace

        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        #endregion

        #region ConnectionString

        private static string connectionString;

        private static string GetEntityConnectionString(string connectionStringName)
        {
            // Only the first non-blank value is cached for the process; a later call with another
            // name still gets that first string.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                connectionString = SqlConfiguration.GetConnectionString(connectionStringName, InfluxEnvironment.ConfigurationRoot);
            };

            return connectionString;
        }

        #region SqlServer connection test

        /// <summary>
        /// Sixty tries spaced a minute apart let the wait run for roughly an hour before giving up.
        /// </summary>
        private static readonly int SqlConnectionNumberOfTries = 60;
        private static readonly TimeSpan SqlConnectionSleep = TimeSpan.FromMinutes(1);

        public static void CheckDatabaseServerIsRunning()
        {
            var connectionString = SqlConfiguration.GetConnectionString(ConnectionStringName, InfluxEnvironment.ConfigurationRoot);

            var isConnected = false;
            var currentTry = 0;
            while (!isConnected && currentTry < SqlConnectionNumberOfTries)
            {
                currentTry++;
                var startTry = DateTime.UtcNow;
                try
                {
                    using (DbConnection connection = SqlClientFactory.Instance.CreateConnection())
                    {
                        TraceSource.TraceInformation(ServiceResources.SqlServerConnectionTest);

                        connection.ConnectionString = connectionString;
                        connection.Open();

                        isConnected = true;
                    }
                }
                catch (SqlException ex)
                {
                    // The last failed try rethrows the SqlException; other exception types are not
                    // caught and end the wait at once.
                    if (currentTry == SqlConnectionNumberOfTries) throw;
                    TraceSource.TraceError(ServiceResources.SqlServerConnectionFail, currentTry, ex.Number, ex.Message);
                    // Sleeps for what remains of a minute counted from the try's start: a try that
                    // failed after 15 s waits 45 s, one that took 70 s waits 1 s instead of a
                    // negative span.
                    var timeToSleep = startTry + SqlConnectionSleep - DateTime.UtcNow;
                    if (timeToSleep.Ticks < 0)
                    {
                        timeToSleep = TimeSpan.FromSeconds(1);
                    }
                    TraceSource.TraceInformation(ServiceResources.SqlServerConnectionRetry, timeToSleep, currentTry + 1);
                    System.Threading.Thread.Sleep(timeToSleep);
                }
            }
        }

        #endregion

        #endregion

        #region Repository creation

        public static ISpecializedRepositoriesDataContext CreateRepository()
        {
            return new SpecializedRepositoryContext(GetEntityConnectionString(ConnectionStringName));
        }

        public static ISpecializedRepositoriesDataContext CreateRepository(string connectionName)
        {
            var result = SqlConfiguration.GetConnectionString(connectionName, InfluxEnvironment.ConfigurationRoot);
            return new SpecializedRepositoryContext(result);
        }


        #endregion
    }
}
