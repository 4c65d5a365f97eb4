/*
 * Static validation helpers that entity configuration checks call to append localized
 * ObjectValidationError entries. Each check finds the caller's reference or collection values
 * among the entity's own properties by reflection, matching on the property value, so the error
 * can name the property, using its LocalizableDisplayName when that is set and not blank, else the
 * property name. Overloads without an errors argument create a fresh collection, delegate to the
 * other overload and return it. A separate helper tests that a string holds only characters 32 to
 * 125 and is applied to entity names.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace FendaVia.Influx
{
    public static class InfluxConfigurationHelper
    {
        public static ICollection<ObjectValidationError> CheckEntityReferenceIsNotNull(object? entity, params IEntityReference[] references)
        {
            var errors = new Collection<ObjectValidationError>();
            CheckEntityReferenceIsNotNull(entity, errors, references);
            return errors;
        }

        public static void CheckEntityReferenceIsNotNull(object? entity, ICollection<ObjectValidationError> errors, params IEntityReference[] references)
        {
            // Reflection runs only when at least one passed reference has a null Id; entity is
            // dereferenced here, so it must be non-null in that case despite the nullable
            // parameter.
            if(references.Count(r => r.Id == null) > 0)
            {
                foreach(var p in ReflectionTools.GetProperties(entity!.GetType())
                    .Where(p => ReflectionTools.IsReference(p.PropertyType))
                    .Select(p => new { Property = p, EntityReference = (IEntityReference)p.GetValue(entity)}).ToList()
                    .Where(p => references.Contains(p.EntityReference) == true).ToList())
                {
                    if(p.EntityReference.Id is null)
                    {
                        string propertyDisplayName = p.Property.Name;
                        LocalizableDisplayNameAttribute localizableDisplayNameAttribute = p.Property.GetCustomAttribute<LocalizableDisplayNameAttribute>(false);
                        if (localizableDisplayNameAttribute != null && !string.IsNullOrWhiteSpace(localizableDisplayNameAttribute.LocalizableDisplayName))
                        {
                            propertyDisplayName = (string)localizableDisplayNameAttribute.LocalizableDisplayName;
                        }
                        string errorMessage = StringHelper.FormatCurrentCulture(Influx.Configuration.ConfigurationResources.EntityReferenceIsRequired, propertyDisplayName);
                        errors.Add(new ObjectValidationError(ObjectValidationErrorType.InvalidValue, errorMessage));
                    }
                }
            }
        }

        /// <summary>
        /// Check if one of the references is not null
        /// </summary>
        public static void CheckIfOneEntityReferenceIsNotNull(object entity, ICollection<ObjectValidationError> errors, params IEntityReference[] references)
        {
            // Errors only when every passed reference has a null Id; with references A (Id null)
            // and B (Id set) the count is 1 and nothing is added. With no references passed the
            // count is also 0, so an error is added with an empty name list.
            if (references.Count(r => r.Id != null) == 0)
            {
                var propertiesWithReferenceAttribute = ReflectionTools.GetProperties(entity.GetType())
                    .Where(p => ReflectionTools.IsReference(p.PropertyType))
                    .Select(p => new { Property = p, EntityReference = (IEntityReference)p.GetValue(entity) }).ToList()
                    .Where(p => references.Contains(p.EntityReference)).ToList();

                List<string> propertiesName = new List<string>();
                foreach (var p in propertiesWithReferenceAttribute)
                {
                    string propertyDisplayName = p.Property.Name;
                    LocalizableDisplayNameAttribute localizableDisplayNameAttribute = p.Property.GetCustomAttribute<LocalizableDisplayNameAttribute>(false);
                    if (localizableDisplayNameAttribute != null && !string.IsNullOrWhiteSpace(localizableDisplayNameAttribute.LocalizableDisplayName))
                    {
                        propertyDisplayName = (string)localizableDisplayNameAttribute.LocalizableDisplayName;
                    }

                    propertiesName.Add(propertyDisplayName);
                }

                // One combined error lists all matched display names joined by a comma and space,
                // for example properties shown as A and B give "A, B".
                string errorMessage = StringHelper.FormatCurrentCulture(Influx.Configuration.ConfigurationResources.AtLeastOneOfReferenceMustBeConfigured, string.Join(", ", propertiesName));
                errors.Add(new ObjectValidationError(ObjectValidationErrorType.InvalidValue, errorMessage));
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only strings count as valid without a character check, so a
        /// string of only tabs passes even though tab is below 32.
        /// </summary>
        public static bool IsStandardASCIIString(string value)
        {
            if(!string.IsNullOrWhiteSpace(value))
            {
                foreach (char c in value)
                {
                    // Any char outside 32 to 125 fails, so control characters, '~' (126), DEL and
                    // every non-ASCII char are rejected; "a~b" returns false at '~'.
                    if (c < (char)32 || c>125)
                        return false;
                }
            }

            return true;
        }

        public static void CheckEntityNameContainsStandardASCIIString(EntityBase entity, ICollection<ObjectValidationError> errors)
        {
            // Adds one error with a fixed message that names no property.
            if(!InfluxConfigurationHelper.IsStandardASCIIString(entity.Name))
            {
                errors.Add(new ObjectValidationError(ObjectValidationErrorType.InvalidValue, Influx.Configuration.ConfigurationResources.EntityNameContainsInvalidCharacters));
            }
        }

        public static ICollection<ObjectValidationError> CheckCollectionIsNotEmpty(object entity, params IEnumerable<IEntityReference>[] references)
        {
            var errors = new Collection<ObjectValidationError>();
            CheckCollectionIsNotEmpty(entity, errors, references);
            return errors;
        }

        public static void CheckCollectionIsNotEmpty(object entity, ICollection<ObjectValidationError> errors, params IEnumerable<IEntityReference>[] references)
        {
            // Snapshots every entity-collection property with its current value so the passed
            // collections can be mapped back to properties; == on the interface type compares
            // references, not contents.
            var propertiesWithReferenceAttribute = ReflectionTools.GetProperties(entity.GetType())
            .Where(p => ReflectionTools.IsEntityCollection(p.PropertyType))
            .Select(p => new { Property = p, Instance = (IEnumerable<IEntityReference>)p.GetValue(entity) }).ToList();

            foreach (IEnumerable<IEntityReference> collectionReference in references)
            {
                // Single throws unless the passed collection is the exact instance held by one
                // collection property, so a copy made with ToList, or one instance shared by two
                // properties, fails here even when it is not empty.
                var property = propertiesWithReferenceAttribute.Single(p => p.Instance == collectionReference);

                // Count() enumerates the collection; each empty collection yields its own error
                // naming its property.
                if(collectionReference.Count() == 0)
                {
                    string propertyDisplayName = property.Property.Name;

                    LocalizableDisplayNameAttribute localizableDisplayNameAttribute = property.Property.GetCustomAttribute<LocalizableDisplayNameAttribute>(false);
                    if (localizableDisplayNameAttribute != null && !string.IsNullOrWhiteSpace(localizableDisplayNameAttribute.LocalizableDisplayName))
                    {
                        propertyDisplayName = (string)localizableDisplayNameAttribute.LocalizableDisplayName;
                    }

                    errors.Add(new ObjectValidationError(ObjectValidationErrorType.InvalidValue, StringHelper.FormatCurrentCulture(Influx.Configuration.ConfigurationResources.CollectionReferenceIsEmpty, propertyDisplayName)));
                }
            }
        }

        /// <summary>
        /// Check that one of the collections is not empty
        /// </summary>
        public static ICollection<ObjectValidationError> CheckIfOneCollectionIsNotEmpty(object entity, params IEnumerable<IEntityReference>[] references)
        {
            var errors = new Collection<ObjectValidationError>();
            CheckIfOneCollectionIsNotEmpty(entity, errors, references);
            return errors;
        }

        /// <summary>
        /// Check that one of the collections is not empty
        /// </summary>
        public static void CheckIfOneCollectionIsNotEmpty(object entity, ICollection<ObjectValidationError> errors, params IEnumerable<IEntityReference>[] references)
        {
            var propertiesWithReferenceAttribute = ReflectionTools.GetProperties(entity.GetType())
            .Where(p => ReflectionTools.IsEntityCollection(p.PropertyType))
            .Select(p => new { Property = p, Instance = (IEnumerable<IEntityReference>)p.GetValue(entity) }).ToList();

            // An error is added only when every passed collection is empty, including when none
            // are passed; one non-empty collection is enough to pass.
            if (references.Where(c => c.Count() > 0).ToList().Count == 0)
            {

                List<string> propertiesName = new List<string>();
                foreach (IEnumerable<IEntityReference> collectionReference in references)
                {
                    // The lookup happens only in the failing branch, so the exact-instance
                    // requirement of Single applies only when all collections are empty.
                    var property = propertiesWithReferenceAttribute.Single(p => p.Instance == collectionReference);

                    string propertyDisplayName = property.Property.Name;

                    LocalizableDisplayNameAttribute localizableDisplayNameAttribute = property.Property.GetCustomAttribute<LocalizableDisplayNameAttribute>(false);
                    if (localizableDisplayNameAttribute != null && !string.IsNullOrWhiteSpace(localizableDisplayNameAttribute.LocalizableDisplayName))
                    {
                        propertyDisplayName = (string)localizableDisplayNameAttribute.LocalizableDisplayName;
                    }

                    propertiesName.Add(propertyDisplayName);
                }

                // Uses the same resource message as CheckIfOneEntityReferenceIsNotNull, listing
                // every passed collection's display name.
                string errorMessage = StringHelper.FormatCurrentCulture(Influx.Configuration.ConfigurationResources.AtLeastOneOfReferenceMustBeConfigured, string.Join(", ", propertiesName));
                errors.Add(new ObjectValidationError(ObjectValidationErrorType.InvalidValue, errorMessage));
            }
        }
    }
}
