/*
 * Dynamic report factory that builds a scalar indicator query source for each report generation.
 * The source is bound to the report parameters and the shared service provider, and is returned in
 * an already completed task.
 */
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;
using Lordetro.Em2s.Application.Reporting.Dynamic;

using IServiceProvider = FendaVia.Em2s.IServiceProvider;

namespace FendaVia.Influx.Reporting.DynamicReport;

[ExcludeFromCodeCoverage]
public class ScalarIndicatorDynamicReportDataSourceFactory : IDynamicReportDataSourceFactory
{
    private readonly IServiceProvider serviceProvider;

    public ScalarIndicatorDynamicReportDataSourceFactory(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    public Task<object> CreateAsync(DynamicReportGenerationParameters parameters, CancellationToken cancellationToken = default)
    {
        return Task.FromResult((object)new ScalarIndicatorQueryDataSource(parameters, serviceProvider));
    }
}
