/*
 * Lookups available while saving entities: the configuration repository, a singleton entity, all
 * entities of a type, children by parent Guid, services, and an Em2s StandardQuantity per
 * StandardQuantities value.
 */
using FendaVia.Em2s;
namespace FendaVia.Influx
{
    public interface IInfluxEntitySaveChangesContext
    {
        Em2s.Configuration.IConfigurationRepository Repository { get; }

        T GetSingletonEntity<T>() where T : EntityBase;

        T[] GetEntities<T>() where T : EntityBase;

        T[] GetChildren<T>(Guid parentId) where T : EntityBase;

        Em2s.IServiceProvider ServiceProvider { get; }

        Em2s.StandardQuantity GetStandardQuantity(StandardQuantities standardQuantity);
    }
}
