/*
 * Loads a scalar time series for web clients, either as the value at one instant or as samples
 * over an interval, and wraps them in a client result. Both GetDataAsync overloads resolve the
 * series through GetTimeSeries and throw if it cannot be found. They then read inside a
 * query-options scope chosen from SimulationId or ScenarioId. The interval overload hands the
 * configured sample type, aggregation, scale, offset, shift and status to ClientDataLoader. Both
 * overloads finish in GetClientResultFromSamples, which can append an extended last value and
 * apply DisplayName.
 */
using FendaVia.Influx.DataSources.AreaDataSources;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Client;

/// <summary>
/// Legacy class used for user provided data sample.
/// For new client code, use other implementation.
/// </summary>
public class ScalarTimeSeriesDataSourceLegacy : ScalarDataSource, IScalarTimeSeriesDataSource, IMultiScenarioDisplayDataSource
{

	#region Constructors

	public ScalarTimeSeriesDataSourceLegacy()
	{
		Aggregation = AggregationFunction.None;
		DataSamplesType = DataSamplesTypes.Observed;
		AggregationPeriod = TimeSpan.FromMinutes(5);
		TimeShift = TimeSpan.Zero;
		DataOffset = 0;
		DataScale = 1;
		Status = ClientDataSampleStatus.Final;
	}

	/// <summary>
	/// Sets TimeSeriesId, which GetTimeSeries checks first, so the entity and property settings are
	/// not consulted for this instance.
	/// </summary>
	public ScalarTimeSeriesDataSourceLegacy(ScalarTimeSeries timeSeries)
		: this()
	{
		TimeSeriesId = timeSeries.Id;
		DisplayName = timeSeries.Name;
	}

	/// <summary>
	/// With only a property name, the series is found on the entity given by EntityId or by the
	/// query's entity id.
	/// </summary>
	public ScalarTimeSeriesDataSourceLegacy(string propertyName)
		: this()
	{
		EntityPropertyName = propertyName;
	}

	#endregion

	#region Properties

	public Guid TimeSeriesId { get; set; }

	public Guid? EntityId { get; set; }

	public string EntityPropertyName { get; set; }

	public DataSamplesTypes DataSamplesType { get; set; }

	public AggregationFunction Aggregation { get; set; }

	public TimeSpan AggregationPeriod { get; set; }

	public double DataScale { get; set; }

	public double DataOffset { get; set; }

	public TimeSpan TimeShift { get; set; }

	public bool ExtendLastValue { get; set; }

	public Guid? ScenarioId { get; set; }

	public bool MultiScenarioDisplay { get; set; }

	/// <summary>
	/// Serialized under the member name "status".
	/// </summary>
	[DataMember(Name = "status")]
	public ClientDataSampleStatus Status { get; set; }

	#endregion

	#region Methods

	public async override Task<ClientDoubleDataSampleResult> GetDataAsync(IInfluxDataSourceContext context, WebInstantDataQuery query)
	{
		// The entity store of the context is cast to IExecutionEntityStore, so the context must
		// supply that store type.
		ScalarTimeSeries? timeSeries = GetTimeSeries((IExecutionEntityStore)context.EntityStore, query.EntityId);
		if (timeSeries == null)
		{
			throw new System.InvalidOperationException(FendaVia.Em2s.StringHelper.FormatCurrentCulture(ClientResources.ScalarTimeSeriesDataSourceUnableToLoadTimeSeries, TimeSeriesId, EntityId, EntityPropertyName));
		}

		using (context.ChangeAsyncQueryOptionsScopeUsingSimulationOrScenario(SimulationId, ScenarioId))
		{
			// Asks only for valid, non-missing samples at the query time.
			var instantQuery = new InstantTimeSeriesQuery(query.Time) { IsValid = true, IsMissing = false };
			IReadOnlyList<DataSample<double>> samples = await timeSeries!.GetDataSamplesAsync(instantQuery).ConfigureAwait(false);
			IFormattedDataSampleConverter dataConverter = context.GetService<IFormattedDataSampleConverter>();
			return GetClientResultFromSamples(samples.Select(d => new ClientDoubleDataSample(dataConverter.GetFormattedDataSample(timeSeries!, d))).ToList(), query.TimeContext, timeSeries!);
		}
	}

