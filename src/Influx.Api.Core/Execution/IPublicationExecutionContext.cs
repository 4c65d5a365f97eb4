/*
 * Hands a publication run its entity store, service provider, cancellation token, progress and
 * current time, plus the output directory and name; GetFileName returns a file name string.
 */
using FendaVia.Influx.Execution;

namespace FendaVia.Influx
{
    public interface IPublicationExecutionContext
    {
        IExecutionEntityStore EntityStore { get; }

        Em2s.IServiceProvider ServiceProvider { get; }

        CancellationToken CancellationToken { get; }

        TaskProgress Progress { get; }

        DateTime CurrentTime { get; }

        string PublicationDirectory { get; }

        string PublicationName { get; }

        string GetFileName();
    }
}
