/*
 * Sets each attached scalar time series' parent to its owner entity, but only where the parent is
 * missing or is a different entity, and reports each changed time series to the context.
 */
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx
{
  public sealed class AttachedTimeseriesAutoConfigurator : IConfigurationVersionAutoConfigurator
  {
    public void Configure(IAutoConfigurationVersionContext context)
    {
      ValidationHelper.IsNotNull(context);

      var attachedTimeSeries = context.Entities.OfType<AttachedScalarTimeSeriesMapping>().Where(x =>
        x.TimeSeries != null && x.OwnerEntity != null &&
        (x.TimeSeries.Parent == null || x.TimeSeries.Parent != x.OwnerEntity));

      // Entries without a time series or owner entity never reach this loop, so the dereferences
      // below need no null checks.
      foreach (var timeSeries in attachedTimeSeries)
      {
        timeSeries.TimeSeries.Parent = timeSeries.OwnerEntity;
        context.UpdateEntity(timeSeries.TimeSeries);
      }
    }
  }
}
