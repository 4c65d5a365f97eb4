using System;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Extension methods for <see cref="IInfluxContext"/>
    /// </summary>
    public static class InfluxContextExtensions
    {
        /// <summary>
        /// Gets the service. Throws an exception if the service is not found.
        /// </summary>
        /// <typeparam name="TService">The type of the service.</typeparam>
        /// <returns>The registred service. An <see cref="InvalidOperationException"/> is thrown if the requested service was not registered.</returns>
        public static TService GetService<TService>(this IInfluxContext context)
            where TService : class
        {
            var service = context.TryGetService(typeof(TService));
            // A null result means the type was not registered. The message carries only the short
            // type name.
            if (service == null)
                throw new InvalidOperationException(ExecutionResources.ServiceNotRegistered.FormatCurrentUICulture(typeof(TService).Name));
            // A registered object of another type makes this direct cast throw
            // InvalidCastException.
            return (TService)service;
        }
        /// <summary>
        /// Try to get the service.
        /// </summary>
        /// <typeparam name="TService">The type of the service.</typeparam>
        /// <returns>The registred service. Returns null if the requested service was not registered.</returns>
        public static TService TryGetService<TService>(this IInfluxContext context)
            where TService : class
        {
            // This is a direct cast, not "as". Null passes through, but an object of the wrong
            // type throws instead of returning null.
            return (TService)context.TryGetService(typeof(TService));
        }
    }
}
