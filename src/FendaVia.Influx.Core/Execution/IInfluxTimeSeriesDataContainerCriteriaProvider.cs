using FendaVia.Influx.Execution.Containers.DataContainerCriteria;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Provides capability to get the TimeSeries data container criteria
    /// </summary>
    public interface IInfluxTimeSeriesDataContainerCriteriaProvider
    {
        /// <summary>
        /// Gets the TimeSeries data container criteria
        /// </summary>
        InfluxTimeSeriesDataContainerCriteria GetDataContainerCriteria();
    }
}
