// Stand-in for the Em2s platform's reference checks used in entity validation, and the lookup of an
// entity's attached property.
using System.Reflection;

namespace FendaVia.Em2s.Configuration
{
    public static partial class ObjectReferenceValidationExtensions
    {
        /// <summary>One error per given reference of the object that points at no entity, naming the property that holds it.</summary>
        public static ICollection<ObjectValidationError> CheckEntityReferenceIsNotNull(this object entity, params IEntityReference[] references)
        {
            ValidationHelper.IsNotNull(entity);
            var errors = new List<ObjectValidationError>();
            foreach (IEntityReference reference in (references ?? Array.Empty<IEntityReference>()).Where(r => r == null || !r.Id.HasValue))
            {
                string name = reference == null ? null : FindPropertyName(entity, reference);
                errors.Add(new ObjectValidationError(ObjectValidationErrorType.PropertyValueNull, $"{name ?? "A reference"} is required.", entity));
            }
            return errors;
        }

        private static string FindPropertyName(object entity, IEntityReference reference)
        {
            PropertyInfo property = ReflectionTools.GetProperties(entity.GetType())
                .FirstOrDefault(p => p.PropertyType.IsReference() && ReferenceEquals(p.GetValue(entity), reference));
            if (property == null)
            {
                return null;
            }
            return AttributeHelper.GetDisplayName(property);
        }
    }
}

namespace FendaVia.Em2s
{
    public static partial class EntityAttachedPropertyExtensions
    {
        /// <summary>The entity's attached property of type T; null when it has none.</summary>
        public static T AttachedProperty<T>(this EntityBase entity)
            where T : AttachedProperty
        {
            ValidationHelper.IsNotNull(entity);
            return entity.AttachedProperties.OfType<T>().FirstOrDefault();
        }
    }
}
