using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using FendaVia.Influx.Execution.Containers.DataContainerCriteria;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Manage TimeSeries data container
    /// </summary>
    public interface IInfluxTimeSeriesDataContainerManager
    {
        /// <summary>
        /// Gets a list of TimeSeries data container
        /// </summary>
        /// <param name="dataContainerCriteria">Used to filter timeSeries and their samples</param>
        /// <returns>A list of TimeSeries data containers</returns>
        Task<IReadOnlyList<TimeSeriesDataContainer>> GetTimeSeriesDataContainersAsync(InfluxTimeSeriesDataContainerCriteria dataContainerCriteria, CancellationToken cancellationToken = default);
    }
}
