/*
 * Runs forecast deletions against SQL Server by executing commands from the two delete builders
 * through SqlClientFactory. Sample deletion opens one connection and runs one command per data
 * container in sequence. Forecast deletion builds one command that covers all the containers and
 * runs it once against the table named by the table description.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using FendaVia.Em2s.Data.Sql;
using static System.FormattableString;
using static FendaVia.Em2s.ValidationHelper;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries.Sql;

public sealed class InfluxForecastsSqlRepository : IInfluxForecastsSqlRepository
{
    private readonly string connectionString;
    private readonly string tableName;
    /// <summary>
    /// Fixed to SqlClientFactory.Instance, so both builders emit commands for SQL Server.
    /// </summary>
    private readonly DbProviderFactory provider = SqlClientFactory.Instance;

    public InfluxForecastsSqlRepository(InfluxTimeSeriesForecastTableDescription tableDescription, string connectionString)
    {
        // Only the table name is kept, and DeleteForecastsAsync is the only method that uses it.
        this.tableName = tableDescription.Name;
        this.connectionString = connectionString;
    }

    public async Task DeleteForecastsSamplesAsync(
       ForecastSamplesDeletionCriteria deletionCriteria,
       TimeSeriesBase timeSeriesBase,
       IEnumerable<int> dataContainersId,
       CancellationToken cancellationToken = default)
    {
        IsNotNull(deletionCriteria);
        IsNotNull(timeSeriesBase);
        IsNotNull(dataContainersId);

        using var connection = provider.CreateConnection() ??
            throw new InvalidOperationException("Cannot create connection");

        connection.ConnectionString = connectionString;

        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        // Commands run one after another on the shared open connection. Each command deletes at
        // most its block size of samples for one container. An empty sequence opens the connection
        // and runs nothing.
        foreach (var dataContainerId in dataContainersId)
        {
            using var command = InfluxForecastDataSamplesDeleteSqlQueryBuilder.Build(
                provider,
                timeSeriesBase.Id,
                dataContainerId,
                deletionCriteria);

            command.Connection = connection;
            // The command timeout reuses the connection's timeout value, in seconds.
            command.CommandTimeout = connection.ConnectionTimeout;

            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task DeleteForecastsAsync(
        ForecastDeletionCriteria deletionCriteria,
        TimeSeriesBase timeSeriesBase,
        IEnumerable<int> dataContainersId,
        CancellationToken cancellationToken = default)
    {
        IsNotNull(deletionCriteria);
        IsNotNull(timeSeriesBase);
        IsNotNull(dataContainersId);

        // All containers go into a single command. An empty container list still executes, but the
        // command matches no rows.
        using var command = InfluxForecastsDeleteSqlQueryBuilder.Build(
            provider,
            tableName,
            deletionCriteria,
            timeSeriesBase,
            dataContainersId);

        using var connection = provider.CreateConnection() ??
            throw new InvalidOperationException("Cannot create connection");

        connection.ConnectionString = connectionString;
        command.Connection = connection;
        command.CommandTimeout = connection.ConnectionTimeout;

        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }
}
