// Stand-in for the Em2s platform's execution services: entity-store service registration and the
// simulation manager.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace FendaVia.Em2s.Execution
{
    /// <summary>Registers services that live as long as the entity store.</summary>
    public partial interface IEntityStoreServiceRegistration
    {
        void RegisterEntityStoreService<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService;

        void RegisterEntityStoreService(Type serviceType, Type implementationType);

        void RegisterEntityStoreService(Type serviceType, object instance);
    }

    public partial class ExecutionApplicationModuleSetup : IEntityStoreServiceRegistration
    {
        public void RegisterEntityStoreService(Type serviceType, Type implementationType)
        {
            ValidationHelper.IsNotNull(serviceType);
            ValidationHelper.IsNotNull(implementationType);
            Services.TryAdd(ServiceDescriptor.Singleton(implementationType, implementationType));
            Services.AddSingleton(serviceType, sp => sp.GetRequiredService(implementationType));
        }

        public void RegisterEntityStoreService(Type serviceType, object instance)
        {
            ValidationHelper.IsNotNull(serviceType);
            ValidationHelper.IsNotNull(instance);
            Services.AddSingleton(serviceType, instance);
        }
    }

    /// <summary>The simulations of the execution application.</summary>
    public partial interface ISimulationManager
    {
        /// <summary>The default (online) simulation.</summary>
        Simulation GetDefault();

        Simulation Get(int id);

        IReadOnlyList<Simulation> GetAll();
    }

    /// <summary>In-memory simulation manager: the entity store's simulation is the default one.</summary>
    public partial class SimulationManager : ISimulationManager
    {
        private readonly IEntityStore entityStore;
        private readonly List<Simulation> others = new List<Simulation>();

        public SimulationManager(IEntityStore entityStore)
        {
            this.entityStore = entityStore;
        }

        public Simulation GetDefault() => entityStore.Simulation;

        public Simulation Get(int id) => GetAll().FirstOrDefault(s => s.Id == id);

        public IReadOnlyList<Simulation> GetAll()
        {
            lock (others)
            {
                return new[] { entityStore.Simulation }.Concat(others).ToList();
            }
        }

        /// <summary>Adds an offline simulation.</summary>
        public Simulation Add(string name)
        {
            lock (others)
            {
                var simulation = new Simulation
                {
                    Id = GetAll().Max(s => s.Id) + 1,
                    Name = name,
                    VersionId = entityStore.Simulation.VersionId,
                    IsOnline = false,
                };
                others.Add(simulation);
                return simulation;
            }
        }
    }
}