	public async override Task<ClientDoubleDataSampleResult> GetDataAsync(IInfluxDataSourceContext context, WebDataSamplesQuery query)
	{
		ScalarTimeSeries? timeSeries = GetTimeSeries((IExecutionEntityStore)context.EntityStore, query.EntityId);
		if (timeSeries == null)
		{
			throw new System.InvalidOperationException(FendaVia.Em2s.StringHelper.FormatCurrentCulture(ClientResources.ScalarTimeSeriesDataSourceUnableToLoadTimeSeries, TimeSeriesId, EntityId, EntityPropertyName));
		}

		using (context.ChangeAsyncQueryOptionsScopeUsingSimulationOrScenario(SimulationId, ScenarioId))
		{
			// Start and end are converted to UTC and rounded to whole seconds; the forecast time
			// is only rounded.
			var clientQuery = new ClientDataSampleQuery()
			{
				ForecastTime = query.TimeContext.QueryTime.RoundToSeconds(),
				StartTime = query.StartTime.ToUniversalTime().RoundToSeconds(), // ignore milliseconds.
				EndTime = query.EndTime.ToUniversalTime().RoundToSeconds(),		// ignore milliseconds
				DisableSimplification = query.DisableDataSimplification,
				DataSamplesType = DataSamplesType,
				Aggregation = Aggregation,
				AggregationPeriod = AggregationPeriod,
				DataScale = DataScale,
				DataOffset = DataOffset,
				TimeShift = TimeShift,
				Status = Status
			};

			var influxDataConverter = (IFormattedDataSampleConverter)context.GetService<IFormattedDataSampleConverter>();
			List<ClientDoubleDataSample> samples = await FendaVia.Influx.DataServices.ClientDataLoader.GetDataSamplesAsync(clientQuery, timeSeries!, influxDataConverter).ConfigureAwait(false);
			return GetClientResultFromSamples(samples, query.TimeContext, timeSeries!);
		}
	}

	bool IScalarTimeSeriesDataSource.IsQueryForecastData()
	{
		// Only the LastForecast and PreciseForecast types count as forecast data; every other type
		// returns false.
		return DataSamplesType == DataSamplesTypes.LastForecast || DataSamplesType == DataSamplesTypes.PreciseForecast;
	}

	ScalarTimeSeries? IScalarTimeSeriesDataSource.GetScalarTimeSeries(IDataSourceContext context)
	{
		if (this == null)
		{
			return null;
		}

		// The current hierarchy node id is used as the fallback entity id.
		return GetTimeSeries(context.GetRequiredService<IExecutionEntityStore>(), ((IDataSourceInHierarchyContext)context).CurrentHierarchyNodeId);
	}

	/// <summary>
	/// A non-empty TimeSeriesId wins. Otherwise EntityId is used, or the query entity id if
	/// EntityId is unset, and the series is looked up by EntityPropertyName on that entity. With no
	/// id at all the result is null, which the callers turn into an exception.
	/// </summary>
	private ScalarTimeSeries? GetTimeSeries(IExecutionEntityStore entityStore, Guid? queryEntityId)
	{
		if (this.TimeSeriesId != Guid.Empty)
		{
			return entityStore!.GetEntity<ScalarTimeSeries>(TimeSeriesId);
		}

		Guid? entityIdInternal = EntityId.HasValue ? EntityId : queryEntityId;
		if (entityIdInternal != null)
		{
			InfluxEntity entity = entityStore!.GetEntity<InfluxEntity>(entityIdInternal.Value);
			return entity.GetScalarTimeSeriesByPropertyName(EntityPropertyName);
		}

		return null;
	}

	/// <summary>
	/// Resets Aggregation, DataSamplesType, DataScale and DataOffset to the constructor defaults,
	/// because the serializer can create the object without running a constructor; members present
	/// in the data then overwrite these values.
	/// </summary>
	[OnDeserializing]
	private void OnDeserializing(StreamingContext context)
	{
		this.Aggregation = AggregationFunction.None;
		this.DataSamplesType = DataSamplesTypes.Observed;
		this.DataScale = 1;
		this.DataOffset = 0;
	}

	private ClientDoubleDataSampleResult GetClientResultFromSamples(List<ClientDoubleDataSample> samples, TimeContext timeContext, ScalarTimeSeries timeSeries)
	{
		// Copying keeps an appended sample out of the caller's list.
		var clientSamples = new List<ClientDoubleDataSample>(samples);
		if (ExtendLastValue)
		{
			ClientDoubleDataSample? lastSample = clientSamples.LastOrDefault();
			// Extends only when the last sample is earlier than the query time. Example: a last
			// value of 3.2 at t and a query time of t+15min adds a valid 3.2 at t+15min. An empty
			// list adds nothing.
			if (lastSample != null && timeContext.QueryTime > lastSample.Time)
			{
				var extendedDoubleDataSample = FendaVia.Influx.TimeSeries.InfluxDataSampleHelper.CreateRaw(timeContext.QueryTime, lastSample.Value!.Value.Value, isValid: true, default);
				clientSamples.Add(new ClientDoubleDataSample(extendedDoubleDataSample, timeSeries.Quantity));
			}
		}

		var timeSeriesInformation = new ClientTimeSeriesInformation(timeSeries);

		// DisplayName replaces the series name only when it is not blank and differs from that
		// name, ignoring case.
		if (!string.IsNullOrWhiteSpace(DisplayName) && !string.Equals(timeSeriesInformation.Name, DisplayName, StringComparison.InvariantCultureIgnoreCase))
		{
			timeSeriesInformation.Name = DisplayName;
		}
		return new ClientDoubleDataSampleResult(timeSeriesInformation, clientSamples);
	}

	#endregion
}
