/*
 * Shortcuts over the registration service's context query. With no id, every registered pair is
 * returned; with an id, at most the first matching pair is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.TimeSeries
{
  public static class CombinedTimesSeriesRegisterServiceExtensions
  {
    public static IReadOnlyCollection<CombinedTimeSeries<double>> GetCombinedTimeSeries(
      this ICombinedTimesSeriesRegistrationService registerService)
    {
      var context = new CombinedTimeSeriesQueryContext();
      return registerService.GetCombinedTimeSeries(context);
    }

    public static CombinedTimeSeries<double> GetCombinedTimeSeries(
      this ICombinedTimesSeriesRegistrationService registerService, Guid observedTimeSeriesId)
    {
      var context = new CombinedTimeSeriesQueryContext { ObservedTimeSeriesId = observedTimeSeriesId };
      var combinedTimeSeries = registerService.GetCombinedTimeSeries(context);
      // Yields null when the service returns nothing for the id.
      return combinedTimeSeries.FirstOrDefault();
    }
  }
}
