using System;

// ReSharper disable once CheckNamespace
namespace FendaVia.Influx.SpecializedRepositories
{

    /// <summary> Interface for rain event change listener service. </summary>
    public interface IRainEventChangeListenerService
    {
        /// <summary>Event queue for all listeners interested in RainEventChanged events.</summary>
        event EventHandler<RainEventChangeArg> RainEventChanged;

        /// <summary> Notify when Raiwn change change</summary>
        /// <param name="rainEvent">The associated raain event</param>
        void PushChange(RainEvent rainEvent);

    }
}
