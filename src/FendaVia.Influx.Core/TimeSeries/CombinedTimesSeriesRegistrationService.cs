/*
 * Keeps an in-memory map from each observed series id to its observed and modeled pair, and
 * answers queries against that map. Register ignores null input and a series paired with itself.
 * It keeps the first pair registered for an observed id and silently ignores later ones.
 */
using System;
using System.Collections.Generic;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
  public class CombinedTimesSeriesRegistrationService : ICombinedTimesSeriesRegistrationService
  {
    private readonly Dictionary<Guid, CombinedTimeSeries<double>> combinedTimeSeries = new Dictionary<Guid, CombinedTimeSeries<double>>();

    public void Register(ScalarTimeSeries observedTimeSeries, ScalarTimeSeries modeledTimeSeries)
    {
      if (observedTimeSeries == null || modeledTimeSeries == null)
        return;

      // The comparison is by Id, so two distinct objects that share an id are rejected as well.
      if (observedTimeSeries.Id == modeledTimeSeries.Id)
        return;

      var combinedTimeSeries = new CombinedTimeSeries<double>(observedTimeSeries, modeledTimeSeries);

      if (!this.combinedTimeSeries.ContainsKey(observedTimeSeries.Id))
      {
        this.combinedTimeSeries.Add(observedTimeSeries.Id, combinedTimeSeries);
      }
    }

    public IReadOnlyCollection<CombinedTimeSeries<double>> GetCombinedTimeSeries(CombinedTimeSeriesQueryContext context)
    {
      if (!context.ObservedTimeSeriesId.HasValue)
      {
        // Without an id, every stored pair is returned.
        return this.combinedTimeSeries.Values.AsReadOnlyCollection();
      }

      CombinedTimeSeries<double> combinedTimeSeries = null;

      if (this.combinedTimeSeries.ContainsKey(context.ObservedTimeSeriesId.Value))
      {
        combinedTimeSeries = this.combinedTimeSeries[context.ObservedTimeSeriesId.Value];
      }

      // An unknown id yields an empty collection, never null; a known id yields a single-entry
      // collection.
      return combinedTimeSeries == null 
        ? new List<CombinedTimeSeries<double>>().AsReadOnlyCollection() 
        : new List<CombinedTimeSeries<double>> { combinedTimeSeries }.AsReadOnlyCollection();
    }
  }
}
