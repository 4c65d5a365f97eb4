/*
 * On each scalar samples-saved event, records for every saved series that it belongs to the
 * event's data container. All repository adds are started at once, and the handler waits for them
 * together.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.SpecializedRepositories;
using Lordetro.Em2s.Bus;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.Em2sExtensions.TimeSeries
{
    [ExcludeFromCodeCoverage]
    public class ScalarTimeSeriesDataSamplesSavedInternalEventHandler : IInternalEventHandler<IScalarTimeSeriesDataSamplesSaved>
    {
        private readonly ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository;

        public ScalarTimeSeriesDataSamplesSavedInternalEventHandler(
            ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository
            )
        {
            this.timeSeriesByDataContainerRepository = timeSeriesByDataContainerRepository;
        }

        public async Task HandleAsync(IInternalEventReceptionContext<IScalarTimeSeriesDataSamplesSaved> context, CancellationToken cancellationToken = default)
        {
            // One add per saved series entry; ToArray starts every add before any is awaited.
            var taskList = context.Event.SavedDataSamples.AsEnumerable().Select(async savedDataSamples =>
            {
                return await timeSeriesByDataContainerRepository.AddIfDoesntExists(savedDataSamples.TimeSeriesId, context.Event.TimeSeriesDataContainerInfo.Id, cancellationToken).ConfigureAwait(false);
            }).ToArray();

            // Blocks until all adds finish; a failed add surfaces as AggregateException, and
            // cancelling the token ends the wait with OperationCanceledException.
            Task.WaitAll(taskList, cancellationToken);
        }
    }
}
