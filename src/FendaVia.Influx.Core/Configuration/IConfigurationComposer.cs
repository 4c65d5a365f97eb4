using System;
using System.Collections.Generic;

namespace FendaVia.Influx.Configuration;


public interface IConfigurationComposer
{
    /// <summary>
    /// Each Register method feeds the matching Get method, which looks up by entity type.
    /// </summary>
    void RegisterAttachedTypes(IEnumerable<AttachedEntityRegistration> attachedTypes);
    /// <summary>
    /// Return all attached entity types for the given 'target' entity type
    /// </summary>
    Type[] GetAttachedTypes(Type entityType);
    /// <summary>
    /// Composers and attached settings follow the same register-then-query pattern.
    /// </summary>
    void RegisterEntityComposer(IEnumerable<EntityComposerConfiguration> composers);
    EntityComposerConfiguration[] GetEntityComposers(Type entityType);
    void RegisterAttachedSettings(IEnumerable<AttachedSettingRegistration> attachedTypes);
    AttachedSettingRegistration[] GetAttachedSettings(Type entityType);
}
