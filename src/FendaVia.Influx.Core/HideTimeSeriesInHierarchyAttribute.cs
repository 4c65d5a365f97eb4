using System;

namespace FendaVia.Influx
{
    /// <summary>
    /// Applies to a property of type <see cref="FendaVia.Em2s.TimeSeries"/> to hide 
    /// the property when an entity is exposed as a spatial time series. By default, time
    /// series that are not the time series resulting from the spatial time series are not
    /// shown.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class HideTimeSeriesInHierarchyAttribute : Attribute
    {
        /// <summary>
        /// Marker with no settings; AllowMultiple is false, so a property carries it at most once.
        /// </summary>
        public HideTimeSeriesInHierarchyAttribute()
        {
        }
    }
}
