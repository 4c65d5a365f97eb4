/*
 * Declares an asynchronous repository for links between time series ids and integer data container
 * ids. Links can be queried from either side, so one series may sit in several containers, and
 * every call can be cancelled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.SpecializedRepositories
{
    public interface ITimeSeriesByDataContainerRepository
    {
        Task<IReadOnlyList<Guid>> GetTimeSeriesIdByContainerIdAsync(int containerId, CancellationToken cancellationToken = default);
        Task<IReadOnlyList<int>> GetContainersIdByTimeSeriesIdAsync(Guid timeSeriesId, CancellationToken cancellationToken = default);
        Task<int> AddIfDoesntExists(Guid timeSeriesId, int containerId, CancellationToken cancellationToken = default);
    }
}
