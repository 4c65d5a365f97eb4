/*
 * Hooks an entity implements to react when it is saved or deleted in configuration.
 */
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Configuration;

public interface IEntityConfigurationChanges
{
    void OnSave(IEntitySavingContext context);
    void OnDeleteEntity(IConfigurationRepository repository);
}
