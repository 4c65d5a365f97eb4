using FendaVia.Influx.DataSources.AreaDataSources;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.DataServices;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Application.TimeSeries;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Em2sExtensions.DataSources
{
    /// <summary>
    /// Data source identifying a time series stored in Influx.
    /// </summary>
    public class ScalarTimeSeriesIntervalDataSource : ScalarTimeSeriesDataSource
    {
        /// <summary>
        /// The defaults leave data unchanged: no aggregation, no time shift, offset 0 and scale 1.
        /// </summary>
        public ScalarTimeSeriesIntervalDataSource()
        {
            Aggregation = AggregationFunction.None;
            DataSamplesType = DataSamplesTypes.Observed;
            TimeShift = TimeSpan.Zero;
            DataOffset = 0;
            DataScale = 1;
        }

        /// <summary>
        /// Identifies the series directly by id and uses its name as the export name.
        /// </summary>
        public ScalarTimeSeriesIntervalDataSource(ScalarTimeSeries timeSeries) : this()
        {
            TimeSeriesId = timeSeries.Id;
            ExportDisplayName = timeSeries.Name;
        }

        /// <summary>
        /// Identifies the series through a property of the owner entity, so EntityId must also be
        /// set before querying.
        /// </summary>
        public ScalarTimeSeriesIntervalDataSource(string propertyName) : this()
        {
            EntityPropertyName = propertyName;
        }


        /// <summary>
        /// Gets or sets the entity identifier.
        /// </summary>
        public Guid? EntityId { get; set; }

        /// <summary>
        /// Gets or sets the owner entity's property name used to retrieve the time series.
        /// </summary>
        public string? EntityPropertyName { get; set; }

        /// <summary>
        /// Gets or sets the data sample type.
        /// </summary>
        /// <value>
        /// The data samples type.
        /// </value>
        public DataSamplesTypes DataSamplesType { get; set; }

        /// <summary>
        /// Gets or sets the aggregation function.
        /// </summary>
        /// <remarks>This property is only applied when requesting observed data. Simulated data is already aggregated.</remarks>
        /// <value>
        /// The aggregation function.
        /// </value>
        public AggregationFunction Aggregation { get; set; }

        /// <summary>
        /// Gets or sets the scale applied to the data.
        /// </summary>
        public double DataScale { get; set; }

        /// <summary>
        /// Gets or sets the offset applied to the data.
        /// </summary>
        public double DataOffset { get; set; }

        /// <summary>
        /// Gets or sets the time shift. A positive value results in a "trailing" effect,
        /// where data up to <see cref="TimeSpan"/> before the requested time range is returned.
        /// Similarly, a negative time shift results in a "leading" effect, where data from <see cref="TimeSpan"/> follows the requested time range.
        /// </summary>
        [DataMember(Name = "timeShift")]
        public TimeSpan TimeShift { get; set; }

        /// <summary>
        /// Gets the data in the specified time interval.
        /// </summary>
        /// <param name="context">The execution context.</param>
        /// <param name="query">The data query.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// Task that represents the asynchronous operation.
        /// The task result contains the data.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">The time series defined by <see cref="IDataSource.TimeSeriesId"/> could not be loaded from the store.</exception>
        public override async Task<DoubleDataSamplesRange> GetDataAsync(IDataSourceContext context, DataSourceIntervalQuery query, CancellationToken cancellationToken = default)
        {
            var entityStore = context.GetService<IExecutionEntityStore>();
            var timeSeries = RetrieveTimeSeries(entityStore);
            if (timeSeries == null)
            {
                throw new InvalidOperationException(ClientResources.ScalarTimeSeriesDataSourceUnableToLoadTimeSeries.FormatCurrentCulture(TimeSeriesId, EntityId, EntityPropertyName));
            }

            var samplesQuery = new ClientDataSampleQuery
            {
                StartTime = query.StartTime.ToUniversalTime(),
                EndTime = query.EndTime.ToUniversalTime(),
                DisableSimplification = !query.EnableDataSimplification,
                DataSamplesType = DataSamplesType,
                Aggregation = Aggregation,
                AggregationPeriod = query.EndTime - query.StartTime,
                DataScale = DataScale,
                DataOffset = DataOffset,
                TimeShift = TimeShift
            };
            var computeContext = context.CreateDataSourceComputeContext();
            var samples = await GetSamplesAsync(samplesQuery, timeSeries, computeContext);
            return new DoubleDataSamplesRange(TimeSeriesInformationHelper.CreateTimeSeriesInformation(timeSeries), samples);
        }
     
        public async Task<List<FormattedDataSample<double>>> GetSamplesAsync(ClientDataSampleQuery samplesQuery, ScalarTimeSeries timeSeries, DataSourceComputeContext computeContext, CancellationToken cancellationToken = default)
        {
            // Invalid and missing samples are dropped from the result.
            return (await ClientDataLoader.GetFormatedDataSamplesAsync(samplesQuery, timeSeries, computeContext.DataSampleConverter).ConfigureAwait(false))
                .Where(data => data.IsValidAndNotMissing()).ToList();
        }

        private ScalarTimeSeries RetrieveTimeSeries(IExecutionEntityStore entityStore)
        {
            // A set TimeSeriesId takes precedence. Only without one is the series found by entity
            // id and property name, and both of those must be set.
            if (TimeSeriesId == default)
            {
                if (EntityId == null || string.IsNullOrWhiteSpace(EntityPropertyName))
                {
                    throw new Exception("Not enough info");
                }
                return entityStore.GetEntity<InfluxEntity>(EntityId.Value).GetScalarTimeSeriesByPropertyName(EntityPropertyName);
            }

            return entityStore.GetEntity<ScalarTimeSeries>(TimeSeriesId);
        }
    }
}
