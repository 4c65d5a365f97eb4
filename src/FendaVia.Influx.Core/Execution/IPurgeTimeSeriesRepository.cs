using Microsoft.Extensions.Logging;
using FendaVia.Em2s.TimeSeries;
using System.Collections.Generic;
using System.Threading;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Interface describing the repository allowing the execution of a purge request
    /// </summary>
    public interface IPurgeTimeSeriesRepository
    {
        /// <summary>
        /// Execute purge of a given time series data container, i.e, executing all purge actions linked with the data container
        /// </summary>
        /// <param name="dataContainer">The data container to be purged.</param>
        /// <param name="token">Token cancelling the data container purge method</param>
        void PurgeDataContainer(TimeSeriesDataContainer dataContainer, CancellationToken token);

        /// <summary>
        /// Executes a PurgeRequest
        /// </summary>
        /// <param name="purgeRequest">The purge request to compute</param>
        /// <param name="context">The execution context</param>
        /// <param name="logger">The logger associated to the current task</param>
        /// <param name="purgeExecutionErrorsCount">Counts the number of issues which prevent the purge from being properly executed</param>
        List<PurgeExecutionResult> Purge(PurgeRequest purgeRequest, IInfluxTaskExecutionContext context, ILogger logger, ref int purgeExecutionErrorsCount);
    }
}
