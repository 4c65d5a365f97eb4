// Stand-in for the Em2s platform's registry of the icons shown for entity and node types in the
// hierarchies (Lordetro.Em2s.Configuration.Services): a type takes the icon registered for it or,
// failing that, for its nearest base type.
namespace Lordetro.Em2s.Configuration.Services
{
    public partial interface IEntitiesIconCssClassContainer
    {
        void RegisterIconCssClass(Type type, string iconCssClass);

        /// <summary>The icon of the type (or of its nearest base type); null when none is registered.</summary>
        string GetIconCssClass(Type type);
    }

    public partial class EntitiesIconCssClassContainer : IEntitiesIconCssClassContainer
    {
        private readonly object sync = new object();
        private readonly Dictionary<Type, string> iconCssClasses = new Dictionary<Type, string>();

        public void RegisterIconCssClass(Type type, string iconCssClass)
        {
            ArgumentNullException.ThrowIfNull(type);
            lock (sync)
            {
                iconCssClasses[type] = iconCssClass;
            }
        }

        public string GetIconCssClass(Type type)
        {
            lock (sync)
            {
                for (Type current = type; current != null; current = current.BaseType)
                {
                    if (iconCssClasses.TryGetValue(current, out string iconCssClass))
                    {
                        return iconCssClass;
                    }
                }
                return type?.GetInterfaces().Select(i => iconCssClasses.TryGetValue(i, out string css) ? css : null).FirstOrDefault(css => css != null);
            }
        }
    }
}
