/*
 * Declares two asynchronous lookups that run in opposite directions. One returns the time series
 * instances held by a container id, and the other returns the ids of the containers that hold a
 * time series Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.TimeSeries
{
    public interface ITimeSeriesInstanceRepository
    {
        Task<IReadOnlyList<ITimeSeriesInstance>> GetTimeSeriesInstancesByContainerAsync(int containerId, CancellationToken cancellationToken = default);
        Task<IReadOnlyList<int>> GetContainersIdByTimeSeriesAsync(Guid timeSeriesId, CancellationToken cancellationToken = default);
    }
}
