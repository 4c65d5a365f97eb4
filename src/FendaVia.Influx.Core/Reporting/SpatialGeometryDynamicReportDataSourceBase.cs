using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Spatial.GeoJson;
using Lordetro.Em2s.Application.Reporting.Dynamic;

namespace FendaVia.Influx.Reporting;

/// <summary>
/// Base of the dynamic report data sources that map a value on the geographic areas under the report's entity: for
/// each area, the value of a source (an indicator, a time series of the area...) aggregated over the report period.
/// The report chooses the source and the aggregation, then gets the areas:
/// <c>Source("Rain").Aggregation("Sum").Get()</c>.
/// </summary>
public abstract record SpatialGeometryDynamicReportDataSourceBase
{
  protected readonly DynamicReportGenerationParameters parameters;

  protected readonly IServiceProvider serviceProvider;

  protected SpatialGeometryDynamicReportDataSourceBase(DynamicReportGenerationParameters parameters, IServiceProvider serviceProvider)
  {
    this.parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
    this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
  }

  /// <summary>Gets or sets the name of the source whose values are mapped.</summary>
  public string SourceNameValue { get; set; }

  /// <summary>Gets or sets how the values of the period are aggregated (the mean by default).</summary>
  public AggregationFunction AggregationFunctionValue { get; set; } = AggregationFunction.Avg;

  public SpatialGeometryDynamicReportDataSourceBase Source(string sourceName)
  {
    SourceNameValue = sourceName;
    return this;
  }

  /// <summary>Chooses the aggregation by its name (Sum, Min, Max, Avg, WeightedMean, LastValue, Integral...).</summary>
  public SpatialGeometryDynamicReportDataSourceBase Aggregation(string aggregationFunction)
  {
    AggregationFunctionValue = Enum.Parse<AggregationFunction>(aggregationFunction, ignoreCase: true);
    return this;
  }

  /// <summary>
  /// Gets the geographic areas under the report's entity (those the user may see) with their aggregated value.
  /// </summary>
  public IEnumerable<SpatialGeometryDynamicReportItem> Get()
  {
    if (string.IsNullOrWhiteSpace(SourceNameValue))
    {
      throw new InvalidOperationException("No source is chosen: call Source(name) first.");
    }

    var hierarchyService = serviceProvider.GetRequiredService<IHierarchyService>();
    var areas = hierarchyService.GetDescendantsUsingDefaultHierarchyAndRightsFilter<IGeographicArea>(parameters.EntityNode.Id)
                ?? (IReadOnlyList<IGeographicArea>)Array.Empty<IGeographicArea>();

    return areas.OfType<InfluxEntity>()
      .Select(area => new SpatialGeometryDynamicReportItem
      {
        Id = area.Id,
        Name = area.Name,
        Geometry = ((IGeographicArea)area).Polygon is { } polygon ? GeoJsonSerializer.Serialize(polygon) : null,
        Value = GetUniqueAggregatedValue(SourceNameValue, area, parameters.Period.StartTime, parameters.Period.EndTime)
      })
      .ToList();
  }

  /// <summary>Gets the value of the source for the area, aggregated over the period.</summary>
  protected abstract double? GetUniqueAggregatedValue(string sourceName, InfluxEntity area, DateTime startTime, DateTime endTime);
}
