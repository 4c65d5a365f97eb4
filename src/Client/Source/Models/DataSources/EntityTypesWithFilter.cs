/*
 * Filters entities by per-type rules. Each rule names an entity type, by short or full CLR name,
 * and carries either a reflected property filter or an extended static parameter filter with the
 * accepted values. An entity passes when no rule names its type, or when any rule naming it
 * matches, so rules for the same type are OR-ed. Match is the shared check behind both static
 * entry points and picks Filter over FilterExtendedProperty when both are set.
 */
using System.Globalization;
using System.Reflection;
using FendaVia.Em2s;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Client.DataSources;

public class EntityTypeFilterValue
{
    public EntityTypeFilterValue()
    {
        PropertyValues = [];
    }

    public string PropertyName { get; set; }
    public IList<string> PropertyValues { get; set; }
}

public class EntityTypesWithFilter
{
    public string Type { get; set; }
    public EntityTypeFilterValue Filter { get; set; }
    public EntityTypeFilterValue FilterExtendedProperty { get; set; }

    /// <summary>
    /// Filters the specified entities using a specific filter for each entity type
    /// </summary>
    /// <param name="entities">The entities.</param>
    /// <param name="filters">The filters for the entity types.</param>
    /// <returns>The entities that match the filters</returns>
    public static IEnumerable<InfluxEntity> FilterUsingEntityTypeProperties(IEnumerable<InfluxEntity> entities, List<EntityTypesWithFilter> filters)
    {
        ValidationHelper.IsNotNull(entities);
        ValidationHelper.AllItemsAreNotNull(entities);
        ValidationHelper.IsNotNull(filters);
        ValidationHelper.AllItemsAreNotNull(filters);

        // Because this is an iterator, the validation above runs only when enumeration starts, not
        // at the call.
        foreach (var entity in entities)
        {
            var entityType = entity.GetType();
            // Comparing against both Name and FullName lets a rule use either the short or the
            // namespace-qualified type name.
            var entityFilters = filters.Where(f => f.Type == entityType.Name || f.Type == entityType.FullName);
            // Example: two rules for the same type accepting "X" and "Y"; an entity whose property
            // is "Y" fails the first rule, passes the second and is yielded.
            if (!entityFilters.Any() || entityFilters.Any(f => f.Match(entity)))
            {
                yield return entity;
            }
        }
    }

    public static bool IsEntityMatchingFilters(InfluxEntity entity, EntityTypesWithFilter[] filters)
    {
        ValidationHelper.IsNotNull(entity);
        ValidationHelper.IsNotNull(filters);
        ValidationHelper.AllItemsAreNotNull(filters);

        var entityType = entity.GetType();
        var entityFilters = filters.Where(f => f.Type == entityType.Name || f.Type == entityType.FullName);
        return !entityFilters.Any() || entityFilters.Any(f => f.Match(entity));
    }

    public string GetValue(EntityBase entity)
    {
        // Only Filter is consulted here, never FilterExtendedProperty; the result is null when the
        // property is absent or its value is null.
        var property = ReflectionHelper.GetProperties(entity.GetType()).FirstOrDefault(p => p.Name == Filter.PropertyName);
        var value = property?.GetValue(entity);
        return value?.ToString();
    }

    internal bool Match(InfluxEntity entity)
    {
        ValidationHelper.IsNotNull(entity);

        // A rule with neither filter set gets an empty name here and so never matches.
        var propertyName = GetPropertyName();
        if (string.IsNullOrWhiteSpace(propertyName))
        {
            return false;
        }

        if (Filter != null)
        {
            return MatchProperty(entity, propertyName);
        }

        if (FilterExtendedProperty != null)
        {
            return MatchExtendedProperty(entity, propertyName);
        }

        return true;
    }

    private string GetPropertyName()
    {
        if (Filter != null)
        {
            return Filter.PropertyName;
        }

        if (FilterExtendedProperty != null)
        {
            return FilterExtendedProperty.PropertyName;
        }

        return string.Empty;
    }

    private bool MatchExtendedProperty(EntityBase entity, string propertyName)
    {
        // Entities without an ExtendedStaticParameters attachment never match an extended-property
        // rule.
        var param = entity.AttachedProperty<ExtendedStaticParameters>();
        if (param == null)
        {
            return false;
        }

        var paramValue = param.Parameters.FirstOrDefault(param => param.Name == propertyName);
        if (paramValue == null)
        {
            return false;
        }

        // Plain string equality, so the comparison is case-sensitive.
        return FilterExtendedProperty.PropertyValues.Contains(paramValue.Value);
    }

    private bool MatchProperty(InfluxEntity entity, string propertyName)
    {
        var entityType = entity.GetType();

        // SingleOrDefault throws if more than one property carries the name.
        var property = ReflectionHelper.GetProperties(entityType).SingleOrDefault(p => p.Name == propertyName);
        if (property == null)
        {
            return false;
        }

        var entityPropertyValue = property.GetValue(entity);
        var propertyType = property.PropertyType;

        if (entityPropertyValue == null)
        {
            return false;
        }

        // Enums compare by their ToString text, so filter values must be member names such as
        // "Active", not numbers.
        if (propertyType.IsEnum || propertyType == typeof(string))
        {
            if (!Filter.PropertyValues.SelectNonNull(v => v).Any(v => v == entityPropertyValue.ToString()))
            {
                return false;
            }
        }
        else if (propertyType == typeof(int) || propertyType == typeof(int?))
        {
            // int.Parse uses the current culture and throws on a non-numeric filter value.
            if (!Filter.PropertyValues.SelectNonNull(int.Parse).Any(v => v == (int)entityPropertyValue))
            {
                return false;
            }
        }
        else if (propertyType == typeof(double) || propertyType == typeof(double?))
        {
            // Values are parsed with the invariant culture, so "2.5" matches 2.5 on any machine;
            // equality is exact.
            if (!Filter.PropertyValues.SelectNonNull(v => double.Parse(v, CultureInfo.InvariantCulture)).Any(v => v == (double)entityPropertyValue))
            {
                return false;
            }
        }
        else
        {
            // Any other property type, such as bool or DateTime, never matches.
            return false;
        }

        return true;
    }
}
