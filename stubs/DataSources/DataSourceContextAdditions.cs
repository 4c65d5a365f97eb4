// Stand-in for the Em2s platform's web API data source context (Lordetro.Em2s.Application.TimeSeries), the
// parts the module's data sources use beyond the time-series stand-in: typed service access on the context
// (without importing Microsoft.Extensions.DependencyInjection), the hierarchy node view a request is made
// from, and the series identifier every scalar data source carries.
using System.Runtime.Serialization;
using FendaVia.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.TimeSeries
{
    public partial interface IDataSourceContext
    {
        /// <summary>The registered service, or null.</summary>
        T GetService<T>() => (T)GetService(typeof(T));

        /// <summary>The registered service; throws when none is registered.</summary>
        T GetRequiredService<T>()
        {
            object service = GetService(typeof(T));
            if (service == null)
            {
                throw new InvalidOperationException($"No service of type {typeof(T)} is registered.");
            }
            return (T)service;
        }
    }

    public partial interface IDataSourceInHierarchyContext
    {
        /// <summary>The view of the node the request is made from (null when not known).</summary>
        HierarchyNodeView CurrentHierarchyNodeView { get; }
    }

    public partial class DataSourceContext
    {
        public HierarchyNodeView CurrentHierarchyNodeView { get; set; }
    }

    public abstract partial class ScalarDataSource
    {
        /// <summary>The series (or hierarchy node) the data source reads.</summary>
        public Guid TimeSeriesId { get; set; }
    }
}
