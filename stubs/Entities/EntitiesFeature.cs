// Stand-in for the Em2s platform's entities feature: entity templating (the properties reports show
// for an entity type) and the hierarchy templating query service (finds the series a report names).
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;
using Lordetro.Em2s.Application.Entities.Templating;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Application.Entities
{
    /// <summary>What a module configures in the entities feature.</summary>
    public partial class EntitiesFeatureOptions
    {
        private readonly Dictionary<Type, EntityTemplate> templates = new Dictionary<Type, EntityTemplate>();

        public IReadOnlyCollection<EntityTemplate> Templates => templates.Values;

        /// <summary>The template of an entity type (created on first use).</summary>
        public EntityTemplate GetOrAddTemplate(Type entityType)
        {
            if (!templates.TryGetValue(entityType, out EntityTemplate template))
            {
                template = new EntityTemplate(entityType);
                templates.Add(entityType, template);
            }
            return template;
        }

        /// <summary>The templated properties of an entity: those of its type's template and of its base types' templates.</summary>
        public IReadOnlyDictionary<string, object> GetTemplateProperties(object entity)
        {
            ValidationHelper.IsNotNull(entity);
            var values = new Dictionary<string, object>();
            foreach (EntityTemplate template in templates.Values.Where(t => t.EntityType.IsInstanceOfType(entity)))
            {
                foreach (KeyValuePair<string, Func<object, object>> property in template.Properties)
                {
                    values[property.Key] = property.Value(entity);
                }
            }
            return values;
        }
    }

    /// <summary>The properties reports can show for the entities of a type.</summary>
    public sealed partial class EntityTemplate
    {
        private readonly Dictionary<string, Func<object, object>> properties = new Dictionary<string, Func<object, object>>();

        public EntityTemplate(Type entityType)
        {
            EntityType = entityType;
        }

        public Type EntityType { get; }

        public IReadOnlyDictionary<string, Func<object, object>> Properties => properties;

        internal void SetProperty(string name, Func<object, object> value) => properties[name] = value;
    }

    public static class Em2sFeaturesExtensions
    {
        /// <summary>Configures the entities feature.</summary>
        public static Em2sFeatures Entities(this Em2sFeatures features, Action<EntitiesFeatureOptions> configure)
        {
            ValidationHelper.IsNotNull(features);
            var descriptor = features.Services.FirstOrDefault(d => d.ServiceType == typeof(EntitiesFeatureOptions) && d.ImplementationInstance != null);
            var options = (EntitiesFeatureOptions)descriptor?.ImplementationInstance;
            if (options == null)
            {
                options = new EntitiesFeatureOptions();
                features.Services.AddSingleton(options);
            }
            configure?.Invoke(options);
            features.Services.TryAddSingleton<IHierarchyTemplatingQueryService, HierarchyTemplatingQueryService>();
            return features;
        }
    }
}

namespace Lordetro.Em2s.Application.Entities.Templating
{
    /// <summary>Declares the templated properties of an entity type.</summary>
    public sealed partial class EntityTemplateBuilder<TEntity>
    {
        private readonly EntityTemplate template;

        public EntityTemplateBuilder(EntityTemplate template)
        {
            this.template = template;
        }

        public EntityTemplateBuilder<TEntity> WithProperty(string name, Func<TEntity, object> value)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(name);
            ValidationHelper.IsNotNull(value);
            template.SetProperty(name, entity => value((TEntity)entity));
            return this;
        }
    }

    public static class Em2sFeaturesEntitiesTemplatingExtensions
    {
        public static EntitiesFeatureOptions ConfigureTemplating<TEntity>(this EntitiesFeatureOptions options, Action<EntityTemplateBuilder<TEntity>> configure)
        {
            ValidationHelper.IsNotNull(options);
            configure?.Invoke(new EntityTemplateBuilder<TEntity>(options.GetOrAddTemplate(typeof(TEntity))));
            return options;
        }
    }

    /// <summary>Finds the data of the entities a (templated) report names.</summary>
    public partial interface IHierarchyTemplatingQueryService
    {
        /// <summary>The data source of the entity's scalar series with that name (its property, attached tag or child series name); null when none.</summary>
        Task<ScalarDataSource> GetScalarDataSourceAsync(EntityHierarchyNode entityNode, string timeSeriesName);
    }

    public partial class HierarchyTemplatingQueryService : IHierarchyTemplatingQueryService
    {
        private readonly IEntityStore entityStore;

        public HierarchyTemplatingQueryService(IEntityStore entityStore)
        {
            this.entityStore = entityStore;
        }

        public Task<ScalarDataSource> GetScalarDataSourceAsync(EntityHierarchyNode entityNode, string timeSeriesName)
        {
            ValidationHelper.IsNotNull(entityNode);
            EntityBase entity = entityNode.Entity;
            if (entity == null || string.IsNullOrEmpty(timeSeriesName))
            {
                return Task.FromResult<ScalarDataSource>(null);
            }
            ScalarTimeSeries series = FindSeries(entity, timeSeriesName);
            return Task.FromResult<ScalarDataSource>(series == null ? null : new ScalarTimeSeriesDataSource(series));
        }

        private ScalarTimeSeries FindSeries(EntityBase entity, string name)
        {
            var property = entity.GetType().GetProperty(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            if (property != null && property.GetIndexParameters().Length == 0 && property.GetValue(entity) is ScalarTimeSeries fromProperty)
            {
                return fromProperty;
            }
            AttachedScalarTimeSeriesMapping mapping = entityStore.OfType<AttachedScalarTimeSeriesMapping>()
                .FirstOrDefault(m => m.OwnerEntityId == entity.Id && m.Tag == name);
            if (mapping?.TimeSeries != null)
            {
                return mapping.TimeSeries;
            }
            return entityStore.OfType<ScalarTimeSeries>().FirstOrDefault(s => (s.ParentId == entity.Id || s.EmbeddingOwner == entity) && s.Name == name);
        }
    }
}
