/*
 * Gathers rain time series around a queried entity. A rain area contributes its own raw series,
 * and an area with a location adds the nearest located rain gauges within InclusionRayMeters, up
 * to NumberOfRainGauges of them. Every series is wrapped with incremental-sum aggregation over
 * AggregationPeriod.
 */
using System.Collections.Generic;
using System.Linq;

using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Client
{
    public class RainGaugeTimeSeriesDataSource
        : DataSource, ICollectionDataSource
    {
        /// <summary>
        /// NumberOfRainGauges and InclusionRayMeters stay at zero unless set, and Take(0) returns
        /// no gauges.
        /// </summary>
        public RainGaugeTimeSeriesDataSource()
        {
            this.AggregationPeriod = InfluxPeriodSpan.FromHours(1);
        }


        public InfluxPeriodSpan AggregationPeriod { get; set; }

        public int NumberOfRainGauges { get; set; }
        /// <summary>
        /// Radius in meters; a gauge must lie strictly closer than this value to be included.
        /// </summary>
        public int InclusionRayMeters { get; set; }


        /// <summary>
        /// Performs the specific internal operation to receive rain gauges time series data
        /// </summary>
        /// <param name="context">the <see cref="IInfluxDataSourceContext"/></param>
        /// <param name="query">The <see cref="WebDataQuery"/></param>
        /// <returns>An array of <see cref="TimeSeriesCollectionResultItem"/></returns>
        public TimeSeriesCollectionResultItem[] GetData(IInfluxDataSourceContext context, WebDataQuery query)
        {
            var items = new List<TimeSeriesCollectionResultItem>();

            // Gauges are fetched from the whole default hierarchy because the root is null, and
            // gauges without a location are dropped so a distance can be computed.
            var rawRainGauges = context.HierarchyService
                .GetDescendantsUsingDefaultHierarchy<RainGauge>((Guid?)null)
                .Where(p => p.Location != null)
                .ToList();

            // The query must carry an entity id, since .Value is read without a check.
            var entity = context.EntityStore.GetEntity(query.EntityId.Value);

            if (entity is RainArea)
            {
                var raw = ((RainArea)entity).GetRawRainTimeSeries();
                if (raw != null)
                {
                    var set = new UDScalarTimeSeriesDataSource(raw)
                    {
                        Aggregation      = AggregationFunction.IncrementalSum,
                        AggregationPeriod    = AggregationPeriod.ToTimeSpan()
                    };
                    var setup = new TimeSeriesDetails(new ClientTimeSeriesInformation(raw), set);
                    items.Add(new TimeSeriesCollectionResultItem(entity as InfluxEntity, setup));
                }
            }

            // This is a separate if, not an else, so an entity that is both a RainArea and an
            // IGeographicArea yields its own series first, then the gauges.
            if (entity is IGeographicArea)
            {
                var center = ((IGeographicArea)entity).Location;
                if (center != null)
                {
                    // Example: gauges at 500, 1200 and 3000 m, a radius of 2000 and a count of 1
                    // keep only the 500 m gauge.
                    var rgDistances = rawRainGauges
                        .Select(r => new
                        {
                            RainGauge = r,
                            Distance = DistanceHelper.ComputeDistance(r.Location, center)
                        })
                        .Where(r => r.Distance < this.InclusionRayMeters)
                        .OrderBy(e => e.Distance)
                        .Take(this.NumberOfRainGauges)
                        .ToList();

                    foreach (var item in rgDistances)
                    {
                        var raw = item.RainGauge.PrecipitationTimeSeries;

                        var set = new UDScalarTimeSeriesDataSource(raw)
                        {
                            Aggregation = AggregationFunction.IncrementalSum,
                            AggregationPeriod = AggregationPeriod.ToTimeSpan()
                        };

                        var setup = new TimeSeriesDetails(new ClientTimeSeriesInformation(raw), set);

                        // Each item is keyed by the gauge itself, not by the queried area.
                        items.Add(new TimeSeriesCollectionResultItem(item.RainGauge, setup));
                    }
                }
            }

            return items.ToArray();
        }
    }
}
