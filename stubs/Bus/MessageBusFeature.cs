// Stand-in for the Em2s platform's message bus feature (Lordetro.Em2s.Application.MessageBus):
// the handlers a module registers go into the service collection, where the bus finds them.
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Bus;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Application.MessageBus
{
    public partial class Em2sMessageBusFeatureOptions
    {
        public Em2sMessageBusFeatureOptions(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }

        public Em2sMessageBusFeatureOptions RegisterInternalEventHandler<THandler, TEvent>()
            where THandler : class, IInternalEventHandler<TEvent>
            where TEvent : IInternalEvent
        {
            Services.TryAddTransient<THandler>();
            Services.AddSingleton(new InternalEventHandlerRegistration(typeof(THandler), typeof(TEvent)));
            return this;
        }
    }

    public static class MessageBusFeatureExtensions
    {
        public static Em2sFeatures MessageBus(this Em2sFeatures features, Action<Em2sMessageBusFeatureOptions> configure)
        {
            ArgumentNullException.ThrowIfNull(features);
            features.Services.AddEm2sMessageBus();
            configure?.Invoke(new Em2sMessageBusFeatureOptions(features.Services));
            return features;
        }

        /// <summary>Registers the in-process internal event bus (once).</summary>
        public static IServiceCollection AddEm2sMessageBus(this IServiceCollection services)
        {
            services.TryAddSingleton<IInternalEventBus, InternalEventBus>();
            return services;
        }
    }
}
