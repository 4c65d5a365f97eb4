/*
 * Supplies per-area report values from instant indicator readings. For a source name and area it
 * asks the indicator manager for readings between the start and end times, waits for the query to
 * finish, and reports the last reading in the order returned.
 */
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Influx.Indicators;
using Lordetro.Em2s.Application.Reporting.Dynamic;

namespace FendaVia.Influx.Reporting;

public record SpatialGeometryDynamicReportInstantIndicatorDataSource :
  SpatialGeometryDynamicReportDataSourceBase
{

  /// <summary>Initializes a new instance of the <see cref="SpatialGeometryDynamicReportInstantIndicatorDataSource" /> class.</summary>
  /// <param name="parameters">The parameters.</param>
  /// <param name="serviceProvider">The service provider.</param>
  public SpatialGeometryDynamicReportInstantIndicatorDataSource(
    DynamicReportGenerationParameters parameters, IServiceProvider serviceProvider)
    : base(parameters, serviceProvider)
  {
  }

  /// <summary>
  /// Returns this same instance rather than a new one.
  /// </summary>
  public SpatialGeometryDynamicReportInstantIndicatorDataSource Create() => this;

  protected override double? GetUniqueAggregatedValue(string sourceName, InfluxEntity area, DateTime startTime,
    DateTime endTime)
  {
    var data = serviceProvider.GetService<IIndicatorManager>()
      .GetInstantIndicatorDataAsync(sourceName, area.Id, startTime, endTime).GetAwaiter().GetResult().ToList();
    // With no readings in the window the result is null rather than zero, so the area gets no
    // value.
    if (data.Count > 0)
    {
      return data.Last()
        .Value;
    }

    return null;
  }
}
