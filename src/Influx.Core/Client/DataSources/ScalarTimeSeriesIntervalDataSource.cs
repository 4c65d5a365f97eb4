/*
 * Returns samples of a scalar time series over a query interval for web clients, with the whole
 * interval passed as the aggregation period. GetDataAsync works inside a query-options scope for
 * SimulationId. It resolves the series by TimeSeriesId first, or else by EntityPropertyName on
 * EntityId or on the query's entity. It then builds a ClientDataSampleQuery from its own settings
 * and loads the samples through ClientDataLoader. The result carries the series information,
 * renamed to DisplayName when that differs from the series name.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.DataServices;
using FendaVia.Influx.Users;
using FendaVia.Influx.DataSources.AreaDataSources;
using FendaVia.Em2s;
namespace FendaVia.Influx.Client;

/// <summary>
/// TESTED FOR INTERNAL USAGE ONLY.
/// Not the right API for final solution.
/// </summary>
public class ScalarTimeSeriesIntervalDataSource : ScalarDataSource
{

	#region Constructors

	public ScalarTimeSeriesIntervalDataSource()
	{
		this.Aggregation = AggregationFunction.None;
		this.DataSamplesType = DataSamplesTypes.Observed;
		this.TimeShift = TimeSpan.Zero;
		this.DataOffset = 0;
		this.DataScale = 1;
	}

	public ScalarTimeSeriesIntervalDataSource(FendaVia.Em2s.TimeSeries.ScalarTimeSeries timeSeries)
		: this()
	{
		this.TimeSeriesId = timeSeries.Id;
		this.DisplayName = timeSeries.Name;
	}

	public ScalarTimeSeriesIntervalDataSource(string propertyName)
		: this()
	{
		this.EntityPropertyName = propertyName;
	}

	#endregion

	#region Properties

	public Guid TimeSeriesId { get; set; }

	public Guid? EntityId { get; set; }

	public string? EntityPropertyName { get; set; }

	public DataSamplesTypes DataSamplesType { get; set; }

	public AggregationFunction Aggregation { get; set; }

	public double DataScale { get; set; }

	public double DataOffset { get; set; }

	/// <summary>
	/// Serialized under the member name "timeShift".
	/// </summary>
	[DataMember(Name = "timeShift")]
	public TimeSpan TimeShift { get; set; }

	#endregion

	#region Methods

	public async override Task<ClientDoubleDataSampleResult> GetDataAsync(IInfluxDataSourceContext context, WebDataSamplesQuery query)
	{
		using (context.ChangeAsyncQueryOptionsScopeUsingSimulationOrScenario(this.SimulationId))
		{
			ScalarTimeSeries? timeSeries = null;
			// A non-empty TimeSeriesId takes precedence; EntityId is preferred over the query
			// entity id; with neither, the series stays null and the method throws.
			if (this.TimeSeriesId != Guid.Empty)
			{
				timeSeries = context.EntityStore!.GetEntity<ScalarTimeSeries>(this.TimeSeriesId);
			}
			else
			{
				Guid? entityIdInternal = this.EntityId.HasValue ? this.EntityId : query.EntityId;
				if (entityIdInternal != null)
				{
					InfluxEntity entity = context.EntityStore!.GetEntity<InfluxEntity>(entityIdInternal.Value);
					timeSeries = entity.GetScalarTimeSeriesByPropertyName(this.EntityPropertyName);
				}
			}

			if (timeSeries == null)
			{
				throw new System.InvalidOperationException(StringHelper.FormatCurrentCulture(ClientResources.ScalarTimeSeriesDataSourceUnableToLoadTimeSeries, TimeSeriesId, EntityId, EntityPropertyName));
			}

			// Example: a query from 00:00 to 06:00 gives six hours, which becomes the
			// AggregationPeriod.
			TimeSpan period = query.EndTime - query.StartTime;

			// Start and end are converted to UTC but not rounded; only the forecast time is
			// rounded to seconds.
			var clientQuery = new ClientDataSampleQuery()
			{
				ForecastTime = query.TimeContext.QueryTime.RoundToSeconds(),
				StartTime = query.StartTime.ToUniversalTime(),
				EndTime = query.EndTime.ToUniversalTime(),
				DisableSimplification = query.DisableDataSimplification,
				DataSamplesType = this.DataSamplesType,
				Aggregation = this.Aggregation,
				AggregationPeriod = period,
				DataScale = this.DataScale,
				DataOffset = this.DataOffset,
				TimeShift = this.TimeShift,
			};

			var influxDataConverter = context.GetService<IExtendedFormattedDataSampleConverter>();
			List<ClientDoubleDataSample> samples = await ClientDataLoader.GetDataSamplesAsync(clientQuery, timeSeries, influxDataConverter).ConfigureAwait(false);

			var timeSeriesInformation = new ClientTimeSeriesInformation(timeSeries);

			// The name is replaced only when DisplayName is not blank and differs from the series
			// name, ignoring case.
			if (!string.IsNullOrWhiteSpace(this.DisplayName) && !string.Equals(timeSeriesInformation.Name, this.DisplayName, StringComparison.InvariantCultureIgnoreCase))
			{
				timeSeriesInformation.Name = this.DisplayName;
			}
			return new ClientDoubleDataSampleResult(timeSeriesInformation, samples);
		}
	}
	#endregion
}
