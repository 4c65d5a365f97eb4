/*
 * Looks up the numeric instance id for a time series within a data container and caches the
 * results per container. The first GetAsync for a container runs one SELECT that loads every time
 * series id and instance id of that container into a DataContainerTimeSeriesInstances. Later calls
 * for the same container are answered from memory. Nothing in this class removes or reloads a
 * cached container, so later lookups do not see rows added to the table after the first load.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static FendaVia.Em2s.ValidationHelper;

namespace FendaVia.Em2s.TimeSeries.Sql;

public class InfluxTimeSeriesInstanceSqlRepository
{
    private readonly DbProviderFactory provider;
    private readonly string connectionString;
    /// <summary>
    /// One entry per data container, filled lazily by GetAsync.
    /// </summary>
    private readonly ConcurrentDictionary<TimeSeriesDataContainer, DataContainerTimeSeriesInstances> instancesByDataContainer;
    public InfluxTimeSeriesInstanceSqlRepository(DbProviderFactory provider, string connectionString)
    {
        IsNotNull(provider);
        IsNotNullOrWhiteSpace(connectionString);

        this.provider = provider;
        this.connectionString = connectionString;
        this.instancesByDataContainer = new ConcurrentDictionary<TimeSeriesDataContainer, DataContainerTimeSeriesInstances>();
    }

    public async Task<InfluxTimeSeriesInstance?> GetAsync(
        TimeSeriesDataContainer dataContainer,
        Guid timeSeriesId,
        CancellationToken cancellationToken)
    {
        IsNotNull(dataContainer);
        IsValidId(timeSeriesId);

        // Because entries are never removed, a key seen here is still present when the indexer
        // reads it.
        if (this.instancesByDataContainer.Keys.Contains(dataContainer))
        {
            return instancesByDataContainer[dataContainer].Get(timeSeriesId);
        }

        // Two concurrent first requests for the same container can both reach this query.
        var dataContainerTimeSeries = await CreateDataContainerTimeSeriesInstancesAsync(dataContainer, cancellationToken).ConfigureAwait(false);
        var timeSeriesInstance = dataContainerTimeSeries.Get(timeSeriesId);
        // If another call cached the container first, TryAdd keeps that entry. This call still
        // returns the instance from its own load.
        instancesByDataContainer.TryAdd(dataContainer, dataContainerTimeSeries);
        return timeSeriesInstance;
    }

    private async Task<DataContainerTimeSeriesInstances> CreateDataContainerTimeSeriesInstancesAsync(
        TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
    {
        IsNotNull(dataContainer);

        var timeSeriesInstances = await QueryTimeSeriesInstancesAsync(dataContainer, cancellationToken).ConfigureAwait(false);
        return new DataContainerTimeSeriesInstances(this, dataContainer, timeSeriesInstances);
    }

    private async Task<IDictionary<Guid, InfluxTimeSeriesInstance>> QueryTimeSeriesInstancesAsync(
        TimeSeriesDataContainer dataContainer,
        CancellationToken cancellationToken)
    {
        IsNotNull(dataContainer);

        // SortedList.Add throws on a duplicate key, so a time series id appearing twice in the
        // query result makes the load fail.
        var timeSeriesInstances = new SortedList<Guid, InfluxTimeSeriesInstance>();

        using (var command = InfluxTimeSeriesInstancesSelectSqlQueryBuilder.Build(provider, dataContainer))
        {
            using (var connection = provider.CreateConnection())
            {
                connection.ConnectionString = this.connectionString;
                command.Connection = connection;
                command.CommandTimeout = connection.ConnectionTimeout;

                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                using (var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                {
                    while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                    {
                        // The column positions come from the table description and must match the
                        // column order of the SELECT built above.
                        var timeSeriesId = reader.GetGuid(InfluxTimeSeriesInstancesSqlTableDescription.Instance.TimeSeriesIdColumnindex);
                        var instanceId = reader.GetInt32(InfluxTimeSeriesInstancesSqlTableDescription.Instance.InstanceIdColumnindex);
                        timeSeriesInstances.Add(timeSeriesId, new InfluxTimeSeriesInstance(instanceId));
                    }
                }
            }
        }

        return timeSeriesInstances;
    }

    /// <summary>
    /// Holds one container's map from time series id to instance for concurrent reads. The
    /// repository and container arguments are validated but not stored.
    /// </summary>
    private sealed class DataContainerTimeSeriesInstances
    {
        private readonly ConcurrentDictionary<Guid, InfluxTimeSeriesInstance> timeSeriesInstances;

        public DataContainerTimeSeriesInstances(
            InfluxTimeSeriesInstanceSqlRepository repository,
            TimeSeriesDataContainer dataContainer,
            IDictionary<Guid, InfluxTimeSeriesInstance> timeSeriesInstances)
        {
            IsNotNull(repository);
            IsNotNull(dataContainer);
            IsNotNull(timeSeriesInstances);

            // The input is copied, so later changes to the passed dictionary are not seen here.
            this.timeSeriesInstances = new ConcurrentDictionary<Guid, InfluxTimeSeriesInstance>((timeSeriesInstances.Select(instance => new KeyValuePair<Guid, InfluxTimeSeriesInstance>(instance.Key, instance.Value))));
        }

        /// <summary>
        /// Returns null when the container has no row for the id.
        /// </summary>
        public InfluxTimeSeriesInstance? Get(Guid timeSeriesId)
        {
            IsValidId(timeSeriesId);

            if (this.timeSeriesInstances.TryGetValue(timeSeriesId, out var instance))
            {
                return instance;
            }

            return null;
        }
    }
}
