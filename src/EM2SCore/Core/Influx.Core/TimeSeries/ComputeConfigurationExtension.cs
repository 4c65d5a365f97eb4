using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using System;

namespace FendaVia.Em2s.TimeSeries
{
	public static class ComputeConfigurationExtension
	{
		public static IPeriodicComputeMethodConfigurationPeriod SetInternalSmallestComputationPeriod(this IPeriodicComputeMethodConfiguration configuration)
		{
			throw new NotSupportedException("Performance issue");
		}

		/// <summary>
		/// WARNING PERFORMANCE ISSUE. GETS ALL THE EntityStore.
		/// 
		/// Get an InfluxSettingsEntity from the entity store singleton. This entity store singleton is defined when the online application or simulation is launched.
		/// You may call it when your periodic code is configured if you need it. Not in the constructor since the service provider is not initialized.
		/// </summary>
		public static TEntity GetInfluxSettingEntity<TEntity>(this IPeriodicComputeMethodConfiguration configuration)
			where TEntity : InfluxSettingsEntity
		{
			// The entity store is resolved from the service provider on every call, and nothing is
			// cached here. Each call therefore pays the full lookup described above.
			return configuration.ServiceProvider.GetService<Execution.IEntityStore>().GetSingleton<TEntity>();
		}
	}
}
