// Stand-in for the Em2s platform's execution application: its execution manager holds the entity store,
// and it exposes the model metadata.
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s.Execution
{
    /// <summary>Runs the loaded configuration.</summary>
    public partial interface IExecutionManager
    {
        IEntityStore EntityStore { get; }
    }

    /// <summary>The execution application.</summary>
    public partial interface IExecutionApplication
    {
        IExecutionManager ExecutionManager { get; }
    }

    /// <summary>Keeps the execution state of entities (their [ExecutionPersistable] data members).</summary>
    public partial interface IExecutionRepository
    {
        /// <summary>Stores the current execution state of the entities.</summary>
        void Save(IEnumerable<EntityBase> entities);

        /// <summary>Gives the entity back its last saved execution state; false when none was saved.</summary>
        bool Restore(EntityBase entity);
    }

    /// <summary>In-memory execution repository: a snapshot of the execution-persistable members per entity.</summary>
    public partial class ExecutionRepository : IExecutionRepository
    {
        private readonly Dictionary<Guid, Dictionary<System.Reflection.MemberInfo, object>> states = new Dictionary<Guid, Dictionary<System.Reflection.MemberInfo, object>>();

        public void Save(IEnumerable<EntityBase> entities)
        {
            ValidationHelper.IsNotNull(entities);
            lock (states)
            {
                foreach (EntityBase entity in entities.Where(e => e != null))
                {
                    states[entity.Id] = GetExecutionMembers(entity.GetType()).ToDictionary(m => m, m => GetValue(m, entity));
                }
            }
        }

        public bool Restore(EntityBase entity)
        {
            ValidationHelper.IsNotNull(entity);
            lock (states)
            {
                if (!states.TryGetValue(entity.Id, out var state))
                {
                    return false;
                }
                foreach (KeyValuePair<System.Reflection.MemberInfo, object> member in state)
                {
                    SetValue(member.Key, entity, member.Value);
                }
                return true;
            }
        }

        private static IEnumerable<System.Reflection.MemberInfo> GetExecutionMembers(Type type)
        {
            const System.Reflection.BindingFlags Flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (System.Reflection.MemberInfo member in t.GetMembers(Flags))
                {
                    bool writable = member is System.Reflection.FieldInfo || member is System.Reflection.PropertyInfo { CanRead: true, CanWrite: true } p && p.GetIndexParameters().Length == 0;
                    if (writable && member.IsDefined(typeof(ExecutionPersistableAttribute), true))
                    {
                        yield return member;
                    }
                }
            }
        }

        private static object GetValue(System.Reflection.MemberInfo member, object instance)
            => member is System.Reflection.PropertyInfo p ? p.GetValue(instance) : ((System.Reflection.FieldInfo)member).GetValue(instance);

        private static void SetValue(System.Reflection.MemberInfo member, object instance, object value)
        {
            if (member is System.Reflection.PropertyInfo p)
            {
                p.SetValue(instance, value);
            }
            else
            {
                ((System.Reflection.FieldInfo)member).SetValue(instance, value);
            }
        }
    }

    public partial class ExecutionApplication : IExecutionApplication, IExecutionManager, IMetadataApplication
    {
        public ExecutionApplication(IEntityStore entityStore, IModelMetadata model)
        {
            EntityStore = entityStore;
            Model = model;
        }

        public IEntityStore EntityStore { get; }

        public IModelMetadata Model { get; }

        public IExecutionManager ExecutionManager => this;
    }
}
