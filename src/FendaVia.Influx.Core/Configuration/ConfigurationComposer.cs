/*
 * Keeps three registration lists: attached entity types, entity composers and attached settings.
 * Each register call adds items that are not already present. Each lookup returns the
 * registrations whose type is the queried type or one of its base types or interfaces. One lock
 * guards all three lists, and lookups return array copies, so callers never iterate the live
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Configuration;

/// <summary>
/// Records what modules compose onto the entity types: attached entity types, composer methods run when an entity is
/// saved, and attached settings. A registration made for a type applies to the types deriving from it.
/// </summary>
public class ConfigurationComposer : IConfigurationComposer
{
    /// <summary>
    /// One lock serves all three lists, for reads and writes alike.
    /// </summary>
    private readonly object sync = new object();
    private readonly List<AttachedEntityRegistration> attachedTypes = new List<AttachedEntityRegistration>();
    private readonly List<EntityComposerConfiguration> composers = new List<EntityComposerConfiguration>();
    private readonly List<AttachedSettingRegistration> attachedSettings = new List<AttachedSettingRegistration>();

    public void RegisterAttachedTypes(IEnumerable<AttachedEntityRegistration> attachedTypes)
    {
        Add(this.attachedTypes, attachedTypes, (a, b) => a.EntityType == b.EntityType && a.AttachedType == b.AttachedType);
    }

    public Type[] GetAttachedTypes(Type entityType)
    {
        lock (sync)
        {
            // Distinct merges the same attached type registered on several ancestors. For example,
            // if type A is attached to both a base class B and its subclass D, GetAttachedTypes(D)
            // returns A once.
            return attachedTypes.Where(r => Applies(r.EntityType, entityType)).Select(r => r.AttachedType).Distinct().ToArray();
        }
    }

    public void RegisterEntityComposer(IEnumerable<EntityComposerConfiguration> composers)
    {
        Add(this.composers, composers, (a, b) => a.EntityType == b.EntityType && a.Method == b.Method);
    }

    public EntityComposerConfiguration[] GetEntityComposers(Type entityType)
    {
        lock (sync)
        {
            // Results come back in registration order, base-type and derived-type registrations
            // mixed.
            return composers.Where(r => Applies(r.EntityType, entityType)).ToArray();
        }
    }

    public void RegisterAttachedSettings(IEnumerable<AttachedSettingRegistration> attachedTypes)
    {
        Add(attachedSettings, attachedTypes, (a, b) => a.EntityType == b.EntityType && a.AttachedType == b.AttachedType);
    }

    public AttachedSettingRegistration[] GetAttachedSettings(Type entityType)
    {
        lock (sync)
        {
            return attachedSettings.Where(r => Applies(r.EntityType, entityType)).ToArray();
        }
    }

    private static bool Applies(Type registeredType, Type entityType)
    {
        // A null registered type or a null queried type matches nothing.
        return registeredType != null && entityType != null && registeredType.IsAssignableFrom(entityType);
    }

    /// <summary>
    /// A null sequence and null items are ignored. An item equal to one already stored is dropped
    /// and the first stays. Because accepted items join the target immediately, duplicates inside
    /// the same batch are dropped too.
    /// </summary>
    private void Add<T>(List<T> target, IEnumerable<T> items, Func<T, T, bool> same)
        where T : class
    {
        if (items == null)
        {
            return;
        }

        lock (sync)
        {
            foreach (var item in items.Where(i => i != null))
            {
                if (!target.Any(existing => same(existing, item)))
                {
                    target.Add(item);
                }
            }
        }
    }
}
