/*
 * Read-only event configuration: how occurrences and events are each quantified, a minimal
 * detection and an auto-close duration, plus type, category and mnemonic.
 */
namespace FendaVia.Influx
{
    public interface IEventConfiguration : IInfluxEntity
    {
        EventConfigurationQuantificationMethod OccurenceQuantificationMethod { get; }

        EventConfigurationQuantificationMethod EventQuantificationMethod { get; }

        TimeSpan MinimalDetectionDuration { get; }

        TimeSpan AutoCloseDuration { get; }

        EventType EventType { get; }

        Events.EventCategory EventCategory { get; }

        string Mnemonic { get; }
    }
}
