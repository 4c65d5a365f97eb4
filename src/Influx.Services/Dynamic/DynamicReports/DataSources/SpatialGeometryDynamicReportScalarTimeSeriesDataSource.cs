/*
 * Computes one aggregated value of a named scalar time series of an area over a time window, for
 * dynamic reports. The override looks up the series on the area, keeps only valid, non-missing
 * samples in the window, and reduces them with the configured aggregation function. The factory
 * builds a new data source from the report parameters and its stored service provider.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

using Lordetro.Em2s.Application.Reporting.Dynamic;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.Reporting
{
    /// <summary>
    /// Represents a dynamic report data source for spatial geometries associated with scalar time series.    
    /// </summary>
    public record SpatialGeometryDynamicReportScalarTimeSeriesDataSource : SpatialGeometryDynamicReportDataSourceBase
        , IEquatable<SpatialGeometryDynamicReportScalarTimeSeriesDataSource>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SpatialGeometryDynamicReportScalarTimeSeriesDataSource(DynamicReportGenerationParameters parameters
            , IServiceProvider serviceProvider) : base(parameters, serviceProvider)
        {
        }

        /// <summary>
        /// Returns this same instance, not a copy.
        /// </summary>
        public SpatialGeometryDynamicReportScalarTimeSeriesDataSource Create()
        {
            return this;
        }

        protected override double? GetUniqueAggregatedValue(string sourceName, InfluxEntity area
            , DateTime startTime, DateTime endTime)
        {
            ScalarTimeSeries? scalarTimeSeries = area.GetScalarTimeSeriesByPropertyName(sourceName);
            // A missing series is an error, so null can mean only that the window holds no usable
            // samples.
            if (scalarTimeSeries is null)
            {
                throw new NotFoundException($"No time series \"{sourceName}\" for area {area.Id}");
            }

            // Invalid or missing samples are dropped so that they never enter the aggregate.
            List<DataSample<double>> dataSamples = scalarTimeSeries.GetDataSamples<double>(startTime, endTime, false, TimeSeriesExtensionQueryFlags.Empty, null)
                .Where(d => d.IsValidAndNotMissing())
                .ToList();
            double? aggregatedValue = null;
            // An empty window gives null instead of calling the aggregator with no samples.
            if (dataSamples.Count > 0)
            {
                aggregatedValue = InfluxDataSampleHelper.AggregateDataSamples(AggregationFunctionValue, dataSamples);
            }

            return aggregatedValue;
        }
    }

    internal class SpatialGeometryDynamicReportScalarTimeSeriesDataSourceFactory : IDynamicReportDataSourceFactory
    {
        readonly IServiceProvider serviceProvider;

        public SpatialGeometryDynamicReportScalarTimeSeriesDataSourceFactory(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public Task<object> CreateAsync(DynamicReportGenerationParameters parameters, CancellationToken cancellationToken = default)
        {
            // Completes synchronously; each call yields a new instance that shares the factory's
            // service provider.
            return Task.FromResult<object>(new SpatialGeometryDynamicReportScalarTimeSeriesDataSource(parameters, this.serviceProvider));
        }
    }
}
