// Stand-in for the Em2s platform's configuration versions: the version manager keeps the versions in
// memory and runs the registered auto-configurators on the configuration repository's entities.
using FendaVia.Em2s.Execution;
using Lordetro.Em2s.Application.Configurator;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>Adjusts a configuration version automatically (adds or updates entities).</summary>
    public partial interface IConfigurationVersionAutoConfigurator
    {
        void Configure(IAutoConfigurationVersionContext context);
    }

    /// <summary>What an auto-configurator works on: the entities of the version.</summary>
    public partial interface IAutoConfigurationVersionContext : IServiceProvider
    {
        IReadOnlyCollection<EntityBase> Entities { get; }

        /// <summary>The entities of the version, as a store.</summary>
        VersionEntityStore EntityStore { get; }

        IConfigurationRepository Repository { get; }

        void AddEntity(EntityBase entity);

        void UpdateEntity(EntityBase entity);

        void DeleteEntity(EntityBase entity);
    }

    /// <summary>A version of the configuration.</summary>
    public partial class ConfigurationVersion
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public DateTime CreationTime { get; set; }

        public bool IsCurrent { get; set; }
    }

    public partial interface IConfigurationVersionManager
    {
        /// <summary>The current version, null when none.</summary>
        ConfigurationVersion GetCurrent();

        IReadOnlyList<ConfigurationVersion> GetAll();

        /// <summary>Creates a new version, which becomes the current one.</summary>
        ConfigurationVersion CreateVersion(string name);
    }

    /// <summary>In-memory version manager over the configuration repository.</summary>
    public partial class ConfigurationVersionManager : IConfigurationVersionManager
    {
        private readonly List<ConfigurationVersion> versions = new List<ConfigurationVersion>();
        private readonly ConfigurationRepository repository;
        private readonly Em2sConfiguratorFeatureOptions options;
        private readonly IServiceProvider serviceProvider;

        public ConfigurationVersionManager(ConfigurationRepository repository, Em2sConfiguratorFeatureOptions options, IServiceProvider serviceProvider)
        {
            this.repository = repository;
            this.options = options;
            this.serviceProvider = serviceProvider;
        }

        public ConfigurationVersion GetCurrent()
        {
            lock (versions)
            {
                return versions.LastOrDefault(v => v.IsCurrent);
            }
        }

        public IReadOnlyList<ConfigurationVersion> GetAll()
        {
            lock (versions)
            {
                return versions.ToList();
            }
        }

        public ConfigurationVersion CreateVersion(string name)
        {
            lock (versions)
            {
                versions.ForEach(v => v.IsCurrent = false);
                var version = new ConfigurationVersion
                {
                    Id = versions.Count == 0 ? 1 : versions.Max(v => v.Id) + 1,
                    Name = name,
                    CreationTime = DateTime.UtcNow,
                    IsCurrent = true,
                };
                versions.Add(version);
                return version;
            }
        }

        /// <summary>Runs the registered auto-configurators on the repository's entities, in registration order;
        /// returns the types of the auto-configurators that failed, with their exception.</summary>
        public IReadOnlyList<KeyValuePair<Type, Exception>> RunAutoConfigurators()
        {
            var failures = new List<KeyValuePair<Type, Exception>>();
            var context = new AutoConfigurationVersionContext(repository, serviceProvider);
            foreach (Type type in options.AutoConfigurators)
            {
                try
                {
                    var configurator = (IConfigurationVersionAutoConfigurator)CreateInstance(type);
                    configurator.Configure(context);
                }
                catch (Exception exception)
                {
                    failures.Add(new KeyValuePair<Type, Exception>(type, exception));
                }
            }
            return failures;
        }

        private object CreateInstance(Type type)
        {
            if (serviceProvider is ServiceProviderAdapter adapter)
            {
                return Microsoft.Extensions.DependencyInjection.ActivatorUtilities.CreateInstance(adapter.Inner, type);
            }
            return Activator.CreateInstance(type);
        }
    }

    /// <summary>The context auto-configurators run in: adds and updates go to the repository.</summary>
    public partial class AutoConfigurationVersionContext : IAutoConfigurationVersionContext
    {
        private readonly IServiceProvider serviceProvider;

        public AutoConfigurationVersionContext(IConfigurationRepository repository, IServiceProvider serviceProvider)
        {
            Repository = repository;
            this.serviceProvider = serviceProvider;
        }

        public IConfigurationRepository Repository { get; }

        public IReadOnlyCollection<EntityBase> Entities => Repository.GetAll();

        public VersionEntityStore EntityStore => new VersionEntityStore(Repository.GetAll());

        public void AddEntity(EntityBase entity) => Repository.Add(entity);

        public void UpdateEntity(EntityBase entity) => Repository.Update(entity);

        public void DeleteEntity(EntityBase entity) => Repository.Delete(entity);

        public object TryGetService(Type serviceType)
        {
            if (serviceType.IsInstanceOfType(Repository))
            {
                return Repository;
            }
            return serviceProvider?.TryGetService(serviceType);
        }
    }
}
