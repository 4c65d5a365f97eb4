/*
 * Reads links between time series and data containers from SQL Server through
 * SqlTimeSeriesInstanceDbContext, in either direction: all instances of one container, or all
 * container ids for one time series. The connection string is resolved once in the constructor,
 * and each query opens and disposes its own context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using FendaVia.Em2s.Data.Sql;

namespace FendaVia.Influx.TimeSeries;

public sealed class SqlTimeSeriesInstanceRepository : ITimeSeriesInstanceRepository
{
    private readonly string connectionString;

    public SqlTimeSeriesInstanceRepository()
    {
        connectionString = SqlConfiguration.GetConnectionString("DefaultEm2sRepository", InfluxEnvironment.ConfigurationRoot);
    }

    public async Task<IReadOnlyList<ITimeSeriesInstance>> GetTimeSeriesInstancesByContainerAsync(int containerId, CancellationToken cancellationToken = default)
    {
        await using var context = new SqlTimeSeriesInstanceDbContext(connectionString);
        // An unknown container id yields an empty array.
        return await context.TimeSeriesInstance.AsQueryable().Where(t => t.DataContainerId == containerId).ToArrayAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<int>> GetContainersIdByTimeSeriesAsync(Guid timeSeriesId, CancellationToken cancellationToken = default)
    {
        await using var context = new SqlTimeSeriesInstanceDbContext(connectionString);
        // No Distinct is applied, so each matching row contributes one id; an unknown time series
        // yields an empty list.
        return await context.TimeSeriesInstance.AsQueryable().Where(c => c.TimeSeriesId == timeSeriesId).Select(t => t.DataContainerId).ToArrayAsync(cancellationToken).ConfigureAwait(false);
    }
}
