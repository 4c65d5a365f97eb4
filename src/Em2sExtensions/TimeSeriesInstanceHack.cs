/*
 * Makes sure that time series objects of six listed types each have a TimeSeriesInstance row for
 * one data container. The container id comes from the argument or, when it is null, from a lookup
 * of the configured default container by name. One query collects the ids of objects that lack a
 * row for that container. That reader and its connection are disposed before any insert runs. Each
 * missing row is then inserted on its own connection.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Threading;
using Microsoft.Data.SqlClient;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Data.Sql;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.Sql;

namespace FendaVia.Influx.Em2sExtensions
{
    internal static class TimeSeriesInstanceHack
    {
        internal static void InitializeTimeSeriesInstance(TimeSeriesDataContainer container, CancellationToken cancellationToken = default)
        {
            // GetDefaultDataContainerId throws when no default name is configured and returns null
            // when no container has that name; in the null case nothing is done.
            var containerId = container?.Id ?? GetDefaultDataContainerId();

            if (containerId != null)
            {

                var factory = SqlClientFactory.Instance;

                // Ids are buffered so the read connection is closed before the inserts open their
                // own connections.
                List<System.Guid> instancesToInitialize = new List<System.Guid>();

                StringBuilder builder = new StringBuilder();
                builder.AppendLine("SELECT [Object].[Id] FROM Object");
                builder.AppendLine("LEFT JOIN [TimeSeriesInstance] ON [Object].[Id] = [TimeSeriesInstance].[TimeSeriesId]");
                // The container filter sits in the JOIN's ON clause, not in WHERE, so a series
                // that has instances only in other containers still counts as missing here.
                builder.AppendLine("AND TimeSeriesInstance.DataContainerId = @ContainerId");
                // The parentheses group all the type-name alternatives, so the IS NULL test below
                // applies to each one; names must match these assembly-qualified strings exactly.
                builder.AppendLine("WHERE ([TypeName] = 'FendaVia.Em2s.TimeSeries.ScalarTimeSeries, FendaVia.Em2s.Core'");
                builder.AppendLine("OR [TypeName] = 'FendaVia.Em2s.TimeSeries.SpatialTimeSeries, FendaVia.Influx.Core'");
                builder.AppendLine("OR [TypeName] = 'FendaVia.Em2s.TimeSeries.ScalarTablePatternTimeSeries, FendaVia.Influx.Core'");
                builder.AppendLine("OR [TypeName] = 'FendaVia.Em2s.TimeSeries.KeyValueTableTimeSeries, FendaVia.Influx.Core'");
                builder.AppendLine("OR [TypeName] = 'FendaVia.Em2s.TimeSeries.Vector2DTimeSeries, FendaVia.Influx.Core'");
                builder.AppendLine("OR [TypeName] = 'FendaVia.Em2s.TimeSeries.SpatialVector2DTimeSeries, FendaVia.Influx.Core')");
                // LEFT JOIN plus IS NULL keeps only objects with no matching instance row.
                builder.AppendLine("AND [TimeSeriesInstance].[TimeSeriesId] IS NULL");

                using (var connection = new SqlConnection(SqlConfiguration.GetConnectionString("DefaultEm2sRepository", InfluxEnvironment.ConfigurationRoot)))
                using (var command = new SqlCommand(builder.ToString()))
                {
                    command.CommandText = builder.ToString();
                    command.Connection = connection;
                    command.CommandTimeout = connection.ConnectionTimeout;
                    command.Parameters.Add(new SqlParameter("ContainerId", containerId.Value));

                    connection.Open();

                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var containerObjectId = reader.GetGuid(0);

                            instancesToInitialize.Add(containerObjectId);
                        }

                    }
                }

                // The inserts are not wrapped in a transaction, so a failure leaves the earlier
                // rows in place; a later call picks up only the remaining ids, because the query
                // excludes rows that exist.
                foreach (var id in instancesToInitialize)
                {
                    var valuesToInsert = new SqlInsertCommandBuilder("TimeSeriesInstance");

                    // DbType Int32 matches the int container id obtained above.
                    valuesToInsert.Values.Add(new SqlColumnValue("DataContainerId", System.Data.DbType.Int32, containerId.Value));
                    valuesToInsert.Values.Add(new SqlColumnValue("TimeSeriesId", System.Data.DbType.Guid, id));

                    using (var insertCommand = valuesToInsert.Build(factory, false))
                    using (var connection = factory.CreateConnection())
                    {
                        connection.ConnectionString = SqlConfiguration.GetConnectionString("DefaultEm2sRepository", InfluxEnvironment.ConfigurationRoot);
                        insertCommand.Connection = connection;
                        insertCommand.CommandTimeout = connection.ConnectionTimeout;

                        connection.Open();

                        // The scalar result of the insert is discarded.
                        insertCommand.ExecuteScalar();
                    }
                }

            }

        }

        /// <summary>
        /// Reads the default container name from TimeSeriesSection and throws
        /// InvalidOperationException if it is null or empty. It returns the Id of the first row
        /// whose Name equals it, or null when there is none.
        /// </summary>
        private static int? GetDefaultDataContainerId()
        {
            var defaultContainerName = TimeSeriesSection.GetSection().DefaultContainerName;

            if (string.IsNullOrEmpty(defaultContainerName))
            {
                throw new System.InvalidOperationException("Unable to determine the name of the default container.");
            }

            StringBuilder builder = new StringBuilder();
            builder.AppendLine("SELECT [TimeSeriesDataContainer].[Id] FROM TimeSeriesDataContainer");
            builder.AppendLine("WHERE [Name] = @ContainerName");

            using (var connection = new SqlConnection(SqlConfiguration.GetConnectionString("DefaultEm2sRepository", InfluxEnvironment.ConfigurationRoot)))
            using (var command = new SqlCommand(builder.ToString()))
            {
                command.CommandText = builder.ToString();
                command.Connection = connection;
                command.CommandTimeout = connection.ConnectionTimeout;
                command.Parameters.Add(new SqlParameter("ContainerName", defaultContainerName));

                connection.Open();

                using (DbDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return reader.GetInt32(0);
                    }
                    return null;
                }
            }
        }
    }
}
