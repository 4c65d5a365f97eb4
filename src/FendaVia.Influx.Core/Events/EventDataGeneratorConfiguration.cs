/*
 * Pairs the time series a generator depends on with the content provider registrations it offers;
 * both lists are stored as given and set only in the constructor.
 */
using FendaVia.Em2s.TimeSeries;
using System.Collections.Generic;

namespace FendaVia.Influx.Events
{
    public class EventDataGeneratorConfiguration
    {
        public EventDataGeneratorConfiguration(IReadOnlyList<TimeSeriesBase> dependencies, IReadOnlyList<EventContentPoviderRegistration> contentProviders)
        {
            this.TimeSeriesDependencies = dependencies;
            this.ContentProviders = contentProviders;
        }

        public IReadOnlyList<TimeSeriesBase> TimeSeriesDependencies { get; private set; }

        public IReadOnlyList<EventContentPoviderRegistration> ContentProviders { get; private set; }
    }
}
