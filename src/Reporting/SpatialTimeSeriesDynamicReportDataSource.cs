using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Application.Reporting.Dynamic;
using IServiceProvider = System.IServiceProvider;

namespace FendaVia.Influx.Reporting
{
    /// <summary>
    /// Dynamic report data source of a spatial time series: each sample of the report period reduced to one value by an
    /// aggregation of its cells (mean by default). The series is the report's entity, or the one chosen by name:
    /// <c>TimeSeries("Rain radar").Aggregation("Max").Get()</c>.
    /// </summary>
    public class SpatialTimeSeriesDynamicReportDataSource
    {
        private readonly DynamicReportGenerationParameters parameters;
        private readonly IServiceProvider serviceProvider;

        public SpatialTimeSeriesDynamicReportDataSource(DynamicReportGenerationParameters parameters, IServiceProvider serviceProvider)
        {
            this.parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
            this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        /// <summary>Gets or sets the name of the series; none: the report's entity.</summary>
        public string TimeSeriesNameValue { get; set; }

        /// <summary>Gets or sets how the cells of a sample are reduced to one value.</summary>
        public AggregationFunction AggregationFunctionValue { get; set; } = AggregationFunction.Avg;

        public SpatialTimeSeriesDynamicReportDataSource TimeSeries(string name)
        {
            TimeSeriesNameValue = name;
            return this;
        }

        /// <summary>Chooses the cells' aggregation by name: Avg, Min, Max or Sum.</summary>
        public SpatialTimeSeriesDynamicReportDataSource Aggregation(string aggregationFunction)
        {
            AggregationFunctionValue = Enum.Parse<AggregationFunction>(aggregationFunction, ignoreCase: true);
            return this;
        }

        /// <summary>
        /// Gets one value per sample of the report period (missing when the sample or all its cells are missing).
        /// </summary>
        public IEnumerable<DynamicReportDataSample> Get()
        {
            var timeSeries = FindTimeSeries();
            var query = new IntervalTimeSeriesQuery(parameters.Period.StartTime, parameters.Period.EndTime);
            var samples = timeSeries.GetDataSamplesAsync(query).GetAwaiter().GetResult();

            return samples.Select(sample => new DynamicReportDataSample
                {
                    Time = sample.Time,
                    Value = sample.IsMissing ? null : Aggregate(sample.Value)
                })
                .ToList();
        }

        private double? Aggregate(SpatialField field)
        {
            var values = field?.AllValues.ToList();
            if (values == null || values.Count == 0)
            {
                return null;
            }

            switch (AggregationFunctionValue)
            {
                case AggregationFunction.Min: return values.Min();
                case AggregationFunction.Max: return values.Max();
                case AggregationFunction.Sum: return values.Sum();
                default: return values.Average();
            }
        }

        private SpatialTimeSeries FindTimeSeries()
        {
            if (string.IsNullOrWhiteSpace(TimeSeriesNameValue))
            {
                return parameters.EntityNode.Entity as SpatialTimeSeries
                       ?? throw new InvalidOperationException("The report's entity is not a spatial time series: choose one with TimeSeries(name).");
            }

            var entityStore = serviceProvider.GetRequiredService<IExecutionEntityStore>();
            return entityStore.Entities.OfType<SpatialTimeSeries>()
                       .FirstOrDefault(t => string.Equals(t.Name, TimeSeriesNameValue, StringComparison.OrdinalIgnoreCase))
                   ?? throw new InvalidOperationException("No spatial time series '" + TimeSeriesNameValue + "'.");
        }
    }
}
