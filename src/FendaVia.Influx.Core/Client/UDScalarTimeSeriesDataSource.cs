using FendaVia.Influx.DataSources.AreaDataSources;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Em2sExtensions;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.Client;

/// <summary>
/// Data source for getting data from a scalar timeseries that supports aggregation and simulation
/// </summary>
public class UDScalarTimeSeriesDataSource : Lordetro.Em2s.Application.TimeSeries.ScalarDataSource, ISimulationDataSource, IScalarTimeSeriesDataSource, IMultiScenarioDisplayDataSource
{
    /// <summary>
    /// Simplification runs only when requested and above this many samples, and reduces them to
    /// this count.
    /// </summary>
    private const int DataSimplificationSampleCount = 1000;
    /// <summary>
    /// Tolerance used to decide whether DataScale equals 1.
    /// </summary>
    private const double DoubleComparisonTolerance = 0.00000001;

    #region Constructor

    /// <summary>
    /// Defaults: raw observed values, missing or valid, with no aggregation, shift, scale or
    /// offset. The 5-minute period matters only once Aggregation is set.
    /// </summary>
    public UDScalarTimeSeriesDataSource()
    {
        Aggregation = AggregationFunction.None;
        DataSamplesType = DataSamplesTypes.Observed;
        AggregationPeriod = TimeSpan.FromMinutes(5);
        TimeShift = TimeSpan.Zero;
        DataOffset = 0;
        DataScale = 1;
        Status = DataSampleStatusFilterType.MissingOrValid;
    }

    public UDScalarTimeSeriesDataSource(ScalarTimeSeries timeSeries)
        : this()
    {
        TimeSeriesId = timeSeries.Id;
        ExportDisplayName = timeSeries.Name;
    }

    public UDScalarTimeSeriesDataSource(string propertyName) : this()
    {
        EntityPropertyName = propertyName;
    }

    #endregion Constructor

    #region Properties

    /// <summary>
    /// Gets or sets the EntityId
    /// </summary>
    /// <remarks>Not guaranteed in all scenario</remarks>
    public Guid? EntityId { get; set; }

    /// <summary>
    /// Gets the name of the property
    /// </summary>
    /// <remarks>Needs the TimeSeriesId or EntityId to work properly</remarks>
    public string EntityPropertyName { get; set; }

    /// <summary>
    /// Gets or sets the name of the hierarchy to use to build the path of the time series
    /// </summary>
    public string HierarchyName { get; set; }

    /// <summary>
    /// Type of data to query
    /// </summary>
    public DataSamplesTypes DataSamplesType { get; set; }

    public DataSampleStatusFilterType Status { get; set; }

    /// <summary>
    /// Aggregation to use to aggregate samples
    /// </summary>
    public AggregationFunction Aggregation { get; set; }

    /// <summary>
    /// Window alignment in ConvertToQuery uses this period only when UseAggregation is true.
    /// </summary>
    public TimeSpan AggregationPeriod { get; set; }

    /// <summary>
    /// Scale to use
    /// </summary>
    public double DataScale { get; set; }

    /// <summary>
    /// Value to add to values
    /// </summary>
    public double DataOffset { get; set; }

    /// <summary>
    /// Gets or sets the time shift to add to timestamps
    /// </summary>
    public TimeSpan TimeShift { get; set; }

    /// <summary>
    /// Gets or sets if the last value is extended on futur until current date
    /// </summary>
    public bool ExtendLastValue { get; set; }

    /// <summary>
    /// Gets or sets the export display name to use in HVX export
    /// </summary>
    public string ExportDisplayName { get; set; }

    /// <summary>
    /// Gets or sets the simulation id to use to get values
    /// </summary>
    [JsonProperty("__simulationID")]
    [System.Text.Json.Serialization.JsonPropertyName("__simulationID")]
    [DataMember(Name = "__simulationID")]
    public int? SimulationId { get; set; }

    public Guid? ScenarioId { get; set; }

    [Obsolete]
    public bool AllowDataEdition { get; set; }

    /// <summary>
    /// Gets or sets if data source will return alternative versions of data if a global scenario is selected (e.g., sum of all scenario)
    /// </summary>
    public bool MultiScenarioDisplay { get; set; }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Return true if an aggregation function is defined and is aggregation period greater than zero
    /// </summary>
    /// <returns></returns>
    public bool UseAggregation()
    {
        return Aggregation != AggregationFunction.None && AggregationPeriod != TimeSpan.Zero;
    }

