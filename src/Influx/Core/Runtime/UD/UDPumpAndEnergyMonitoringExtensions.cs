/*
 * Offers an IServiceCollection extension that registers UDPumpAndEnergyMonitoringNavigationService
 * as the transient IPumpAndEnergyMonitoringNavigationService, in place of the existing
 * registration.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Shared.Services;
using System;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.Em2sExtensions
{
    [ExcludeFromCodeCoverage]
    public static class UDPumpAndEnergyMonitoringExtensions
    {
        public static void ReplacePumpAndEnergyMonitoringNavigationService(this IServiceCollection services)
        {
            // Replace removes the first existing descriptor for the service type, if there is one,
            // and then adds this descriptor.
            services.Replace(ServiceDescriptor.Transient<IPumpAndEnergyMonitoringNavigationService, UDPumpAndEnergyMonitoringNavigationService>());
        }
    }
}
