/*
 * Builds DataSourceComputeContext objects from either the standard or the Em2s service provider,
 * and offers a guarded service lookup. Both CreateDataSourceComputeContext overloads resolve the
 * same five services: indicator manager, formatted sample converter, user preferences manager,
 * quantity service and entity metadata. They pass these to the constructor in that order.
 * TryGetScopedService returns null when resolution throws, logging the exception message at debug
 * level.
 */
using FendaVia.Influx.DataSources.AreaDataSources;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.Users;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.Em2sExtensions.DataSources
{
    [ExcludeFromCodeCoverage]
    public static class ServiceProviderExtensions
    {
        public static DataSourceComputeContext CreateDataSourceComputeContext(this System.IServiceProvider serviceProvider)
        {
            // The Microsoft.Extensions.DependencyInjection GetService returns null for an
            // unregistered service, so any of the five constructor arguments may be null.
            var cm = serviceProvider.GetService<IIndicatorManager>();
            var extendedCvs = serviceProvider.GetService<IExtendedFormattedDataSampleConverter>();
            var upm = serviceProvider.GetService<IUserPreferencesManager>();
            var qs = serviceProvider.GetService<IQuantityService>();
            var entityMetadata = serviceProvider.GetService<IExecutionEntityMetadata>();
            return new DataSourceComputeContext(cm, extendedCvs, upm, qs, entityMetadata);
        }


        public static DataSourceComputeContext CreateDataSourceComputeContext(this Em2s.IServiceProvider serviceProvider)
        {
            var cm = serviceProvider.GetService<IIndicatorManager>();
            var extendedCvs = serviceProvider.GetService<IExtendedFormattedDataSampleConverter>();
            var upm = serviceProvider.GetService<IUserPreferencesManager>();
            var qs = serviceProvider.GetService<IQuantityService>();
            var entityMetadata = serviceProvider.GetService<IExecutionEntityMetadata>();
            return new DataSourceComputeContext(cm, extendedCvs, upm, qs, entityMetadata);
        }

        public static T? TryGetScopedService<T>(this System.IServiceProvider serviceProvider)
            where T : class
        {
            try
            {
                return serviceProvider.GetService<T>();

            }
            catch(Exception ex)
            {
                // Logging requires a registered ILogger; GetRequiredService throws when there is
                // none, and that exception leaves this method.
                serviceProvider.GetRequiredService<ILogger<System.IServiceProvider>>().LogDebug(ex.Message);
            }
            return default;
        }
    }
}
