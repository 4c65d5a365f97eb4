// Stand-in for the Em2s platform's display-name attributes that take their text from a module's resource class.
using System.ComponentModel;
using System.Globalization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Display name of a type, property or field, read from the key <see cref="Name"/> of the resource class
    /// <see cref="ResourceType"/> (its static <c>ResourceManager</c>), in the current UI culture.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public class LocalizableDisplayNameAttribute : DisplayNameAttribute
    {
        public LocalizableDisplayNameAttribute(Type resourceType)
        {
            this.ResourceType = resourceType ?? throw new ArgumentNullException(nameof(resourceType));
        }

        public LocalizableDisplayNameAttribute(Type resourceType, string name)
            : this(resourceType)
        {
            this.Name = name;
        }

        /// <summary>The resource class that holds the text.</summary>
        public Type ResourceType { get; }

        /// <summary>The resource key.</summary>
        public string Name { get; set; }

        /// <summary>The display name in the current UI culture (the key itself when the resource has none).</summary>
        public string LocalizableDisplayName => this.GetDisplayName(CultureInfo.CurrentUICulture);

        public override string DisplayName => this.LocalizableDisplayName;

        public string GetDisplayName(CultureInfo culture)
        {
            return ResourceLookup.GetString(this.ResourceType, this.Name, culture);
        }
    }

    /// <summary>
    /// Display name of an enum member, read from the key <see cref="Name"/> of the resource class
    /// <see cref="ResourceType"/>, in the current UI culture.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class LocalizableEnumMemberDisplayNameAttribute : Attribute
    {
        public LocalizableEnumMemberDisplayNameAttribute(Type resourceType, string name)
        {
            this.ResourceType = resourceType ?? throw new ArgumentNullException(nameof(resourceType));
            this.Name = name;
        }

        public Type ResourceType { get; }

        public string Name { get; }

        public string LocalizableDisplayName => this.GetDisplayName(CultureInfo.CurrentUICulture);

        public string GetDisplayName(CultureInfo culture)
        {
            return ResourceLookup.GetString(this.ResourceType, this.Name, culture);
        }
    }
}
