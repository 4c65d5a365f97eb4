using FendaVia.Influx.Events;
using Lordetro.Em2s.Application.Reporting.Dynamic;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.Reporting.DynamicReport;

/// <summary>
/// <see cref="IDynamicReportDataSourceFactory"/> for <see cref="EventType"/> dynamic report entity data sources
/// </summary>
[ExcludeFromCodeCoverage]
public class EventsDynamicReportDataSourceFactory : IDynamicReportDataSourceFactory
{
    /// <summary>
    /// This is the FendaVia.Em2s service provider, not System.IServiceProvider. The full name keeps
    /// the two apart.
    /// </summary>
    private readonly FendaVia.Em2s.IServiceProvider serviceProvider;

    /// <summary>
    /// Creates a new <see cref="EventsDynamicReportDataSourceFactory"/>
    /// </summary>
    public EventsDynamicReportDataSourceFactory(FendaVia.Em2s.IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    /// <inheritdoc/>
    public Task<object> CreateAsync(DynamicReportGenerationParameters parameters, CancellationToken cancellationToken = default)
    {
        // Nothing is awaited. The data source is built at once and returned in a completed task,
        // and the cancellation token is not used.
        return Task.FromResult((object)new EventsDynamicReportDataSource(serviceProvider, parameters));
    }
}
