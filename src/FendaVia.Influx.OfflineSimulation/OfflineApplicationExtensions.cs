/*
 * Marks a service collection as running in simulated mode by registering a SimulatedContext. It
 * also lets pipeline configuration check whether that registration exists.
 */
using System;
using FendaVia.Em2s.Runtime;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Influx.OfflineSimulation
{
    public static class OfflineApplicationExtensions
    {
        public static IServiceCollection SetContextAsSimulated(this IServiceCollection services, string basePath, DateTime? simulationEndTime)
        {
            // A descriptor built from an instance has singleton lifetime, so every resolution
            // returns this one context.
            services.Add(new ServiceDescriptor(typeof(ISimulatedContext), new SimulatedContext(basePath, simulationEndTime)));
            return services;
        }

        public static bool IsSimulatedContext(this ApplicationPipelineConfigurationContext context) =>
            context.ApplicationBuilder.ApplicationServices.GetService(typeof(ISimulatedContext)) is ISimulatedContext;
    }
}
