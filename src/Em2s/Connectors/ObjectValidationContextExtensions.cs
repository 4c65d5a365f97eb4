/*
 * Adds validation errors to object validation contexts. The first class turns an exception into an
 * error: it formats the entity id, name and full name with the exception message through
 * ValidationCriticalError in the current UI culture. The second class checks entity references and
 * collections. It uses reflection to find the property whose current value is the very object
 * passed in, then reports the error under that property's LocalizableDisplayName, or under its CLR
 * name when that is missing or blank. Callers must therefore pass the entity's own property
 * values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FendaVia.Influx;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Entities;

namespace FendaVia.Em2s;

public static class IObjectValidationContextExtensions
{
    public static void AddValidationExceptionError(this IObjectValidationContext context, EntityBase entity, Exception exception)
    {
        var message = StringHelper.FormatCurrentUICulture(Em2sExtensionsResources.ValidationCriticalError, entity.Id, entity.Name, entity.GetFullName(), exception.Message);
        context.AddError(message);
    }

    public static void AddValidationExceptionError(this IConfigurationVersionObjectValidationContext context, EntityBase entity, Exception exception)
    {
        var message = StringHelper.FormatCurrentUICulture(Em2sExtensionsResources.ValidationCriticalError, entity.Id, entity.Name, entity.GetFullName(), exception.Message);
        context.AddError(message);
    }

    /// <summary>
    /// Adds only the exception message, with no entity details and no resource formatting.
    /// </summary>
    public static void AddValidationExceptionError(this IConfigurationVersionObjectValidationContext context, Exception exception)
    {
        context.AddError(exception.Message);
    }
}

public static class ObjectValidationContextExtensions
{
    /// <summary>
    /// Does nothing unless some reference has no Id. Reference-typed properties whose value is
    /// among the references (matched with Contains) are then checked, and each one still lacking an
    /// Id adds one error. A reference not held by any property adds no error.
    /// </summary>
    public static void CheckEntityReferenceIsNotNull(this IObjectValidationContext context, object entity, params IEntityReference[] references)
    {
        if (references.Count(r => !r.Id.HasValue) > 0)
        {
            foreach (var p in ReflectionTools.GetProperties(entity.GetType()).Where(p => ReflectionTools.IsReference(p.PropertyType)).Select(p => new { Property = p, EntityReference = (IEntityReference)p.GetValue(entity, null) }).ToList().Where(p => references.Contains(p.EntityReference)).ToList())
            {
                if (p.EntityReference.Id.HasValue)
                {
                    continue;
                }
                var propertyName = p.Property.Name;
                // With inherit set to false, only an attribute declared on this property itself is
                // read. A blank display name falls back to the property name; the other checks
                // below follow the same rule.
                var attr = p.Property.GetCustomAttribute<LocalizableDisplayNameAttribute>(false);
                if (attr is not null && !string.IsNullOrWhiteSpace(attr.LocalizableDisplayName))
                {
                    propertyName = attr.LocalizableDisplayName;
                }
                var message = StringHelper.FormatCurrentCulture(ConfigurationResources.EntityReferenceIsRequired, propertyName);
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, message));
            }
        }
    }

    /// <summary>
    /// Adds exactly one error, only when none of the references has an Id, listing the names of all
    /// matched properties joined by ", ". For example, unset Source and Target give "Source,
    /// Target". With no references passed the count is zero, so the error is added with an empty
    /// list.
    /// </summary>
    public static void CheckIfOneEntityReferenceIsNotNull(this IObjectValidationContext context, object entity, params IEntityReference[] references)
    {
        if (references.Count(r => r.Id.HasValue) == 0)
        {
            var properties = ReflectionTools.GetProperties(entity.GetType()).Where(p => ReflectionTools.IsReference(p.PropertyType)).Select(p => new { Property = p, EntityReference = (IEntityReference)p.GetValue(entity, null) }).ToList().Where(p => references.Contains(p.EntityReference)).ToList();
            var propertyNames = new List<string>();
            foreach (var p in properties)
            {
                var propertyName = p.Property.Name;
                var attr = p.Property.GetCustomAttribute<LocalizableDisplayNameAttribute>(false);
                if (attr is not null && !string.IsNullOrWhiteSpace(attr.LocalizableDisplayName))
                {
                    propertyName = attr.LocalizableDisplayName;
                }
                propertyNames.Add(propertyName);
            }
            var message = StringHelper.FormatCurrentCulture(ConfigurationResources.AtLeastOneOfReferenceMustBeConfigured, string.Join(", ", propertyNames));
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, message));
        }
    }

    /// <summary>
    /// Each passed collection is looked up with Single, comparing by reference with ==, before its
    /// emptiness is tested. A collection held by no property, or by several, therefore throws
    /// InvalidOperationException even when it has items. An empty matched collection adds one error
    /// naming its property.
    /// </summary>
    public static void CheckCollectionIsNotEmpty(this IObjectValidationContext context, object entity, params IEnumerable<IEntityReference>[] references)
    {
        var properties = ReflectionTools.GetProperties(entity.GetType()).Where(p => ReflectionTools.IsEntityCollection(p.PropertyType)).Select(p => new { Property = p, EntityReference = (IEnumerable<IEntityReference>)p.GetValue(entity, null) }).ToList();

        foreach (var collectionReference in references)
        {
            var collectionProperty = properties.Single(p => p.EntityReference == collectionReference);

            if (collectionReference.Count() == 0)
            {
                var propertyName = collectionProperty.Property.Name;
                var attr = collectionProperty.Property.GetCustomAttribute<LocalizableDisplayNameAttribute>(false);
                if (attr is not null && !string.IsNullOrWhiteSpace(attr.LocalizableDisplayName))
                {
                    propertyName = attr.LocalizableDisplayName;
                }
                var message = StringHelper.FormatCurrentCulture(ConfigurationResources.CollectionReferenceIsEmpty, propertyName);
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, message));
            }
        }
    }

    public static void CheckEntityNameContainsStandardASCIIString(this IObjectValidationContext context, EntityBase entity)
    {
        // Adds the fixed EntityNameContainsInvalidCharacters error when
        // InfluxConfigurationHelper.IsStandardASCIIString rejects the entity name.
        if (!InfluxConfigurationHelper.IsStandardASCIIString(entity.Name))
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, ConfigurationResources.EntityNameContainsInvalidCharacters));
        }
    }
}
