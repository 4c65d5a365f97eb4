// Stand-in for the Em2s platform's lookup of localised texts in a module's resource classes.
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Finds the text of a resource key through the static <c>ResourceManager</c> property of a resource class
    /// (a strongly typed resource class, public or internal).
    /// </summary>
    internal static class ResourceLookup
    {
        private const BindingFlags StaticMembers = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly Dictionary<Type, ResourceManager> Managers = new Dictionary<Type, ResourceManager>();

        public static ResourceManager GetResourceManager(Type resourceType)
        {
            if (resourceType is null)
            {
                return null;
            }

            lock (Managers)
            {
                if (!Managers.TryGetValue(resourceType, out var manager))
                {
                    var property = resourceType.GetProperty("ResourceManager", StaticMembers);
                    manager = property?.GetValue(null) as ResourceManager;
                    Managers[resourceType] = manager;
                }

                return manager;
            }
        }

        /// <summary>
        /// Returns the text of <paramref name="resourceName"/> in <paramref name="culture"/>; when the resource class
        /// or the key is unknown, the key itself.
        /// </summary>
        public static string GetString(Type resourceType, string resourceName, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(resourceName))
            {
                return resourceName;
            }

            var manager = GetResourceManager(resourceType);
            string value = null;
            if (manager is not null)
            {
                try
                {
                    value = manager.GetString(resourceName, culture ?? CultureInfo.CurrentUICulture);
                }
                catch (MissingManifestResourceException)
                {
                    value = null;
                }
            }

            if (value is null)
            {
                // A resource class whose manager is missing may still expose the key as a static string property.
                var property = resourceType?.GetProperty(resourceName, StaticMembers);
                if (property is not null && property.PropertyType == typeof(string) && property.GetIndexParameters().Length == 0)
                {
                    try
                    {
                        value = property.GetValue(null) as string;
                    }
                    catch (TargetInvocationException)
                    {
                        value = null;
                    }
                }
            }

            return value ?? resourceName;
        }
    }
}