    /// <inheritdoc />
    public override async Task<DoubleDataSamplesRange> GetDataAsync(IDataSourceContext context, DataSourceIntervalQuery query, CancellationToken cancellationToken = default)
    {
        Stopwatch sw = Stopwatch.StartNew();
        sw.Start();

        var logger = context.GetRequiredService<Microsoft.Extensions.Logging.ILogger<ScalarTimeSeriesDataSource>>();
        var hierarchyService = context.GetRequiredService<IHierarchyService>();

        // Lookup order: TimeSeriesId first, then EntityPropertyName on EntityId or on the current
        // hierarchy node.
        var timeSeries = GetTimeSeries(context);
        if (timeSeries == null)
        {
            // Always throws, so later lines never see a null series.
            RaiseNullTimeSeriesException();
        }

        var timeSeriesQuery = ConvertToQuery(context, query);

        using (context.ChangeAsyncQueryOptionsScopeUsingSimulationOrScenario(SimulationId, ScenarioId))
        {
            var dataSamples = (await timeSeries.GetDataSamplesAsync(timeSeriesQuery, cancellationToken)).ToList();

            IEnumerable<FormattedDataSample<double>> result;
            // Samples are aggregated over the aligned window. ExtendLastValue applies only without
            // aggregation.
            if (Aggregation != AggregationFunction.None)
            {
                dataSamples = InfluxDataSampleHelper.AggregateDataSamples(
                    timeSeriesQuery.StartTime,
                    timeSeriesQuery.EndTime,
                    AggregationPeriod,
                    Aggregation,
                    dataSamples.ToArray()).ToList();
            }
            else
            {
                if (ExtendLastValue)
                {
                    var lastDataSample = dataSamples != null ? dataSamples.LastOrDefault() : null;
                    if (lastDataSample != null && context.Time > lastDataSample.Time)
                    {
                        var config = context.GetRequiredService<Influx.Execution.IExecutionEntityStore>().GetSingleton<GuiSettings>();
                        // Appends a copy of the last sample at context time, or later by
                        // DefaultForecast if one is set. For example, a last sample at 10:00,
                        // context at 12:00 and a 1 h forecast give a copy at 13:00.
                        dataSamples.Add(new DataSampleBuilder<double>(lastDataSample) { Time = config?.DefaultForecast == null ? context.Time : context.Time.Add(config.DefaultForecast) });
                    }
                }
            }

            if (dataSamples != null)
            {
                // Scale and offset follow aggregation, so a bucket gets the offset once: a sum of
                // 4 and 6 with scale 2 and offset 1 gives 21, not 22.
                dataSamples = ProcessDataSamples(query, dataSamples, sw, timeSeriesQuery, logger, timeSeries);
            }

            var conversionService = context.GetRequiredService<IFormattedDataSampleConverter>();
            // Select is deferred: samples are formatted only when the caller enumerates the
            // result.
            result = dataSamples.Select(sample => conversionService.GetFormattedDataSample(timeSeries, sample));

            sw.Stop();
            return new DoubleDataSamplesRange(GetTimeSeriesInfo(timeSeries, hierarchyService), result);
        }
    }

    /// <inheritdoc />
    public override async Task<DoubleDataSampleInstant> GetDataAsync(IDataSourceContext context, DataSourceInstantQuery query, CancellationToken cancellationToken = default)
    {
        var hierarchyService = context.GetRequiredService<IHierarchyService>();
        var timeSeries = GetTimeSeries(context);
        if (timeSeries == null)
        {
            RaiseNullTimeSeriesException();
        }

        var timeSeriesQuery = ConvertToQuery(context, query);

        using (context.ChangeAsyncQueryOptionsScopeUsingSimulationOrScenario(SimulationId, ScenarioId))
        {
            // Query: on force à retourner uniquement les valeurs valides (et on le fait dans une propriété à nous
            // pour pouvoir différencier un appel par défaut d'un appel qui a forcé le flag)
            timeSeriesQuery.IsValid = true;
            var instant = await timeSeries.GetDataSampleAsync(timeSeriesQuery, cancellationToken);
            if (instant != null)
            {
                // The query time was moved back by TimeShift, so the shift here returns the sample
                // at context time. With a 1 h shift, a 12:00 context reads the 11:00 sample and
                // returns it at 12:00.
                instant = ScaleAndShift([instant]).Single();
            }

            var conversionService = context.GetRequiredService<IFormattedDataSampleConverter>();
            var sample = conversionService.GetFormattedDataSample(timeSeries, instant);
            return new DoubleDataSampleInstant(GetTimeSeriesInfo(timeSeries, hierarchyService), sample);
        }
    }

    /// <summary>
    /// Return true if the query is done in pure forecast mode
    /// </summary>
    /// <returns></returns>
    public bool IsQueryForecastData()
    {
        return DataSamplesType == DataSamplesTypes.LastForecast || DataSamplesType == DataSamplesTypes.PreciseForecast;
    }

