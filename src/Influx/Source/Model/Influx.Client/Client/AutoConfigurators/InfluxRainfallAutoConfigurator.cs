using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.AutoConfigurators;

/// <summary>
/// InfluxRainfall auto configurator
/// </summary>
public sealed class InfluxRainfallAutoConfigurator : IConfigurationVersionAutoConfigurator
{
    /// <summary>
    /// Configures the specified configuration version set.
    /// This allows to fill the missing ComputeStep and ResultStep attributes if necessary.
    /// </summary>
    /// <param name="context">The context.</param>
    public void Configure(IAutoConfigurationVersionContext context)
    {
        ValidationHelper.IsNotNull(context);

        // Materialized first so the loop does not enumerate Entities while entities are being
        // updated.
        var influxRainfallModelsWithMissingProperties = context.Entities.OfType<InfluxRainfallModel>().Where(x => x.ComputeStep == TimeSpan.Zero || x.ResultStep == TimeSpan.Zero).ToList();
        foreach (var influxRainfallModel in influxRainfallModelsWithMissingProperties)
        {
            // TimeSpan.Zero counts as unset. Each step is defaulted to five minutes on its own,
            // and a value already set is kept.
            if (influxRainfallModel.ComputeStep == TimeSpan.Zero)
            {
                influxRainfallModel.ComputeStep = TimeSpan.FromMinutes(5);
            }

            if (influxRainfallModel.ResultStep == TimeSpan.Zero)
            {
                influxRainfallModel.ResultStep = TimeSpan.FromMinutes(5);
            }

            // Only models that needed a default are updated.
            context.UpdateEntity(influxRainfallModel);
        }
    }
}
