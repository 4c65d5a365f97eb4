// Stand-in for the Em2s platform's view of a configuration version's entities, given to version
// validation and auto-configuration.
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>The entities of a configuration version, found by type and identifier.</summary>
    public partial class VersionEntityStore : ReadOnlyCollection<EntityBase>
    {
        public VersionEntityStore(IEnumerable<EntityBase> entities)
            : base((entities ?? Enumerable.Empty<EntityBase>()).Where(e => e != null).ToList())
        {
        }

        public IReadOnlyList<T> GetAll<T>() => this.OfType<T>().ToList();

        public IReadOnlyList<EntityBase> GetAll(Type type)
        {
            ValidationHelper.IsNotNull(type);
            return this.Where(type.IsInstanceOfType).ToList();
        }

        public IReadOnlyList<T> GetEntities<T>() => GetAll<T>();

        public EntityBase GetEntity(Guid id) => this.FirstOrDefault(e => e.Id == id);

        public T GetEntity<T>(Guid id) where T : class => GetEntity(id) as T;

        public T Get<T>(Guid id) where T : class => GetEntity(id) as T;
    }
}
