/*
 * Finds time series data containers whose names begin with any of the given names. It asks the
 * underlying manager with an empty criteria object and then keeps, in memory, only the containers
 * matching one of the name prefixes.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution.Containers.DataContainerCriteria;
using System.Linq;

namespace FendaVia.Influx.Execution
{
    internal sealed class InfluxTimeSeriesDataContainerManager : IInfluxTimeSeriesDataContainerManager
    {
        private readonly ITimeSeriesDataContainerManager timeSeriesDataContainerManager;

        public InfluxTimeSeriesDataContainerManager(ITimeSeriesDataContainerManager timeSeriesDataContainerManager)
        {
            this.timeSeriesDataContainerManager = timeSeriesDataContainerManager;
        }

        public async Task<IReadOnlyList<TimeSeriesDataContainer>> GetTimeSeriesDataContainersAsync(InfluxTimeSeriesDataContainerCriteria dataContainerCriteria, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(dataContainerCriteria);
            
            TimeSeriesDataContainerCriteria criteria = new()
            {
            };

            var dataContainers = await this.timeSeriesDataContainerManager.FindAsync(criteria, cancellationToken).ConfigureAwait(false);

            // Names are matched as prefixes with the default string comparison, so a prefix
            // "plant" keeps "plant-a". An empty ContainersNames list gives an empty result.
            return dataContainers.Where(x => dataContainerCriteria.ContainersNames.Any(c => x.Name.StartsWith(c))).ToList();
        }
    }
}
