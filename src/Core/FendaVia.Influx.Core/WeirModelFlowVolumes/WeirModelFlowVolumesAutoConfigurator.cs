/*
 * For each weir with model flow series, creates the hourly or daily volume series that are
 * missing, naming them from resource strings, and reports the weir to the context.
 */
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx
{
  public sealed class WeirModelFlowVolumesAutoConfigurator : IConfigurationVersionAutoConfigurator
  {
    public void Configure(IAutoConfigurationVersionContext context)
    {
      ValidationHelper.IsNotNull(context);

      // Only weirs missing at least one volume series are selected, and the list is materialized
      // before any entity is updated.
      foreach (var item in context.Entities.OfType<Weir>()
        .Where(x => x.ModelFlowEmbeddedTimeSeries != null &&
                    (x.ModelFlowEmbeddedTimeSeries.DailyVolumeTimeSeries == null ||
                    x.ModelFlowEmbeddedTimeSeries.HourlyVolumeTimeSeries == null)).ToList())
      {
        var modelFlow = item.ModelFlowEmbeddedTimeSeries;

        // Existing series are kept; a new one is named as the volume resource followed by the
        // model flow resource in parentheses.
        if (modelFlow.HourlyVolumeTimeSeries == null)
          modelFlow.HourlyVolumeTimeSeries = new ScalarTimeSeries { Name = $"{EntitiesResources.HourlyVolume} ({EntitiesResources.ModelFlow})" };

        // This refers to the same embedded object as modelFlow.
        var timeSeries = item.ModelFlowEmbeddedTimeSeries;

        if (timeSeries.DailyVolumeTimeSeries == null)
          timeSeries.DailyVolumeTimeSeries = new ScalarTimeSeries()
            { Name = $"{EntitiesResources.DailyVolume} ({EntitiesResources.ModelFlow})" };

        context.UpdateEntity(item);
      }
    }
  }
}
