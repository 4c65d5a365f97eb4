using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.AutoConfigurators;

/// <summary>
/// External model auto configurator
/// This implementation allow to add a default ExternalModelFileFormat to ExternalModel.
/// </summary>
internal class ExternalModelAutoConfigurator : IConfigurationVersionAutoConfigurator
{
    /// <summary>
    /// Configures the specified configuration version set.
    /// This allows to add a default ExternalModelFileFormat to ExternalModel.
    /// </summary>
    /// <param name="context">The context.</param>
    public void Configure(IAutoConfigurationVersionContext context)
    {
        ValidationHelper.IsNotNull(context);

        // Materialized so that entities are updated outside the filtering enumeration.
        var externalModelsWithNoExternalModelFileFormat = context.Entities.OfType<ExternalModel>().Where(x => x.ExternalModelFileFormat == null).ToList();
        foreach (var externalModel in externalModelsWithNoExternalModelFileFormat)
        {
            // A default format is set only when none exists; an existing format is kept.
            externalModel.ExternalModelFileFormat = new ExternalModelFileFormat();
            context.UpdateEntity(externalModel);
        }
    }
}
