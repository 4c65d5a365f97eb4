/*
 * Builds an instant indicator report data source for each report request, passing it the request
 * parameters and the service provider kept since construction. The source is made at once, so the
 * returned task is already complete and the cancellation token is never read.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lordetro.Em2s.Application.Reporting.Dynamic;

namespace FendaVia.Influx.Reporting;

internal class
  SpatialGeometryDynamicReportInstantIndicatorDataSourceFactory : IDynamicReportDataSourceFactory
{
  private readonly IServiceProvider serviceProvider;

  /// <summary>Initializes a new instance of the <see cref="SpatialGeometryDynamicReportInstantIndicatorDataSourceFactory" /> class.</summary>
  /// <param name="serviceProvider">The service provider.</param>
  public SpatialGeometryDynamicReportInstantIndicatorDataSourceFactory(
    IServiceProvider serviceProvider)
  {
    this.serviceProvider = serviceProvider;
  }

  public Task<object> CreateAsync(DynamicReportGenerationParameters parameters,
    CancellationToken cancellationToken = default) =>
    Task.FromResult<object>(new SpatialGeometryDynamicReportInstantIndicatorDataSource(parameters, serviceProvider));
}
