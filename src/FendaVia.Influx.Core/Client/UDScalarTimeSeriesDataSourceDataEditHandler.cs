/*
 * Gives the data-edit workflow the time series behind a UDScalarTimeSeriesDataSource, its data,
 * and whether it may be edited. Data reads go straight to the data source, while the series is
 * resolved through the injected entity store rather than the context. Editability follows
 * IsEditable, so only observed, unaggregated data with scale 1, offset 0 and no time shift counts
 * as editable.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;
using System;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.Execution;

namespace FendaVia.Influx.Client;

public class UDScalarTimeSeriesDataSourceDataEditHandler : ScalarDataSourceDataEditHandler<UDScalarTimeSeriesDataSource>
{
    private readonly IEntityStore entityStore;

    public UDScalarTimeSeriesDataSourceDataEditHandler(IEntityStore entityStore)
    {
        this.entityStore = entityStore;
    }
    /// <inheritdoc/>
    protected override async Task<DoubleDataSamplesRange> GetDataAsync(UDScalarTimeSeriesDataSource dataSource, IDataSourceContext context, DataSourceIntervalQuery query, CancellationToken cancellationToken = default)
    {
        return await dataSource.GetDataAsync(context, query, cancellationToken);
    }

    /// <inheritdoc/>
    protected override Task<TimeSeriesBase<double>> GetTimeSeriesAsync(UDScalarTimeSeriesDataSource dataSource, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataSource);

        // The data source's own lookup can fall back to the context's hierarchy node, but no
        // context is passed here, so without a TimeSeriesId an explicit EntityId is required.
        if (dataSource.TimeSeriesId==Guid.Empty)
        {
            if (!dataSource.EntityId.HasValue)
            {
                throw new NotSupportedException("This method should only be called in data edit context where the timeseries identifier or entity identifier must be defined directly in the datasource. Please contact Em2s team if that's not the case");
            }
        }
        TimeSeriesBase<double> timeSeries;
        // TimeSeriesId wins when both are set; the entity path also needs EntityPropertyName, or
        // NotSupportedException is thrown.
        if (dataSource.TimeSeriesId != Guid.Empty)
        {
            timeSeries = entityStore.GetEntity<ScalarTimeSeries>(dataSource.TimeSeriesId);
        }
        else if (!string.IsNullOrWhiteSpace(dataSource.EntityPropertyName))
        {
            var entityId = dataSource.EntityId.Value;
            timeSeries = entityStore.GetEntity<InfluxEntity>(entityId).GetScalarTimeSeriesByPropertyName(dataSource.EntityPropertyName);
        }
        else
        {
            throw new NotSupportedException("TimeseriesId or property name are required to get the timeseries");
        }
        // The lookup is synchronous, so the result is wrapped in a completed task.
        return Task.FromResult(timeSeries);
    }

    /// <inheritdoc/>
    protected override Task<bool> IsEditableAsync(UDScalarTimeSeriesDataSource dataSource, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(dataSource.IsEditable());
    }
}
