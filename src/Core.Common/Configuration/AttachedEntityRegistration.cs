using System;

namespace FendaVia.Influx
{
    /// <summary>
    /// Represents a registration for an <see cref="AttachedEntity"/>.
    /// </summary>
    public sealed class AttachedEntityRegistration
    {
        /// <summary>
        /// Initializes a new <see cref="AttachedEntityRegistration"/>.
        /// </summary>
        /// <param name="entityType">The <see cref="Type"/> of the entity that then can have attached entities.</param>
        /// <param name="attachedType">The <see cref="Type"/> of the attached entity.</param>
        public AttachedEntityRegistration(Type entityType, Type attachedType)
        {
            // Neither type is checked here; a null or unrelated pair is stored as given, and only
            // the private setters keep it fixed after construction.
            EntityType = entityType;
            AttachedType = attachedType;
        }

        /// <summary>
        /// The <see cref="Type"/> of the entity that then can have attached entities.
        /// </summary>
        public Type EntityType { get; private set; }

        /// <summary>
        /// The <see cref="Type"/> of the attached entity.
        /// </summary>
        public Type AttachedType { get; private set; }
    }
}