    public ScalarTimeSeries GetScalarTimeSeries(IDataSourceContext context)
    {
        return GetTimeSeries(context);
    }

    #endregion Methods

    #region Data

    /// <summary>
    /// Return true if the display allows data edition
    /// </summary>
    /// <returns></returns>
    internal bool IsEditable()
    {
        // Editable only when shown values equal stored ones: observed, not aggregated, scaled,
        // offset or shifted.
        return DataSamplesType == DataSamplesTypes.Observed &&
            Aggregation == AggregationFunction.None &&
            Math.Abs(DataScale - 1) < DoubleComparisonTolerance &&
            DataOffset == 0 &&
            TimeShift == TimeSpan.Zero;
    }

    /// <summary>
    /// Makes some checking and converts into a <see cref="TimeSeriesDataSamplesIntervalQuery"/>
    /// </summary>
    /// <returns>A <see cref="TimeSeriesDataSamplesIntervalQuery"/> to use to get data</returns>
    internal TimeSeriesDataSamplesIntervalQuery ConvertToQuery(IDataSourceContext context, DataSourceIntervalQuery query)
    {
        var timeService = context.GetRequiredService<Em2s.ITimeService>();

        // Moves back by TimeShift and works in local time, so aggregation buckets fall on local
        // boundaries.
        DateTime startTime = (Em2s.TimeServiceExtensions.ConvertTimeToLocal(timeService, query.StartTime) - TimeShift);
        DateTime endTime = (Em2s.TimeServiceExtensions.ConvertTimeToLocal(timeService, query.EndTime) - TimeShift);
        if (UseAggregation())
        {
            // Floors the start and ceils the end to whole periods counted from DateTime.MinValue.
            // With 5 minutes, 10:07 to 10:21 becomes 10:05 to 10:25.
            startTime = startTime.AddTicks(-startTime.Ticks % AggregationPeriod.Ticks);
            var ticks = endTime.Ticks % AggregationPeriod.Ticks;
            if (ticks != 0)
            {
                endTime = endTime.AddTicks(AggregationPeriod.Ticks - ticks);
            }
        }

        startTime = Em2s.TimeServiceExtensions.ConvertTimeToUtc(timeService, startTime);
        endTime = Em2s.TimeServiceExtensions.ConvertTimeToUtc(timeService, endTime);

        var timeSeriesQuery = new TimeSeriesDataSamplesIntervalQuery(startTime, endTime, context.Time)
        {
            DataType = GetDataSampleType(),
            IncludeNextValue = true,
            IncludePreviousValue = true,
            Status = Status,
            TimeShift = TimeShift,
            IsSnapshotTime = context.IsSnapshotTime
        };

        return timeSeriesQuery;
    }

    /// <summary>
    /// Converts into a <see cref="TimeSeriesDataSampleInstantQuery"/>
    /// </summary>
    /// <returns>A <see cref="TimeSeriesDataSampleInstantQuery"/> to use to get data</returns>
    internal TimeSeriesDataSampleInstantQuery ConvertToQuery(IDataSourceContext context, DataSourceInstantQuery query)
    {
        // Instant queries convert to UTC and subtract the shift, with no bucket alignment.
        var timeSeriesQuery = new TimeSeriesDataSampleInstantQuery(context.Time.ToUniversalTime() - TimeShift)
        {
            DataType = GetDataSampleType(),
            Status = Status,
            IsSnapshotQuery = context.IsSnapshotTime
        };

        return timeSeriesQuery;
    }

    private ScalarTimeSeries GetTimeSeries(IDataSourceContext context)
    {
        var entityStore = context.GetRequiredService<IExecutionEntityStore>();
        if (TimeSeriesId != Guid.Empty)
        {
            return entityStore.GetEntity<ScalarTimeSeries>(TimeSeriesId);
        }

        if (!string.IsNullOrWhiteSpace(EntityPropertyName))
        {
            // Without EntityId, the context must be an IDataSourceInHierarchyContext, or the cast
            // throws.
            Guid? entityId = EntityId.HasValue ? EntityId : ((IDataSourceInHierarchyContext)context).CurrentHierarchyNodeId;
            if (entityId.HasValue)
            {
                return entityStore.GetEntity<InfluxEntity>(entityId.Value).GetScalarTimeSeriesByPropertyName(EntityPropertyName);
            }
        }
        return null;
    }

    private void RaiseNullTimeSeriesException()
    {
        throw new InvalidOperationException(string.Format(ClientResources.ScalarTimeSeriesDataSourceUnableToLoadTimeSeries, TimeSeriesId, EntityId, EntityPropertyName));
    }

