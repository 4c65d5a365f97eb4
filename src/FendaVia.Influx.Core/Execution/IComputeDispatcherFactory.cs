using Lordetro.Em2s.Application.TimeSeries;

using Microsoft.Extensions.Logging;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Factory of compute dispatcher.
    /// </summary>
    public interface IComputeDispatcherFactory : IComputeDispatcherSessionFactory
    {
        /// <summary>
        /// Creates a compute dispatcher with default behaviors.
        /// </summary>
        /// <param name="logger">Logger</param>
        /// <param name="computationName">Name of the computation.</param>
        /// <param name="timeSeriesDataContainer">If a data container is provided, the existing time series data are compared last modification time with the time series in execution data container. If the time series in existing data container was modified before the last modification time of the timeseries in execution data container or at the same time, the container is not saves. By default, this value is true.</param>
        /// <returns>New compute dispatcher instance.</returns>
        IComputeDispatcher Create(ILogger logger, string computationName, TimeSeriesDataContainer timeSeriesDataContainer = null);

        /// <summary>
        /// Creates a compute dispatcher with default behaviors and no logger.
        /// </summary>
        /// <param name="computationName">Name of the computation.</param>
        /// <returns>New compute dispatcher instance.</returns>
        IComputeDispatcher Create(string computationName);

        /// <summary>
        /// Creates a compute dispatcher with data samples deletion configuration and no logger.
        /// </summary>
        IComputeDispatcher Create(string computationName, bool deleteExistingDataSamples);

        /// <summary>
        /// Creates a compute dispatcher with data samples deletion configuration.
        /// </summary>
        /// <param name="logger">Logger</param>
        /// <param name="computationName">Name of the computation.</param>
        /// <param name="deleteExistingDataSamples">If set to true, delete all data samples in the existing dataContainer before saving it.</param>
        /// <param name="timeSeriesDataContainer">If a data container is provided, the existing time series data are compared last modification time with the time series in execution data container. If the time series in existing data container was modified before the last modification time of the timeseries in execution data container or at the same time, the container is not saves. By default, this value is true.</param>
        /// <returns>New compute dispatcher instance.</returns>
        IComputeDispatcher Create(ILogger logger, string computationName, bool deleteExistingDataSamples, TimeSeriesDataContainer timeSeriesDataContainer = null);
    }
}
