/*
 * Defines the event raised after binary samples are saved to a data container, and a handler that
 * links each saved series to that container. The handler makes one repository call per entry in
 * SavedDataSamples, passing the entry's series id and the event's container id. It starts all the
 * calls at once and then blocks until every one finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lordetro.Em2s.Bus;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.DataContainers;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Em2sExtensions.TimeSeries;


public class
    BinaryTimeSeriesDataSamplesSaved<TValue> : IBinaryTimeSeriesDataSamplesSaved<TValue>, IInternalEvent
{
    public IReadOnlyCollection<SavedBinaryTimeSeriesDataSamplesInfo<TValue>> SavedDataSamples { set; get; }
    public TimeSeriesDataContainerInfo TimeSeriesDataContainerInfo { get; set; }
}

public class
    BinaryTimeSeriesDataSamplesSavedInternalEventHandler<TValue> : IInternalEventHandler<
        IBinaryTimeSeriesDataSamplesSaved<TValue>>
{
    private readonly ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository;

    public BinaryTimeSeriesDataSamplesSavedInternalEventHandler(ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository)
    {
        this.timeSeriesByDataContainerRepository = timeSeriesByDataContainerRepository;
    }
    
    public async Task HandleAsync(IInternalEventReceptionContext<IBinaryTimeSeriesDataSamplesSaved<TValue>> context, CancellationToken cancellationToken = default)
    {
        var timeSeriesByDataContainers = context.Event.SavedDataSamples.AsEnumerable()
            .Select(async savedDataSamples => await timeSeriesByDataContainerRepository.AddIfDoesntExists(savedDataSamples.TimeSeriesId, context.Event.TimeSeriesDataContainerInfo.Id, cancellationToken).ConfigureAwait(false)).ToArray();

        // This blocks the calling thread. A cancelled token raises OperationCanceledException, and
        // a failed repository call surfaces as an AggregateException.
        Task.WaitAll(timeSeriesByDataContainers, cancellationToken);
    }
}
