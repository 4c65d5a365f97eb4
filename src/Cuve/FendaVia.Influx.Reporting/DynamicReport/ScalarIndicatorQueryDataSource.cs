/*
 * Serves scalar indicator values to dynamic reports through a fluent, stateful query. Name, an
 * optional EntityId and an optional AggregationPeriod set state that Get consumes. Get blocks on
 * the indicator manager's async query over the report period and keeps only valid, non-missing
 * values. It formats each value with the indicator's quantity, builds report samples with
 * localized labels, and then resets all settings. The GetScalarIndicatorData overloads set the
 * name and period directly before calling Get.
 */
using System.Linq;
using System.Threading.Tasks;

using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.Users;

using Lordetro.Em2s.Application.Reporting.Dynamic;
using Lordetro.Em2s.Application.TimeSeries;
using Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries;

using IServiceProvider = FendaVia.Em2s.IServiceProvider;

namespace FendaVia.Influx.Reporting.DynamicReport;

public class ScalarIndicatorQueryDataSource
{
    private readonly DynamicReportGenerationParameters parameters;
    private readonly IServiceProvider serviceProvider;

    internal string? NameValue { get; set; }
    /// <summary>
    /// Kept as text and parsed only in Get. Null or empty means no aggregation.
    /// </summary>
    internal string? AggregationPeriodValue { get; set; }
    internal Guid EntityIdValue { get; set; }
    
    public ScalarIndicatorQueryDataSource Name(string value)
    {
        this.NameValue = value;
        
        return this;
    }
    
    public ScalarIndicatorQueryDataSource EntityId(string value)
    {
        this.EntityIdValue = Guid.Parse(value);
        
        return this;
    }
    
    /// <summary>
    /// TimeSpan.Parse reads it later, so "01:00:00" means one hour and "1" means one day. An
    /// unparsable string throws only when Get runs.
    /// </summary>
    public ScalarIndicatorQueryDataSource AggregationPeriod(string value)
    {
        this.AggregationPeriodValue = value;
        
        return this;
    }
    
    public ScalarIndicatorQueryDataSource(DynamicReportGenerationParameters parameters, IServiceProvider serviceProvider)
    {
        this.parameters = parameters;
        this.serviceProvider = serviceProvider;
    }

    public DynamicReportDataSourceResult Get()
    {
        ValidationHelper.IsNotNullOrWhiteSpace(NameValue);

        // The aggregation argument is null unless a period string was given. The entity falls back
        // to the report node when EntityIdValue is Guid.Empty.
        IEnumerable<FormattedDataSample<double>>? measurements = AsyncHelper.RunSynchronously(() => GetScalarIndicatorDataAsync(NameValue,
            this.EntityIdValue == Guid.Empty ? this.parameters.EntityNode.Id : this.EntityIdValue,
            this.parameters.Period.StartTime, 
            this.parameters.Period.EndTime,
            !string.IsNullOrEmpty(this.AggregationPeriodValue) ? TimeSpan.Parse(AggregationPeriodValue) : null));
        
        var dataSamples = BuildDynamicReportDataSamples(measurements);
        var information = new DynamicReportTimeSeriesInformation(Guid.Empty,
                                                                 string.Empty,
                                                                 string.Empty,
                                                                 string.Empty,
                                                                 string.Empty, null!);
        
        // Reached only on success. If an exception is thrown earlier, the settings stay on the
        // instance.
        this.RestoreToDefaultValues();
        
        return new DynamicReportDataSourceResult(information, dataSamples);
    }
    
    /// <summary>
    /// Sets the period to empty, which Get treats as no aggregation. EntityIdValue is not touched,
    /// so an earlier EntityId call still applies.
    /// </summary>
    public DynamicReportDataSourceResult GetScalarIndicatorData(string indicatorName)
    {
        NameValue = indicatorName;
        AggregationPeriodValue = string.Empty;
        
        return Get();
    }
    
    public DynamicReportDataSourceResult GetScalarIndicatorData(string indicatorName, string aggregationPeriod)
    {
        NameValue = indicatorName;
        AggregationPeriodValue = aggregationPeriod;
        
        return Get();
    }
    
    private void RestoreToDefaultValues()
    {
        this.NameValue = null;
        this.AggregationPeriodValue = null;
        this.EntityIdValue = Guid.Empty;
    }

    private async Task<IEnumerable<FormattedDataSample<double>>?> GetScalarIndicatorDataAsync(string indicatorName,
                                                                                              Guid entityId,
                                                                                              DateTime startTime,
                                                                                              DateTime endTime,
                                                                                              TimeSpan? aggregationPeriod)
    {
        IIndicatorManager? indicatorManager = serviceProvider.GetService<IIndicatorManager>();
        IExtendedFormattedDataSampleConverter? extendedFormattedDataSampleConverter = serviceProvider.GetService<IExtendedFormattedDataSampleConverter>();
        // The indicator is looked up by the runtime type of the report node's entity, even when
        // EntityId points elsewhere. Its Quantity formats every returned sample.
        ScalarIndicator? indicator = indicatorManager.GetScalarIndicator(this.parameters.EntityNode.Entity.GetType(), indicatorName);
        
        // The Where/Select chain is lazy. Every later enumeration reruns the filter and the
        // formatting.
        return (await indicatorManager.GetScalarIndicatorDataAsync(indicatorName, entityId, startTime, endTime, aggregationPeriod))
            .Where(data => data.IsValidAndNotMissing())
            .Select(d => extendedFormattedDataSampleConverter.GetFormattedDataSample(indicator.Quantity, d));

    }
    
    private IReadOnlyList<DynamicReportDataSample> BuildDynamicReportDataSamples(IEnumerable<DataSample<double>>? dataSamples)
    {
        if(!dataSamples.Any())
            return Array.Empty<DynamicReportDataSample>();

        // Any, Count and the loop each enumerate the sequence. The capacity is an upper bound,
        // because invalid samples are skipped below.
        var result = new List<DynamicReportDataSample>(dataSamples.Count());
        foreach(DataSample<double> dataSample in dataSamples)
        {
            // Invalid samples are dropped, so the result can be shorter than the input.
            if(!dataSample.IsValid)
                continue;
            
            DynamicReportDataSample? sample = BuildDynamicReportDataSample(dataSample);
            
            result.Add(sample);
        }

        return result;
    }

    /// <summary>
    /// The ITimeService is resolved again for each sample. Validity is the full status from
    /// GetValidityStatus, and its name selects the matching "DataSampleValidityStatus_" resource.
    /// </summary>
    private DynamicReportDataSample BuildDynamicReportDataSample(DataSample<double> sample)
    {
        ITimeService? timeService = serviceProvider.GetService<ITimeService>();
        DataSampleValidityStatus validityStatus = sample.GetValidityStatus();

        // A missing sample yields a null Value rather than zero. Status must be non-null, and its
        // Name is used as the label.
        return new DynamicReportDataSample
        {
            Time = timeService.ConvertTimeToLocal(sample.Time),
            Value = !sample.IsMissing ? sample.Value : null,
            Quality = new DynamicReportDataSampleStateMetadata(sample.Quality.ToString(), ReportingUIResources.ResourceManager.GetString($"DataSampleQuality_{sample.Quality}")),
            Status = new DynamicReportDataSampleStateMetadata(sample.Status!.ToString(), sample.Status.Name),
            Validity = new DynamicReportDataSampleStateMetadata(validityStatus.ToString(), ReportingUIResources.ResourceManager.GetString($"DataSampleValidityStatus_{validityStatus}")),
        };
    }
}
