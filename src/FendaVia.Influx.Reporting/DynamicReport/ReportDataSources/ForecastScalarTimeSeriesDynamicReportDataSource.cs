using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using Lordetro.Em2s.Application.Entities.Templating;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.Reporting.Dynamic;
using Lordetro.Em2s.Application.TimeSeries;
using Lordetro.Em2s.Application.Web.API.Abstractions.Hierarchy;
using Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace FendaVia.Influx.Reporting.DynamicReport;

/// <summary>
/// Represents a dynamic report data source which generates data from a scalar timeseries data source - definition or entity specific
/// where start date is the date of the time of the forecast
/// </summary>
public class ForecastScalarTimeSeriesDynamicReportDataSource
{
    private readonly DynamicReportGenerationParameters parameters;
    private readonly IHierarchyTemplatingQueryService hierarchyQueryService;
    private readonly IHierarchyService hierarchyService;
    private readonly IHierarchyViewFactory hierarchyViewFactory;
    private readonly System.IServiceProvider serviceProvider;
    private readonly ITimeService timeService;

    /// <summary>
    /// Creates a new instance of a <see cref="ForecastScalarTimeSeriesDynamicReportDataSource"/> with the given options
    /// </summary>
    /// <param name="parameters">The parameters of the report generation process</param>
    /// <param name="serviceProvider">The service provider to use</param>
    /// <param name="hierarchyQueryService">The service used to look up the scalar data sources of the hierarchy</param>
    public ForecastScalarTimeSeriesDynamicReportDataSource(DynamicReportGenerationParameters parameters, System.IServiceProvider serviceProvider, IHierarchyTemplatingQueryService hierarchyQueryService, IHierarchyService hierarchyService, IHierarchyViewFactory hierarchyViewFactory)
    {
        // Period and EntityNode are checked here, which is why later code dereferences them with
        // the null-forgiving operator. The three hierarchy services are not checked.
        ValidationHelper.IsNotNull(serviceProvider, null);
        ValidationHelper.IsNotNull(parameters, null);
        ValidationHelper.IsNotNull(parameters.Period, null);
        ValidationHelper.IsNotNull(parameters.EntityNode, null);

        this.parameters = parameters;
        this.hierarchyQueryService = hierarchyQueryService;
        this.hierarchyService = hierarchyService;
        this.hierarchyViewFactory = hierarchyViewFactory;
        this.serviceProvider = serviceProvider;
        // GetService returns null when ITimeService is not registered. TimeOfForecast and every
        // sample time depend on it.
        timeService = this.serviceProvider.GetService<ITimeService>();
    }

    /// <summary>
    /// Gets or sets whether to include data samples with missing values
    /// </summary>
    public bool IncludeMissingData { get; set; }

    /// <summary>
    /// Gets or sets the timeperiod that individual samples will represent
    /// </summary>
    public TimeSpan AggregationPeriod { get; set; }

    /// <summary>
    /// Gets or sets the aggregation function to be used if aggregation is needed to build the result
    /// </summary>
    public AggregationFunction AggregationFunction { get; set; }

    /// <summary>
    /// Gets the start time of the report, that is the periods ApplicationTime in local time
    /// </summary>
    public DateTime TimeOfForecast => timeService.ConvertTimeToLocal(parameters.Period.ApplicationTime);

    /// <summary>
    /// Signals that the report expects to receive all the data from the data source, if data is available
    /// </summary>
    public ForecastScalarTimeSeriesDynamicReportDataSource WithMissingData()
    {
        IncludeMissingData = true;
        return this;
    }


    /// <summary>
    /// Sets the aggregation function to be used to build the report
    /// </summary>
    public ForecastScalarTimeSeriesDynamicReportDataSource WithAggregationFunction(int function)
    {
        // There is no range check, so any int becomes an AggregationFunction value.
        AggregationFunction = (AggregationFunction)function;
        return this;
    }

    /// <summary>
    /// Sets the precision to be used to build the report from a string value
    /// </summary>
    public ForecastScalarTimeSeriesDynamicReportDataSource WithAggregationPeriod(string period)
    {
        // A string that does not parse, or one that parses to zero, leaves AggregationPeriod
        // unchanged. For example, "01:00:00" sets one hour, while "00:00:00" or "abc" keeps the
        // current value.
        if (TimeSpan.TryParse(period, out TimeSpan t) && t != TimeSpan.Zero)
            AggregationPeriod = t;

        return this;
    }

    /// <summary>
    /// Returns the aggregated and merged sample list of the given timeseries name for the entity and period given by the <see cref="DynamicReportGenerationParameters"/> given to the constructor
    /// </summary>
    public IEnumerable<DynamicReportForecastDataSample> GetData(string timeSeriesName)
    {
        var query = new DynamicReportDataSamplesQuery(parameters.EntityNode, timeSeriesName);
        // GetData is synchronous, so the async lookup is run to completion here.
        return AsyncHelper.RunSynchronously(() => GetDataSamplesAsync(query));
    }

