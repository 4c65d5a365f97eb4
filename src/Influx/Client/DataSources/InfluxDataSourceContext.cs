/*
 * Wraps a service provider so data sources can resolve services. The entity store and the
 * hierarchy service are looked up through it on every property access, not cached.
 */
using FendaVia.Em2s;
using IServiceProvider = FendaVia.Em2s.IServiceProvider;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;

namespace FendaVia.Influx.Client
{
	public class InfluxDataSourceContext : IInfluxDataSourceContext, IServiceProvider
	{
		private readonly IServiceProvider serviceProvider;

		public InfluxDataSourceContext(IServiceProvider serviceProvider)
		{
			// A null provider is rejected when the object is built, so later lookups can rely on
			// it being set.
			ValidationHelper.IsNotNull(serviceProvider, "serviceProvider");
			this.serviceProvider = serviceProvider;
		}

		public IExecutionEntityStore EntityStore
		{
			get { return this.GetService<IExecutionEntityStore>(); }
		}

		public IHierarchyService HierarchyService
		{
			get { return this.GetService<IHierarchyService>(); }
		}

		object IServiceProvider.TryGetService(System.Type serviceType)
		{
			// This explicit implementation passes every lookup unchanged to the wrapped provider.
			return this.serviceProvider.TryGetService(serviceType);
		}
	}
}
