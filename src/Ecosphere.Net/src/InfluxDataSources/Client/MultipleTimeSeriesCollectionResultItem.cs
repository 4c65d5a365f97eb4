/*
 * Pairs one entity with the details of each time series built for it.
 */
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;

using FendaVia.Em2s.Metadata;

namespace FendaVia.Influx.Client
{
    public class MultipleTimeSeriesCollectionResultItem : TimeSeriesCollectionResultItem
    {
        public MultipleTimeSeriesCollectionResultItem(InfluxEntity entity, TimeSeriesDetails[] details ) : base(entity)
        {
            this.TimeSeriesDetailsCollection = details;
        }

        /// <summary>
        /// The array is kept as passed in, and its private setter allows it to be set only in the
        /// constructor.
        /// </summary>
        public TimeSeriesDetails[] TimeSeriesDetailsCollection { get; private set; }
    }
}
