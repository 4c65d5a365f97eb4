namespace FendaVia.Influx
{
    /// <summary>
    /// Applies to a Property of an <see cref="FendaVia.Em2s.Configuration.Entity" /> that is marked with
    /// <see cref="ConfigurationPersistableAttribute" /> to indicate that this property
    /// shouldn't be displayed in the Axor GUI.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class HidePropertyInHierarchyAttribute : Attribute
    {
        /// <summary>
        /// Marker attribute with no settings; only its presence on a property carries meaning.
        /// </summary>
        public HidePropertyInHierarchyAttribute()
        {
        }
    }
}