    private async Task<IEnumerable<DynamicReportForecastDataSample>> GetDataSamplesAsync(DynamicReportDataSamplesQuery query)
    {
        // If the hierarchy holds no data source of this name, or one of another type, the result
        // is an empty list rather than an error.
        var dataSource = (await hierarchyQueryService.GetScalarDataSourceAsync(query.entityNode, query.timeSeriesName)) as ScalarTimeSeriesDataSource;

        if (dataSource == null)
            return Array.Empty<DynamicReportForecastDataSample>();

        // The context is anchored at the period's ApplicationTime and the entity node, and it
        // carries that node's view in the workspace hierarchy.
        var context = new DataSourceContext(serviceProvider, parameters.Period!.ApplicationTime, parameters.EntityNode!.Id)
        {
            CurrentHierarchyNodeView = GetCurrentHierarchyNodeView(parameters.EntityNode.Id)
        };

        var result = await GetForecastDataAsync(dataSource, context);

        return BuildDataSamples(result);
    }

    private Task<DoubleDataSamplesRange> GetForecastDataAsync(ScalarTimeSeriesDataSource dataSource, DataSourceContext context)
    {
        // The query runs from ApplicationTime to EndTime and asks for both actual and forecasted
        // samples, so history and forecast come back as one series.
        var dataSourceQuery = new DataSourceIntervalQuery(parameters.Period!.ApplicationTime, parameters.Period.EndTime)
        {
            DataSamplesType = DataSamplesType.Actual | DataSamplesType.Forecasted
        };

        // Aggregation is configured on the data source instance itself, so it has to be set before
        // GetDataAsync is called.
        dataSource.AggregationPeriod = AggregationPeriod;
        dataSource.Aggregation = AggregationFunction;

        return dataSource.GetDataAsync(context, dataSourceQuery);
    }

    private IReadOnlyList<DynamicReportForecastDataSample> BuildDataSamples(DoubleDataSamplesRange result)
    {
        if (result.Data.Length == 0)
            return Array.Empty<DynamicReportForecastDataSample>();

        var data = new List<DynamicReportForecastDataSample>(result.Data.Length);

        foreach (var sample in result.Data)
        {
            // Invalid samples are always dropped. Missing ones are kept only after WithMissingData
            // has been called.
            if (!sample.IsValid)
                continue;

            if (sample.IsMissing && !this.IncludeMissingData)
                continue;

            var item = BuildDataSample(sample);
            data.Add(item);
        }

        return data;
    }

    /// <summary>
    /// A missing sample gets a null Value and "---" as its text. Quality and validity labels are
    /// looked up by resource key, such as "DataSampleQuality_" followed by the quality name. Here
    /// sampleTime is never passed, so the sample's own time is used.
    /// </summary>
    private DynamicReportForecastDataSample BuildDataSample(FormattedDataSample<double> sample, DateTime? sampleTime = null)
    {
        var validityStatus = ValidityStatusHelper.GetValidityStatus(sample);

        var item = new DynamicReportForecastDataSample()
        {
            Time = timeService.ConvertTimeToLocal(sampleTime ?? sample.Time),
            Value = sample.IsMissing ? null : sample.Value,
            StringValue = sample.IsMissing ? "---" : sample.Value.ToString(),
            Quality = new DynamicReportDataSampleStateMetadata(sample.Quality.ToString(), ReportingUIResources.ResourceManager.GetString($"DataSampleQuality_{sample.Quality}")),
            Status = new DynamicReportDataSampleStateMetadata(sample.Status.ToString(), sample.Status.Name),
            Validity = new DynamicReportDataSampleStateMetadata(validityStatus.ToString(), ReportingUIResources.ResourceManager.GetString($"DataSampleValidityStatus_{validityStatus}")),
        };
        return item;
    }

    /// <summary>
    /// Without a hierarchy name, the workspace hierarchy is used. Without a node id, its root node
    /// is returned. A missing hierarchy or node throws HierarchyNotFoundException.
    /// </summary>
    private HierarchyNodeView GetCurrentHierarchyNodeView(Guid? currentNode, string? hierarchyName = null)
    {
        var hierarchy = hierarchyName ?? DefaultHierarchyDefinitions.WorkspaceHierarchy;
        var definition = hierarchyService.GetDefinition(hierarchy);

        if (definition is null)
        {
            throw new HierarchyNotFoundException($"Hierarchy {hierarchy} has not been found");
        }

        var view = hierarchyViewFactory.Create(new HierarchyViewCreateOptions(definition, null));

        var result = currentNode is not null ? hierarchyService.GetNode(definition, currentNode.Value, view) : hierarchyService.GetRootNode(definition, view);

        if (result is null)
        {
            throw new HierarchyNotFoundException($"Node {currentNode} has not been found");
        }

        return result;
    }

    /// <summary>
    /// Represents a datasample for scalar time series DynamicReports
    /// </summary>
    public record DynamicReportForecastDataSample : DynamicReportDataSample
    {
        /// <summary>
        /// The formatted string value of the <see cref="DynamicReportDataSample.Value"/>
        /// </summary>
        public string? StringValue { get; init; }
    }

    private record DynamicReportDataSamplesQuery(EntityHierarchyNode entityNode, string timeSeriesName);
}