    /// <summary>
    /// Process datasamples
    /// </summary>
    /// <param name="query"></param>
    /// <param name="dataSamples"></param>
    /// <param name="sw"></param>
    /// <param name="timeSeriesQuery"></param>
    /// <param name="logger"></param>
    /// <param name="timeSeries"></param>
    /// <returns></returns>
    private List<DataSample<double>> ProcessDataSamples(DataSourceIntervalQuery query, List<DataSample<double>> dataSamples, Stopwatch sw, TimeSeriesDataSamplesIntervalQuery timeSeriesQuery, Microsoft.Extensions.Logging.ILogger<ScalarTimeSeriesDataSource> logger, ScalarTimeSeries timeSeries)
    {
        // Scale and shift come before simplification, so the simplified signal keeps the displayed
        // values.
        dataSamples = ScaleAndShift(dataSamples);

        if (query.EnableDataSimplification && dataSamples.Count > DataSimplificationSampleCount)
        {
            sw.Restart();
            var originalCount = dataSamples.Count;
            dataSamples = DataSampleHelper.SimplifyDataSample(timeSeriesQuery.StartTime, timeSeriesQuery.EndTime, dataSamples.ToArray(), DataSimplificationSampleCount, 0.1).ToList();
            sw.Stop();
            logger.LogDebug("Signal simplification reduced from {OriginalCount} to {DataSamplesCount} for '{TimeSeriesFullName}' in {DurationMs} ms", originalCount, dataSamples.Count, timeSeries.GetFullName(), sw.ElapsedMilliseconds);
        }

        return dataSamples;
    }

    /// <summary>
    /// Applies the data scale and offset to the values and the time shift to the times.
    /// </summary>
    private List<DataSample<double>> ScaleAndShift(List<DataSample<double>> dataSamples)
    {
        // Process datasamples
        if (Math.Abs(DataScale - 1) > DoubleComparisonTolerance || DataOffset != 0)
        {
            // Computes value * scale + offset, so 5 * 2 + 1 gives 11. Missing samples keep their
            // value.
            dataSamples = dataSamples.ConvertAll(ds => ds.IsMissing ? new DataSampleBuilder<double>(ds).Build() : new DataSampleBuilder<double>(ds).WithValue(ds.Value * DataScale + DataOffset).Build());
        }

        if (TimeShift != TimeSpan.Zero)
        {
            // Adds back the TimeShift that ConvertToQuery subtracted, so the times fall inside the
            // requested window.
            dataSamples = dataSamples.ConvertAll(ds => new DataSampleBuilder<double>(ds).WithTime(ds.Time + TimeShift).Build());
        }

        return dataSamples;
    }

    /// <summary>
    /// Get sample type according to a data sample types
    /// </summary>
    /// <returns></returns>
    private Lordetro.Em2s.Application.TimeSeries.DataSamplesType GetDataSampleType()
    {
        // Only Observed, LastForecast and Best can be queried. The others throw while the query is
        // built, before any read.
        return DataSamplesType switch
        {
            DataSamplesTypes.Observed => Lordetro.Em2s.Application.TimeSeries.DataSamplesType.Observed,
            DataSamplesTypes.LastForecast => Lordetro.Em2s.Application.TimeSeries.DataSamplesType.ObservedAndPreciseForecast,
            DataSamplesTypes.Best => Lordetro.Em2s.Application.TimeSeries.DataSamplesType.ObservedAndBestAvailable,
            DataSamplesTypes.Hindcast => throw new InvalidOperationException("Query type 'Hindcast' is no longer supported"),
            DataSamplesTypes.HindcastAndForecast => throw new InvalidOperationException("Query type 'HindcastAndForecast' is no longer supported"),
            DataSamplesTypes.PreciseForecast => throw new InvalidOperationException("Query type 'PreciseForecast' is no longer supported, use 'LastForecast'"),
            _ => throw new InvalidOperationException()
        };
    }

    private Lordetro.Em2s.Application.TimeSeries.TimeSeriesInformation GetTimeSeriesInfo(ScalarTimeSeries timeSeries, IHierarchyService hierarchyService)
    {
        // The path is built in the workspace hierarchy unless HierarchyName is set.
        string hierarchyName = string.IsNullOrWhiteSpace(HierarchyName) ? Lordetro.Em2s.Application.Hierarchy.DefaultHierarchyDefinitions.WorkspaceHierarchy : HierarchyName;
        // Read-only whenever the displayed values differ from the stored ones (see IsEditable).
        var info = new Lordetro.Em2s.Application.TimeSeries.TimeSeriesInformation(timeSeries) { IsReadonly = !IsEditable() };
        info.WithPath(timeSeries, hierarchyName, hierarchyService);
        return info;
    }

    #endregion Data
}
