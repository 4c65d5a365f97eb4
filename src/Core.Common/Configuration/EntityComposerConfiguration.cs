using Lordetro.Em2s.Configuration.Services;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System;

namespace FendaVia.Influx;

/// <summary>
/// Provides a mechanism that the simulator can use to add new configuration entities and attached entities to
/// implementation versions of base entities that are managed by the core. This means you can add extra information
/// to assets, layers, etc., that are intrinsic to the configuration tables but that are relevant to specific implementations.
/// </summary>
public class EntityComposerConfiguration
{
    /// <summary>
    /// Pairs an entity type with the composer callback run for it; the callback gets the entity and
    /// the save-changes context. Neither argument is validated.
    /// </summary>
    public EntityComposerConfiguration(Type entityType, Action<IEntityBase, IInfluxEntitySaveChangesContext> method)
    {
        EntityType = entityType;
        Method = method;
    }

    public Type EntityType { get; private set; }

    public Action<IEntityBase, IInfluxEntitySaveChangesContext> Method { get; private set; }
}
