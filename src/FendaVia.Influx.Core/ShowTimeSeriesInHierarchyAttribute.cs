namespace FendaVia.Influx
{
    /// <summary>
    /// Applies to a property of type <see cref="FendaVia.Em2s.TimeSeries"/> to show 
    /// the property when an entity is exposed as a spatial time series. By default, time
    /// series that are not the used to load an entity are hidden.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ShowTimeSeriesInHierarchyAttribute : Attribute
    {
        /// <summary>
        /// Marker attribute with no settings; AllowMultiple is false, so it is applied at most once
        /// per property.
        /// </summary>
        public ShowTimeSeriesInHierarchyAttribute()
        {
        }
    }
}
