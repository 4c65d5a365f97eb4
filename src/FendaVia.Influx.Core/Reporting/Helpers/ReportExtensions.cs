/*
 * Treats a report as invalid when its generator is not a time-series generator or any grouped
 * series is an empty placeholder.
 */
using FendaVia.Em2s.Reporting;
using FendaVia.Em2s.Reporting.TimeSeries;

namespace FendaVia.Influx.Reporting;

public static class ReportExtensions
{
  public static bool IsInvalid(this Report report)
  {
    if (report.Generator is TimeSeriesReportGenerator reportGenerator)
    {
      return reportGenerator.Groups.SelectMany(e => e.TimeSeries).Any(ts => ts.IsEmpty());
    }

    return true;
  }
}
