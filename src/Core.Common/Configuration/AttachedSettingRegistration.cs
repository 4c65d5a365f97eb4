using System;

namespace FendaVia.Influx
{
    /// <summary>
    /// Represents a registration for an <see cref="AttachedSetting{T}"/> attached to a specific entity type.
    /// </summary>
    public sealed class AttachedSettingRegistration
    {
        /// <summary>
        /// Initializes a new <see cref="AttachedSettingRegistration"/>.
        /// </summary>
        /// <param name="name">The name of the attached entity.</param>
        /// <param name="entityType">The <see cref="Type"/> of the entity that then can have attached entities.</param>
        /// <param name="attachedType">The <see cref="Type"/> of the attached entity.</param>
        public AttachedSettingRegistration(string name, Type entityType, Type attachedType)
        {
            // All three values are stored unchecked, so any of them may be null. Since only this
            // constructor sets the properties, a registration never changes afterwards and one
            // instance can be shared between callers.
            Name = name;
            EntityType = entityType;
            AttachedType = attachedType;
        }

        /// <summary>
        /// The name of the attached entity.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The <see cref="Type"/> of the entity that then can have attached entities.
        /// </summary>
        public Type EntityType { get; private set; }

        /// <summary>
        /// The <see cref="Type"/> of the attached <see cref="AttachedSetting{T}"/> entity.
        /// </summary>
        public Type AttachedType { get; private set; }
    }
}
