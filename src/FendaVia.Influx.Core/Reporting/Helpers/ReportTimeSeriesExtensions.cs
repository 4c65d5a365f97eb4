/*
 * Builds and recognises placeholder report time series whose seven text fields are all empty,
 * returned where a requested series cannot be found.
 */
using FendaVia.Em2s.Reporting.TimeSeries;

namespace FendaVia.Influx.Reporting;

public static class ReportTimeSeriesExtensions
{
  public static bool IsEmpty(this ReportTimeSeries reportTimeSeries)
  {
    return reportTimeSeries.Name == string.Empty &&
           reportTimeSeries.Mnemonic == string.Empty &&
           reportTimeSeries.Path == string.Empty &&
           reportTimeSeries.Quantity == string.Empty &&
           reportTimeSeries.Source == string.Empty &&
           reportTimeSeries.Unit == string.Empty &&
           reportTimeSeries.Description == string.Empty;
  }

  /// <summary>
  /// IsEmpty ignores Entity, so this placeholder still counts as empty even though its entity holds
  /// non-empty text.
  /// </summary>
  public static InfluxReportTimeSeries CreateMissing()
  {
    return new InfluxReportTimeSeries
    {
      Name = string.Empty,
      Description = string.Empty,
      Mnemonic = string.Empty,
      Path = string.Empty,
      Quantity = string.Empty,
      Source = string.Empty,
      Unit = string.Empty,
      Entity = new ReportTimeSeriesEntity(string.Empty, "-", "-", "-")
    };
  }
}
