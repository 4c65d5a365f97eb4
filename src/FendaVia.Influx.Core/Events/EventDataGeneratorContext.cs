/*
 * Bundles the services, cancellation token and data sample changes handed to a generator's
 * ProcessData.
 */
using FendaVia.Em2s.TimeSeries;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace FendaVia.Influx.Events
{
    public sealed class EventDataGeneratorContext
    {
        public EventDataGeneratorContext(IEventManager eventManager, IEventRepository eventRepository, IEventWorkflowManager eventWorkflowManager, CancellationToken cancellationToken, IEnumerable<TimeSeriesDataSamplesChange> dataSampleChanges)
        {
            this.EventManager = eventManager;
            this.EventRepository = eventRepository;
            this.EventWorkflowManager = eventWorkflowManager;
            this.CancellationToken = cancellationToken;

            // Copies the changes into a list, so a lazy sequence is enumerated once here and later
            // changes to the source are not seen; a null argument throws.
            this.DataSampleChanges = dataSampleChanges.ToList();
        }

        public IEventManager EventManager { get; private set; }

        public IEventWorkflowManager EventWorkflowManager { get; private set; }

        public IEventRepository EventRepository { get; private set; }

        public CancellationToken CancellationToken { get; private set; }

        public IReadOnlyCollection<TimeSeriesDataSamplesChange> DataSampleChanges { get; private set; }
    }
}
