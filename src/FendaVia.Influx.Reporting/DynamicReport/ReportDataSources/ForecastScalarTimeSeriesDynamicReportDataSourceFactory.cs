using Lordetro.Em2s.Application.Entities.Templating;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.Reporting.Dynamic;
using FendaVia.Em2s.Hierarchies;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.Reporting.DynamicReport;

/// <summary>
/// A <see cref="IDynamicReportDataSourceFactory"/> for <see cref="ForecastScalarTimeSeriesDynamicReportDataSource"/> dynamic report entity data sources
/// </summary>
[ExcludeFromCodeCoverage]
public class ForecastScalarTimeSeriesDynamicReportDataSourceFactory : IDynamicReportDataSourceFactory
{
    /// <summary>
    /// This resolves to System.IServiceProvider. Each data source resolves its ITimeService from
    /// it.
    /// </summary>
    private readonly IServiceProvider serviceProvider;
    private readonly IHierarchyTemplatingQueryService hierarchyQueryService;
    private readonly IHierarchyService hierarchyService;
    private readonly IHierarchyViewFactory hierarchyViewFactory;

    /// <summary>
    /// Creates a new <see cref="ForecastScalarTimeSeriesDynamicReportDataSourceFactory"/>
    /// </summary>
    /// <param name="serviceProvider">The service provider to use when creating timeseries datasources that need services injected</param>
    /// <param name="hierarchyQueryService">The service used to look up the scalar data sources of the hierarchy</param>
    public ForecastScalarTimeSeriesDynamicReportDataSourceFactory(IServiceProvider serviceProvider, IHierarchyTemplatingQueryService hierarchyQueryService, IHierarchyService hierarchyService, IHierarchyViewFactory hierarchyViewFactory)
    {
        // Nothing is null-checked here. The data source constructor checks only the service
        // provider and the parameters.
        this.serviceProvider = serviceProvider;
        this.hierarchyQueryService = hierarchyQueryService;
        this.hierarchyService = hierarchyService;
        this.hierarchyViewFactory = hierarchyViewFactory;
    }

    /// <inheritdoc/>
    public Task<object> CreateAsync(DynamicReportGenerationParameters parameters, CancellationToken cancellationToken = default)
    {
        // A new data source is built for each call, so settings made through its With methods do
        // not carry over to another report. The task is already completed, and the cancellation
        // token is not used.
        return Task.FromResult((object)new ForecastScalarTimeSeriesDynamicReportDataSource(parameters, serviceProvider, hierarchyQueryService, hierarchyService, hierarchyViewFactory));
    }
}
