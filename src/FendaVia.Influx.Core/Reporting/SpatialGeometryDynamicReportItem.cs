using System;

namespace FendaVia.Influx.Reporting;

/// <summary>
/// One area of a spatial geometry report: its geometry (GeoJSON) and the value aggregated over the report period.
/// </summary>
public sealed record SpatialGeometryDynamicReportItem
{
  public Guid Id { get; init; }

  public string Name { get; init; }

  /// <summary>Gets the area's polygon, as GeoJSON.</summary>
  public string Geometry { get; init; }

  public double? Value { get; init; }
}
