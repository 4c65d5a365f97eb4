// Stand-in for the Em2s platform's configurator feature: what a module registers in OnInitialize
// (entity and object types, singletons, attached properties, auto-configurators, form and tree builders)
// is recorded in Em2sConfiguratorFeatureOptions, handed to the model metadata and to the services.
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Metadata;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Configuration.Services.ConfigurationTree;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Application.Configurator
{
    /// <summary>Decides, when the configurator converts stored entity nodes, which entities are saved again.</summary>
    public partial interface IEntityNodeConverterBehavior
    {
        bool MustResave(EntityBase entity);
    }

    /// <summary>Saves every entity again after a conversion.</summary>
    public partial class ResaveAllEntityNodeConverterBehavior : IEntityNodeConverterBehavior
    {
        public bool MustResave(EntityBase entity) => true;
    }

    /// <summary>An attached property type registered for an entity type.</summary>
    public sealed class AttachedPropertyRegistration
    {
        public AttachedPropertyRegistration(Type entityType, Type propertyType)
        {
            EntityType = entityType;
            PropertyType = propertyType;
        }

        public Type EntityType { get; }

        public Type PropertyType { get; }
    }

    /// <summary>What a module registers with the configurator.</summary>
    public partial class Em2sConfiguratorFeatureOptions
    {
        private readonly List<Type> objectTypes = new List<Type>();
        private readonly List<Type> singletonEntityTypes = new List<Type>();
        private readonly List<AttachedPropertyRegistration> attachedProperties = new List<AttachedPropertyRegistration>();
        private readonly List<Type> autoConfigurators = new List<Type>();
        private readonly List<Type> entityNodeConverterBehaviors = new List<Type>();
        private readonly List<Type> formMetadataBuilders = new List<Type>();
        private readonly List<Type> treeBuilders = new List<Type>();

        public IReadOnlyList<Type> ObjectTypes => objectTypes;

        public IReadOnlyList<Type> SingletonEntityTypes => singletonEntityTypes;

        public IReadOnlyList<AttachedPropertyRegistration> AttachedProperties => attachedProperties;

        public IReadOnlyList<Type> AutoConfigurators => autoConfigurators;

        public IReadOnlyList<Type> EntityNodeConverterBehaviors => entityNodeConverterBehaviors;

        public IReadOnlyList<Type> FormMetadataBuilders => formMetadataBuilders;

        public IReadOnlyList<Type> TreeBuilders => treeBuilders;

        /// <summary>Registers an entity or object type (stored in the configuration).</summary>
        public void RegisterObject<T>() => RegisterObject(typeof(T));

        public void RegisterObject(Type type)
        {
            ValidationHelper.IsNotNull(type);
            AddOnce(objectTypes, type);
        }

        /// <summary>Registers an entity type of which the configuration holds exactly one instance.</summary>
        public void RegisterSingletonEntity<T>() where T : EntityBase
        {
            RegisterObject<T>();
            AddOnce(singletonEntityTypes, typeof(T));
        }

        /// <summary>Attaches a property type to an entity type (and the types deriving from it).</summary>
        public void RegisterAttachedProperty<TEntity, TProperty>()
            where TProperty : AttachedProperty
            => RegisterAttachedProperty<TProperty>(typeof(TEntity));

        public void RegisterAttachedProperty<TProperty>(Type entityType)
            where TProperty : AttachedProperty
        {
            ValidationHelper.IsNotNull(entityType);
            RegisterObject<TProperty>();
            if (!attachedProperties.Any(r => r.EntityType == entityType && r.PropertyType == typeof(TProperty)))
            {
                attachedProperties.Add(new AttachedPropertyRegistration(entityType, typeof(TProperty)));
            }
        }

        /// <summary>The attached property types registered for an entity type.</summary>
        public IEnumerable<Type> GetAttachedPropertyTypes(Type entityType)
            => attachedProperties.Where(r => r.EntityType.IsAssignableFrom(entityType)).Select(r => r.PropertyType).Distinct();

        public void RegisterAutoConfigurator<T>() where T : IConfigurationVersionAutoConfigurator
            => AddOnce(autoConfigurators, typeof(T));

        /// <summary>Registers an auto-configurator to run before those at and after the index.</summary>
        public void InsertAutoConfigurator(int index, Type type)
        {
            if (!autoConfigurators.Contains(type))
            {
                autoConfigurators.Insert(Math.Min(index, autoConfigurators.Count), type);
            }
        }

        public void RegisterEntityNodeConverterBehavior<T>() where T : IEntityNodeConverterBehavior
            => AddOnce(entityNodeConverterBehaviors, typeof(T));

        public void RegisterConfiguratorFormMetadataBuilder<T>() where T : IFormMetadataBuilder
            => AddOnce(formMetadataBuilders, typeof(T));

        public void RegisterConfiguratorTreeBuilder<T>() where T : IConfigurationTreeServiceBuilder
            => AddOnce(treeBuilders, typeof(T));

        private static void AddOnce(List<Type> list, Type type)
        {
            if (!list.Contains(type))
            {
                list.Add(type);
            }
        }
    }

    public static class ConfiguratorServiceCollectionExtensions
    {
        /// <summary>Registers the configurator's and the entity model's services (once): options, model metadata,
        /// entity store, configuration repository, version manager, form metadata and tree services.</summary>
        public static IServiceCollection AddEm2sConfigurator(this IServiceCollection services)
        {
            Em2sConfiguratorFeatureOptions options = GetOrAddOptions(services);
            services.TryAddSingleton(sp =>
            {
                var metadata = new ModelMetadata(options.ObjectTypes);
                foreach (AttachedPropertyRegistration registration in options.AttachedProperties)
                {
                    metadata.Register(registration.PropertyType);
                }
                return metadata;
            });
            services.TryAddSingleton<IModelMetadata>(sp => sp.GetRequiredService<ModelMetadata>());
            services.TryAddSingleton<EntityStore>(sp => new EntityStore(sp));
            services.TryAddSingleton<IEntityStore>(sp => sp.GetRequiredService<EntityStore>());
            services.TryAddSingleton<ConfigurationRepository>(sp => new ConfigurationRepository(new ServiceProviderAdapter(sp)));
            services.TryAddSingleton<IConfigurationRepository>(sp => sp.GetRequiredService<ConfigurationRepository>());
            services.TryAddSingleton<IEntityRepository>(sp => sp.GetRequiredService<ConfigurationRepository>());
            services.TryAddSingleton<ExecutionApplication>(sp => new ExecutionApplication(sp.GetRequiredService<IEntityStore>(), sp.GetRequiredService<IModelMetadata>()));
            services.TryAddSingleton<IExecutionApplication>(sp => sp.GetRequiredService<ExecutionApplication>());
            services.TryAddSingleton<IExecutionRepository>(sp => sp.GetRequiredService<IEntityStore>().ExecutionRepository);
            services.TryAddSingleton<ISimulationManager>(sp => new SimulationManager(sp.GetRequiredService<IEntityStore>()));
            services.TryAddSingleton<IConfigurationRepositoriesFactory>(sp => sp.GetRequiredService<ConfigurationRepository>());
            services.TryAddSingleton<ConfigurationVersionManager>(sp => new ConfigurationVersionManager(
                sp.GetRequiredService<ConfigurationRepository>(), options, new ServiceProviderAdapter(sp)));
            services.TryAddSingleton<IConfigurationVersionManager>(sp => sp.GetRequiredService<ConfigurationVersionManager>());
            services.TryAddSingleton<FendaVia.Em2s.Configuration.App.ConfigurationApplication>(sp => new FendaVia.Em2s.Configuration.App.ConfigurationApplication(sp));
            services.TryAddSingleton<IConfigurationApplication>(sp => sp.GetRequiredService<FendaVia.Em2s.Configuration.App.ConfigurationApplication>());
            services.TryAddSingleton<Lordetro.Em2s.Application.Configuration.ConfigurationStartup>(sp => new Lordetro.Em2s.Application.Configuration.ConfigurationStartup(
                sp.GetRequiredService<ConfigurationRepository>(), sp.GetRequiredService<ConfigurationVersionManager>(), sp.GetRequiredService<EntityStore>(), options,
                sp.GetServices<AttachedScalarTimeSeriesRegistration>()));
            services.TryAddSingleton<Lordetro.Em2s.Application.Configuration.Abstractions.IConfigurationStartup>(sp => sp.GetRequiredService<Lordetro.Em2s.Application.Configuration.ConfigurationStartup>());
            services.TryAddSingleton<IFormMetadataService>(sp => FormMetadataService.Build(options.FormMetadataBuilders.Select(t => (IFormMetadataBuilder)ActivatorUtilities.CreateInstance(sp, t))));
            services.TryAddSingleton<IConfigurationTreeService>(sp => ConfigurationTreeService.Build(options.TreeBuilders.Select(t => (IConfigurationTreeServiceBuilder)ActivatorUtilities.CreateInstance(sp, t))));
            return services;
        }

        /// <summary>The configurator options of the service collection (added on first use).</summary>
        public static Em2sConfiguratorFeatureOptions GetOrAddOptions(IServiceCollection services)
        {
            var descriptor = services.FirstOrDefault(d => d.ServiceType == typeof(Em2sConfiguratorFeatureOptions) && d.ImplementationInstance != null);
            if (descriptor != null)
            {
                return (Em2sConfiguratorFeatureOptions)descriptor.ImplementationInstance;
            }
            var options = new Em2sConfiguratorFeatureOptions();
            services.AddSingleton(options);
            return options;
        }
    }
}

namespace FendaVia.Em2s.Runtime
{
    using Lordetro.Em2s.Application.Configurator;

    public static class Em2sFeaturesConfiguratorExtensions
    {
        /// <summary>Configures the configurator feature: the module registers its entities, auto-configurators,
        /// form and tree builders.</summary>
        public static Em2sFeatures Configurator(this Em2sFeatures features, Action<Em2sConfiguratorFeatureOptions> configure)
        {
            ValidationHelper.IsNotNull(features);
            Em2sConfiguratorFeatureOptions options = ConfiguratorServiceCollectionExtensions.GetOrAddOptions(features.Services);
            configure?.Invoke(options);
            features.Services.AddEm2sConfigurator();
            return features;
        }
    }
}
