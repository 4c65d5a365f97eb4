/*
 * Query filter: a null ObservedTimeSeriesId asks for every registered pair.
 */
using System;

namespace FendaVia.Influx.TimeSeries
{
  public class CombinedTimeSeriesQueryContext
  {
    public Guid? ObservedTimeSeriesId { get; internal set; }
  }
}
