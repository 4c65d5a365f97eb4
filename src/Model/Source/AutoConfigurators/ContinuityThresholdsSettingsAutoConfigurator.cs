using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.AutoConfigurators;

/// <summary>
/// Continuity Thresholds Settings auto configurator class.
/// This implementation imports the Continuity Thresholds Settings class.
/// </summary>
internal class ContinuityThresholdsSettingsAutoConfigurator : IConfigurationVersionAutoConfigurator
{
    /// <summary>
    /// Configures the specified configuration version set.
    /// </summary>
    /// <param name="context">The context.</param>
    public void Configure(IAutoConfigurationVersionContext context)
    {
        // If an entity matches more than one of these types, the later pass finds the setting
        // already attached and skips it.
        var flowMeters = context.Entities.OfType<FlowMeter>();
        var drainages = context.Entities.OfType<CollectionSystem>();
        var collectionSewageSystems = context.Entities.OfType<CollectionSewageSystem>();

        RegisterContinuityThresholdSettings(context, flowMeters);
        RegisterContinuityThresholdSettings(context, drainages);
        RegisterContinuityThresholdSettings(context, collectionSewageSystems);
    }

    /// <summary>
    /// Registers the continuity threshold settings.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="entities">The entities.</param>
    private void RegisterContinuityThresholdSettings(IAutoConfigurationVersionContext context, IEnumerable<InfluxEntity> entities)
    {
        foreach (var entity in entities)
        {
            // Exact type check: a subclass of ContinuityThresholdsSettings does not count, and an
            // entry with a null Setting is ignored.
            if (!entity.AttachedSettings.Any(s => s.Setting?.GetType() == typeof(ContinuityThresholdsSettings)))
            {
                // Added disabled, so the entity's behaviour is unchanged until someone enables it.
                entity.AttachedSettings.Add(new AttachedSetting
                {
                    Name = SystemResourcesUI.ContinuityThresholdsSettings,
                    Enable = false,
                    Setting = new ContinuityThresholdsSettings { Name = SystemResourcesUI.ContinuityThresholdsSettings }
                });
                // Only entities that received a setting are updated.
                context.UpdateEntity(entity);
            }
        }
    }
}
