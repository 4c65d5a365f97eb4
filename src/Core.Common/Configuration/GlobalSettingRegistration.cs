using System;

namespace FendaVia.Influx
{
    /// <summary>
    /// Represents a registration for an <see cref="AttachedSetting{T}"/> attached to a specific entity type.
    /// </summary>
    public sealed class GlobalSettingRegistration
    {
        /// <summary>
        /// Initializes a new <see cref="GlobalSettingRegistration"/>.
        /// </summary>
        /// <param name="name">The name of the attached entity.</param>
        /// <param name="attachedType">The <see cref="Type"/> of the attached entity.</param>
        public GlobalSettingRegistration(string name, Type attachedType)
        {
            // Unlike AttachedSettingRegistration there is no entity type, so the setting is
            // identified by name alone. Values are stored unchecked.
            Name = name;
            AttachedType = attachedType;
        }

        /// <summary>
        /// The name of the attached entity.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The <see cref="Type"/> of the attached <see cref="AttachedSetting{T}"/> entity.
        /// </summary>
        public Type AttachedType { get; private set; }
    }
}
