/*
 * Bundles the entity store and service provider for simulation initialization. It also indexes
 * every attached entity mapping by its owner's id once, so later lookups per entity are dictionary
 * reads.
 */
using FendaVia.Em2s;
using IServiceProvider = System.IServiceProvider;
using FendaVia.Em2s.Execution;

namespace FendaVia.Influx;

public class SimulationInitializationContext
{

    private readonly Dictionary<Guid, AttachedEntityMapping[]> entityMappingsPerOwner;
    public SimulationInitializationContext(IEntityStore entityStore, IServiceProvider serviceProvider)
    {
        EntityStore = entityStore;
        ServiceProvider = serviceProvider;
        // Mappings with no owner are left out of the index, so they are never returned by
        // GetAttachedEntityMappings.
        entityMappingsPerOwner = entityStore.GetEntities<AttachedEntityMapping>()
                                                 .Where(mapping => mapping.OwnerEntity is not null)
                                                 .GroupBy(mapping => mapping.OwnerEntity!)
                                                 .ToDictionary(owner => owner.Key.Id, entities => entities.ToArray());
    }

    public IEntityStore EntityStore { get; }

    public IServiceProvider ServiceProvider { get; }
    
    public AttachedEntityMapping[] GetAttachedEntityMappings(EntityBase entity)
    {
        if (entityMappingsPerOwner.TryGetValue(entity.Id, out var attachedEntityMappings))
        {
            return attachedEntityMappings;
        }

        // An entity with no mappings gets an empty array rather than null, so callers can iterate
        // the result directly.
        return [];
    }
}
