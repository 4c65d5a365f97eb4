using FendaVia.Em2s.TimeSeries;
using System.Collections.Generic;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Define a model that needs a specific behavior to clean its content.
    /// </summary>
    public interface IPurgeableModel
    {
        /// <summary>
        /// Gets list of timeseries that should be cleaned in a model DataContainer.
        /// </summary>
        /// <param name="entityStore">entityStore of the model.</param>
        /// <returns>A list of TimeSeries that can be cleaned in a model DataContainer</returns>
        IEnumerable<ITimeSeriesBase> GetTimeSeriesToPurge(IExecutionEntityStore entityStore);
    }
}
