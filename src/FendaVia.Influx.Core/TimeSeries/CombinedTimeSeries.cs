/*
 * Pairs an observed series with its model series. Name and Quantity come from the observed series
 * when present, otherwise from the model series, and are null if both are absent. GetParent uses
 * the same preference and returns the chosen series' Parent or, when that is null, its root if
 * that root is an EntityBase.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
  [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
  public class CombinedTimeSeries<TValue>
  {
    public CombinedTimeSeries(
      TimeSeriesBase<TValue> timeSeries,
      TimeSeriesBase<TValue> modelTimeSeries)
    {
      TimeSeries = timeSeries;
      ModelTimeSeries = modelTimeSeries;
    }

    public TimeSeriesBase<TValue> TimeSeries { get; }

    public TimeSeriesBase<TValue> ModelTimeSeries { get; }

    public string Name => TimeSeries == null ? ModelTimeSeries?.Name : TimeSeries.Name;

    public Quantity Quantity => TimeSeries == null ? ModelTimeSeries?.Quantity : TimeSeries.Quantity;
  }

  public static class CombinedTimeSeriesExtensions
  {
    public static EntityBase GetParent<TValue>(this CombinedTimeSeries<TValue> combinedTimeSeries)
    {
      if (combinedTimeSeries.TimeSeries != null)
      {
        // Since `as` binds before `??`, the root is consulted only when Parent is null.
        return combinedTimeSeries.TimeSeries.Parent ?? combinedTimeSeries.TimeSeries.GetRoot() as EntityBase;
      }

      if (combinedTimeSeries.ModelTimeSeries != null)
      {
        return combinedTimeSeries.ModelTimeSeries.Parent ?? combinedTimeSeries.ModelTimeSeries.GetRoot() as EntityBase;
      }

      return null;
    }
  }
}
