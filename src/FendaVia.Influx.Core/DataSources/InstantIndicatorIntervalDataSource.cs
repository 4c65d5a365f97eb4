/*
 * Serves values of an instant indicator over a query interval as a scalar data source.
 * GetDataAsync checks that both the indicator identifier and the entity id are set, then loads the
 * entity. It resolves the indicator from the entity's runtime type and the identifier, fetches
 * samples through GetSamplesAsync, and wraps them with time series information built from the
 * indicator's quantity. Both properties must be assigned before any query, or it throws.
 */
using FendaVia.Influx.DataSources.AreaDataSources;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Indicators;
using Lordetro.Em2s.Application.TimeSeries;
using ScalarDataSource = Lordetro.Em2s.Application.TimeSeries.ScalarDataSource;

namespace FendaVia.Influx.Em2sExtensions.DataSources
{
    public class InstantIndicatorIntervalDataSource : ScalarDataSource
    {
        public string IndicatorIdentifier { get; set; }

        public Guid IndicatorEntityId { get; set; }

        public override async Task<DoubleDataSamplesRange> GetDataAsync(IDataSourceContext context, DataSourceIntervalQuery query, CancellationToken cancellationToken = default(CancellationToken))
        {
            // An unset or whitespace identifier, or a default entity id, fails before any service
            // is resolved.
            if (string.IsNullOrWhiteSpace(IndicatorIdentifier) || IndicatorEntityId == default(Guid))
            {
                throw new InvalidOperationException($"{nameof(InstantIndicatorIntervalDataSource)} needs a valid indicator identifier and entity id to be queryable: ${IndicatorIdentifier} is not a valid identifier and/or ${IndicatorEntityId} is not a valid entity Guid.");
            }

            var computeContext = context.CreateDataSourceComputeContext();
            var entity = context.GetRequiredService<IExecutionEntityStore>().GetEntity(IndicatorEntityId);
            // The indicator is looked up by the entity's runtime type plus the identifier; a null
            // result is reported as not found.
            var indicator = computeContext.IndicatorManager.GetInstantIndicator(entity.GetType(), IndicatorIdentifier);
            if (indicator == null)
            {
                throw new InvalidOperationException(nameof(InstantIndicatorIntervalDataSource) + " needs a stored indicator identifier : " + IndicatorIdentifier + " wasn't found in store.");
            }

            // A snapshot time is passed only when the context marks the request as a snapshot;
            // otherwise null is passed.
            var samples = await GetSamplesAsync(IndicatorEntityId, query, indicator.Quantity, computeContext, context.IsSnapshotTime ? context.Time : null);
            return new DoubleDataSamplesRange(TimeSeriesInformationHelper.CreateTimeSeriesInformation(indicator.Quantity, string.Empty, IndicatorEntityId), samples);
        }

        private async Task<List<FormattedDataSample<double>>> GetSamplesAsync(Guid entityId, DataSourceIntervalQuery query, Quantity quantity, DataSourceComputeContext computeContext, DateTime? snapshotTime)
        {
            return (await computeContext.IndicatorManager.GetInstantIndicatorDataAsync(IndicatorIdentifier, entityId,
                    query.StartTime, query.EndTime, snapshotTime))
                .Select(d => quantity.ScaleAndFormatToDisplayUnit(d)).ToList();
        }
    }
}
