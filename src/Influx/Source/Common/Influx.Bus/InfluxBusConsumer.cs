using MassTransit;

namespace FendaVia.Influx.Bus
{
    /// <summary>
    /// Influx Consumer
    /// </summary>
    /// <typeparam name="TMessage">Message type</typeparam>
    public abstract class InfluxBusConsumer<TMessage> : IConsumer<TMessage>
        where TMessage : class
    {
        /// <summary>
        /// Consumes a message from a bus
        /// </summary>
        /// <param name="context">Context containing the message</param>
        /// <returns>When task is done</returns>
        public abstract Task Consume(ConsumeContext<TMessage> context);
    }
}
