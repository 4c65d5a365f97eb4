using System.Collections.Generic;

namespace FendaVia.Influx.Execution.Containers.DataContainerCriteria
{
    /// <summary>
    /// Selects time series data containers by name: a container is selected when its name starts with one of
    /// <see cref="ContainersNames"/> (e.g. "OfflineSimulation_" for all the offline simulations' containers).
    /// </summary>
    public class InfluxTimeSeriesDataContainerCriteria
    {
        public List<string> ContainersNames { get; set; } = new List<string>();
    }
}
