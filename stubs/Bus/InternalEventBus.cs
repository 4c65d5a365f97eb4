// Stand-in for the Em2s platform's internal message bus (Lordetro.Em2s.Bus): events published in
// process are delivered to the handlers registered for the event's type (or a type it implements).
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Bus
{
    /// <summary>Marks an event sent on the internal bus.</summary>
    public partial interface IInternalEvent
    {
    }

    /// <summary>What a handler receives: the event, and when it was published.</summary>
    public partial interface IInternalEventReceptionContext<out TEvent>
        where TEvent : IInternalEvent
    {
        TEvent Event { get; }

        DateTime PublishedAt { get; }
    }

    public partial interface IInternalEventHandler<TEvent>
        where TEvent : IInternalEvent
    {
        Task HandleAsync(IInternalEventReceptionContext<TEvent> context, CancellationToken cancellationToken = default);
    }

    public partial interface IInternalEventBus
    {
        Task PublishAsync<TEvent>(TEvent internalEvent, CancellationToken cancellationToken = default)
            where TEvent : IInternalEvent;
    }

    public partial class InternalEventReceptionContext<TEvent> : IInternalEventReceptionContext<TEvent>
        where TEvent : IInternalEvent
    {
        public InternalEventReceptionContext(TEvent internalEvent, DateTime publishedAt)
        {
            Event = internalEvent;
            PublishedAt = publishedAt;
        }

        public TEvent Event { get; }

        public DateTime PublishedAt { get; }
    }

    /// <summary>A handler registered for an event type.</summary>
    public sealed class InternalEventHandlerRegistration
    {
        public InternalEventHandlerRegistration(Type handlerType, Type eventType)
        {
            HandlerType = handlerType;
            EventType = eventType;
        }

        public Type HandlerType { get; }

        public Type EventType { get; }
    }

    /// <summary>Delivers each published event, in process, to every registered handler whose event type
    /// the event is; the handlers are resolved from the service provider and awaited in turn.</summary>
    public partial class InternalEventBus : IInternalEventBus
    {
        private static readonly MethodInfo DeliverMethod =
            typeof(InternalEventBus).GetMethod(nameof(DeliverAsync), BindingFlags.NonPublic | BindingFlags.Static);

        private readonly IReadOnlyList<InternalEventHandlerRegistration> registrations;
        private readonly System.IServiceProvider serviceProvider;

        public InternalEventBus(IEnumerable<InternalEventHandlerRegistration> registrations, System.IServiceProvider serviceProvider)
        {
            this.registrations = registrations.ToList();
            this.serviceProvider = serviceProvider;
        }

        public IReadOnlyList<InternalEventHandlerRegistration> Registrations => registrations;

        public async Task PublishAsync<TEvent>(TEvent internalEvent, CancellationToken cancellationToken = default)
            where TEvent : IInternalEvent
        {
            ArgumentNullException.ThrowIfNull(internalEvent);
            DateTime publishedAt = DateTime.UtcNow;
            Type actualType = internalEvent.GetType();

            foreach (InternalEventHandlerRegistration registration in registrations.Where(r => r.EventType.IsAssignableFrom(actualType)))
            {
                cancellationToken.ThrowIfCancellationRequested();
                object handler = serviceProvider.GetService(registration.HandlerType)
                                 ?? ActivatorUtilities.CreateInstance(serviceProvider, registration.HandlerType);
                var delivery = (Task)DeliverMethod.MakeGenericMethod(registration.EventType)
                    .Invoke(null, new object[] { handler, internalEvent, publishedAt, cancellationToken });
                await delivery.ConfigureAwait(false);
            }
        }

        private static Task DeliverAsync<T>(object handler, object internalEvent, DateTime publishedAt, CancellationToken cancellationToken)
            where T : IInternalEvent
        {
            var context = new InternalEventReceptionContext<T>((T)internalEvent, publishedAt);
            return ((IInternalEventHandler<T>)handler).HandleAsync(context, cancellationToken);
        }
    }
}
