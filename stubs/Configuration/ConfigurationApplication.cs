// Stand-in for the Em2s platform's configuration application: the services of the configurator side
// (repository of the current version, model metadata, version manager), its configuration files
// (DataContract serialisation of the entities) and the start-up sequence that loads them.
using System.Runtime.Serialization;
using System.Xml;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Configuration.Options;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>The configuration application, as a service provider.</summary>
    public partial interface IConfigurationApplication : IServiceProvider
    {
    }

    /// <summary>Criteria on configuration versions (all given parts must match).</summary>
    public partial class ConfigurationVersionCriteria
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public bool? IsCurrent { get; set; }

        public bool IsMatch(ConfigurationVersion version)
        {
            return version != null
                && (!Id.HasValue || version.Id == Id.Value)
                && (Name == null || version.Name == Name)
                && (!IsCurrent.HasValue || version.IsCurrent == IsCurrent.Value);
        }
    }

    public partial interface IConfigurationRepositoriesFactory
    {
        /// <summary>The repository of the current configuration version.</summary>
        IConfigurationRepository CreateConfigurationRepositoryFromCurrentVersion();
    }

    public partial interface IConfigurationRepository
    {
        /// <summary>Saves the changes (runs the entities' saving hooks) and returns what validation found.</summary>
        IReadOnlyList<ObjectValidationError> SaveChanges();
    }

    public partial class ConfigurationRepository
    {
        public IConfigurationRepository CreateConfigurationRepositoryFromCurrentVersion() => this;

        IReadOnlyList<ObjectValidationError> IConfigurationRepository.SaveChanges() => SaveChanges();
    }
}

namespace FendaVia.Em2s.Configuration.App
{
    /// <summary>The configuration application over the host's services.</summary>
    public partial class ConfigurationApplication : IConfigurationApplication
    {
        private readonly System.IServiceProvider services;

        public ConfigurationApplication(System.IServiceProvider services)
        {
            this.services = services;
        }

        public object TryGetService(Type serviceType)
        {
            if (serviceType.IsInstanceOfType(this))
            {
                return this;
            }
            return services.GetService(serviceType);
        }
    }
}

namespace FendaVia.Em2s.Configuration.Options
{
    /// <summary>Where a configuration file is and which entity types it may hold.</summary>
    public partial class ConfigurationFileOptions
    {
        public string FilePath { get; set; }

        /// <summary>The entity and object types of the file (the registered types of the model).</summary>
        public List<Type> KnownTypes { get; set; } = new List<Type>();
    }

    /// <summary>Reads and writes a configuration file: the list of entities, serialised with DataContractSerializer.</summary>
    public static partial class ConfigurationFile
    {
        /// <summary>The types a serializer of the model's entities must know: the registered, closed, non-interface types.</summary>
        public static IReadOnlyList<Type> GetKnownTypes(IModelMetadata model)
        {
            ValidationHelper.IsNotNull(model);
            return model.Types.Select(t => t.ClrType)
                .Where(t => !t.IsInterface && !t.ContainsGenericParameters && t.IsDefined(typeof(DataContractAttribute), false))
                .Distinct()
                .Where(HasValidDataContract)
                .ToList();
        }

        /// <summary>False for a type whose data contract the serializer rejects (e.g. a base type without [DataContract]);
        /// one such known type would make every read and write fail.</summary>
        public static bool HasValidDataContract(Type type)
        {
            try
            {
                return new XsdDataContractExporter().CanExport(type);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static DataContractSerializer CreateSerializer(IEnumerable<Type> knownTypes)
            => new DataContractSerializer(typeof(List<EntityBase>), knownTypes ?? Enumerable.Empty<Type>());

        public static IReadOnlyList<EntityBase> Load(ConfigurationFileOptions options)
        {
            ValidationHelper.IsNotNull(options);
            ValidationHelper.IsNotNullOrWhiteSpace(options.FilePath);
            using FileStream stream = File.OpenRead(options.FilePath);
            using XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(stream, new XmlDictionaryReaderQuotas { MaxDepth = 256, MaxStringContentLength = int.MaxValue, MaxArrayLength = int.MaxValue });
            return (List<EntityBase>)CreateSerializer(options.KnownTypes).ReadObject(reader) ?? new List<EntityBase>();
        }

        public static void Save(ConfigurationFileOptions options, IEnumerable<EntityBase> entities)
        {
            ValidationHelper.IsNotNull(options);
            ValidationHelper.IsNotNullOrWhiteSpace(options.FilePath);
            ValidationHelper.IsNotNull(entities);
            var settings = new XmlWriterSettings { Indent = true };
            using XmlWriter writer = XmlWriter.Create(options.FilePath, settings);
            CreateSerializer(options.KnownTypes).WriteObject(writer, entities.ToList());
        }
    }
}

namespace FendaVia.Em2s.Configuration.Design
{
    /// <summary>The names the configurator shows for entity types.</summary>
    public static partial class EntityDisplayNames
    {
        /// <summary>The display name attribute's text, else the data contract name, else the type name.</summary>
        public static string GetDisplayName(Type type)
        {
            ValidationHelper.IsNotNull(type);
            var displayName = type.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), true)
                .OfType<System.ComponentModel.DisplayNameAttribute>()
                .Select(a => a.DisplayName)
                .FirstOrDefault(n => !string.IsNullOrWhiteSpace(n));
            if (displayName != null)
            {
                return displayName;
            }
            var contract = (DataContractAttribute)Attribute.GetCustomAttribute(type, typeof(DataContractAttribute), true);
            return !string.IsNullOrWhiteSpace(contract?.Name) ? contract.Name : type.Name;
        }
    }
}

