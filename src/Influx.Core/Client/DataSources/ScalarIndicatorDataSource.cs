/*
 * Returns the samples of a scalar indicator over a query interval as a time-series range with
 * display information. GetDataAsync first resolves the entity id: it uses IndicatorEntityId if
 * set, or else the current hierarchy node of the context. It then loads that entity and looks up
 * the indicator by the entity's runtime type and IndicatorIdentifier. GetSamplesAsync reads and
 * filters the samples. Finally the series information gets a display name and a path in the
 * workspace hierarchy. The constructors fill IndicatorIdentifier, DisplayName and
 * IndicatorEntityId from an indicator or a hierarchy node.
 */
using FendaVia.Influx.Indicators;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Em2sExtensions;
using FendaVia.Influx.Em2sExtensions.DataSources;
using FendaVia.Influx.DataSources.AreaDataSources;
namespace FendaVia.Influx.Client;

public class ScalarIndicatorDataSource : Lordetro.Em2s.Application.TimeSeries.ScalarDataSource, IMultiScenarioDisplayDataSource
{

	#region Constructors

	public ScalarIndicatorDataSource()
	{
	}

	/// <summary>
	/// Chains through the indicator and entity-id constructors, so the identifier, display name and
	/// entity id are set before TimeSeriesId takes the node's own id.
	/// </summary>
	public ScalarIndicatorDataSource(FendaVia.Influx.Em2sExtensions.Hierarchies.ScalarIndicatorHierarchyNode node)
		: this(node.ScalarIndicator, node.EntityId)
	{
		TimeSeriesId = node.Id;
	}

	public ScalarIndicatorDataSource(FendaVia.Influx.Indicators.ScalarIndicator indicator)
		: this()
	{
		IndicatorIdentifier = indicator.Name;
		DisplayName = GetDisplayName(indicator);
	}

	public ScalarIndicatorDataSource(FendaVia.Influx.Indicators.ScalarIndicator indicator, System.Guid entityid)
		: this(indicator)
	{
		IndicatorEntityId = entityid;
	}

	#endregion

	#region Properties

	public string IndicatorIdentifier { get; set; }

	/// <summary>
	/// When null or empty, GetEntityId falls back to the hierarchy node id of the query context.
	/// </summary>
	public Guid? IndicatorEntityId { get; set; }

	/// <summary>
	/// Passed unchanged to the indicator manager together with the query interval.
	/// </summary>
	public TimeSpan AggregationPeriod { get; set; }

	public bool ExtendLastValue { get; set; }

	public bool MultiScenarioDisplay { get; set; }

	[System.Text.Json.Serialization.JsonPropertyName("__simulationID")]
	[Newtonsoft.Json.JsonProperty("__simulationID")]
	[System.Runtime.Serialization.DataMember(Name = "__simulationID")]
	public int? SimulationId { get; set; }

	public string? DisplayName { get; set; }

	#endregion

	#region Methods

	public async override Task<Lordetro.Em2s.Application.TimeSeries.DoubleDataSamplesRange> GetDataAsync(Lordetro.Em2s.Application.TimeSeries.IDataSourceContext context, Lordetro.Em2s.Application.TimeSeries.DataSourceIntervalQuery query, CancellationToken cancellationToken = default)
	{
		// The cast runs before GetEntityId looks at IndicatorEntityId, so the context must
		// implement IDataSourceInHierarchyContext even when an entity id is set here.
		var entityId = GetEntityId(((Lordetro.Em2s.Application.TimeSeries.IDataSourceInHierarchyContext)context).CurrentHierarchyNodeId);

		var computeContext = context.CreateDataSourceComputeContext();

		var entity = context.GetRequiredService<FendaVia.Influx.Execution.IExecutionEntityStore>().GetEntity(entityId);
		// The indicator is resolved by the entity's runtime type, so the same identifier can
		// resolve to different indicators on different entity types.
		FendaVia.Influx.Indicators.ScalarIndicator indicator = computeContext.IndicatorManager.GetScalarIndicator(entity.GetType(), IndicatorIdentifier);

		// A snapshot time is passed only when the context marks its time as a snapshot; otherwise
		// null is passed.
		DateTime? snapshotTime = context.IsSnapshotTime ? (DateTime?)context.Time : null;
		var dataSamples = await GetSamplesAsync(entityId, query, indicator.Quantity, computeContext, snapshotTime);

		// The name comes from the indicator's title or name, not from the DisplayName property.
		var timeSeriesInformation = FendaVia.Influx.Em2sExtensions.TimeSeriesInformationHelper.CreateTimeSeriesInformation(indicator.Quantity, GetDisplayName(indicator), entityId);
		var hierarchyService = context.GetService<FendaVia.Em2s.Hierarchies.IHierarchyService>();
		// The path is built from the entity's node in the workspace hierarchy, not from the
		// context's current node.
		var node = hierarchyService.GetNode(new FendaVia.Em2s.Hierarchies.HierarchyDefinition(Lordetro.Em2s.Application.Hierarchy.DefaultHierarchyDefinitions.WorkspaceHierarchy), entityId);
		timeSeriesInformation.WithPath(node, IndicatorIdentifier, hierarchyService);

		return new Lordetro.Em2s.Application.TimeSeries.DoubleDataSamplesRange(timeSeriesInformation, dataSamples);
	}

	private string GetDisplayName(FendaVia.Influx.Indicators.ScalarIndicator indicator)
	{
		return indicator.LocalizableTitle == null ? indicator.Name : indicator.LocalizableTitle.Value;
	}

	private async Task<List<FendaVia.Em2s.TimeSeries.FormattedDataSample<double>>> GetSamplesAsync(Guid entityId, Lordetro.Em2s.Application.TimeSeries.DataSourceIntervalQuery query, FendaVia.Em2s.Quantity quantity, DataSourceComputeContext computeContext, DateTime? snapshotTime)
	{
		var adoDataSamples = await computeContext.IndicatorManager.GetScalarIndicatorDataAsync(IndicatorIdentifier, entityId, query.StartTime, query.EndTime, AggregationPeriod, snapshotTime);

		// Simplification runs only when samples exist and the query asks for it.
		if (adoDataSamples.Any() && query.EnableDataSimplification)
		{
			adoDataSamples = FendaVia.Influx.TimeSeries.InfluxDataSampleHelper.SimplifyDataSample(query.StartTime, query.EndTime, adoDataSamples.ToArray());
		}
		// Invalid or missing samples are dropped after simplification, and the rest are formatted
		// with the indicator's quantity.
		return adoDataSamples.Where(data => data.IsValidAndNotMissing()).Select(d => computeContext.DataSampleConverter.GetFormattedDataSample(quantity, d)).ToList();
	}


	/// <summary>
	/// Example: IndicatorEntityId null and node id N gives N; both absent throws; a non-empty
	/// IndicatorEntityId always wins over the node.
	/// </summary>
	private Guid GetEntityId(Guid? hierarchyNodeId)
	{
		Guid entityId = IndicatorEntityId ?? Guid.Empty;

		if (entityId == Guid.Empty)
		{
			if (!hierarchyNodeId.HasValue)
			{
				throw new InvalidOperationException("An entity id should be defined in the context or the data source.");
			}
			entityId = hierarchyNodeId.Value;
		}

		return entityId;
	}

	#endregion
}
