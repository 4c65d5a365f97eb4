/*
 * Provides GetServiceOrNull, which resolves a service from the Em2s service provider and turns any
 * exception raised during resolution into a null result.
 */
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;

namespace FendaVia.Influx.Em2sExtensions.DataSources
{
    [ExcludeFromCodeCoverage]
    public static class Em2sServiceProviderExtensions
    {
        public static T? GetServiceOrNull<T>(this Em2s.IServiceProvider serviceProvider)
            where T : class
        {
            try
            {
                return serviceProvider.GetService<T>();
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