namespace Lordetro.Em2s.Application.Configuration.Abstractions
{
    /// <summary>Loads a configuration and makes it the running one.</summary>
    public partial interface IConfigurationStartup
    {
        /// <summary>Loads the entities into the configuration repository, creates the registered attached series the entities
        /// lack, runs the auto-configurators, saves (entities' saving hooks, validation), then loads the result into the
        /// execution entity store; returns what validation found.</summary>
        IReadOnlyList<ObjectValidationError> Start(IEnumerable<EntityBase> configuration);
    }
}

namespace Lordetro.Em2s.Application.Configuration
{
    using Lordetro.Em2s.Application.Configuration.Abstractions;

    public partial class ConfigurationStartup : IConfigurationStartup
    {
        private readonly ConfigurationRepository repository;
        private readonly ConfigurationVersionManager versionManager;
        private readonly EntityStore entityStore;
        private readonly Lordetro.Em2s.Application.Configurator.Em2sConfiguratorFeatureOptions options;
        private readonly IReadOnlyList<AttachedScalarTimeSeriesRegistration> attachedScalarTimeSeries;

        public ConfigurationStartup(ConfigurationRepository repository, ConfigurationVersionManager versionManager, EntityStore entityStore,
            Lordetro.Em2s.Application.Configurator.Em2sConfiguratorFeatureOptions options = null,
            IEnumerable<AttachedScalarTimeSeriesRegistration> attachedScalarTimeSeries = null)
        {
            this.repository = repository;
            this.versionManager = versionManager;
            this.entityStore = entityStore;
            this.options = options;
            this.attachedScalarTimeSeries = (attachedScalarTimeSeries ?? Enumerable.Empty<AttachedScalarTimeSeriesRegistration>()).ToList();
        }

        /// <summary>The auto-configurators that failed during the last start, with their exception.</summary>
        public IReadOnlyList<KeyValuePair<Type, Exception>> AutoConfiguratorFailures { get; private set; } = Array.Empty<KeyValuePair<Type, Exception>>();

        public IReadOnlyList<ObjectValidationError> Start(IEnumerable<EntityBase> configuration)
        {
            ValidationHelper.IsNotNull(configuration);
            List<EntityBase> entities = configuration.ToList();
            AddMissingSingletons(entities);
            AttachRegisteredProperties(entities);
            repository.Load(entities);
            repository.CreateAttachedScalarTimeSeries(attachedScalarTimeSeries);
            ConfigurationVersion version = versionManager.GetCurrent() ?? versionManager.CreateVersion("Initial");
            AutoConfiguratorFailures = versionManager.RunAutoConfigurators();
            AttachRegisteredProperties(repository.GetAll());
            IReadOnlyList<ObjectValidationError> errors = repository.SaveChanges();
            entityStore.Simulation.VersionId = version.Id;
            entityStore.Load(repository.GetAll());
            repository.Saved = ApplySavedChanges;
            return errors;
        }

        /// <summary>The running version follows the later saves of its configuration: the deleted entities leave the
        /// execution entity store, the entities it lacks are added to it.</summary>
        private void ApplySavedChanges(IReadOnlyList<EntityBase> deleted)
        {
            foreach (EntityBase entity in deleted)
            {
                entityStore.RemoveEntity(entity);
            }
            entityStore.AddEntities(repository.GetAll().Where(e => entityStore.GetEntity(e.Id) == null).ToList());
        }

        /// <summary>Adds an instance of each registered singleton entity type the configuration lacks (named after its type's display name).</summary>
        public void AddMissingSingletons(List<EntityBase> entities)
        {
            ValidationHelper.IsNotNull(entities);
            if (options == null)
            {
                return;
            }
            foreach (Type singletonType in options.SingletonEntityTypes.Where(t => !t.IsAbstract))
            {
                if (!entities.Any(singletonType.IsInstanceOfType))
                {
                    var singleton = (EntityBase)Activator.CreateInstance(singletonType, nonPublic: true);
                    singleton.Name ??= FendaVia.Em2s.Configuration.Design.EntityDisplayNames.GetDisplayName(singletonType);
                    entities.Add(singleton);
                }
            }
        }

        /// <summary>Gives each entity an instance of every attached property type registered for its type that it lacks.</summary>
        public void AttachRegisteredProperties(IEnumerable<EntityBase> entities)
        {
            if (options == null)
            {
                return;
            }
            foreach (EntityBase entity in entities.Where(e => e != null))
            {
                foreach (Type propertyType in options.GetAttachedPropertyTypes(entity.GetType()).Where(t => !t.IsAbstract))
                {
                    if (!entity.AttachedProperties.Any(p => p != null && p.GetType() == propertyType))
                    {
                        var property = (AttachedProperty)Activator.CreateInstance(propertyType, nonPublic: true);
                        property.Attach(entity);
                        entity.AttachedProperties.Add(property);
                    }
                }
            }
        }
    }
}

namespace Lordetro.Em2s.Application.Configuration.Services
{
    public static partial class ConfigurationVersionQueries
    {
        /// <summary>The versions that match the criteria.</summary>
        public static ConfigurationVersion[] FindVersions(this IConfigurationVersionManager manager, ConfigurationVersionCriteria criteria)
        {
            ValidationHelper.IsNotNull(manager);
            ValidationHelper.IsNotNull(criteria);
            return manager.GetAll().Where(criteria.IsMatch).ToArray();
        }
    }
}
