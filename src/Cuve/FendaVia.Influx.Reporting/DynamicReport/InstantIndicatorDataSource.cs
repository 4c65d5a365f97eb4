/*
 * Serves instant indicator values to a dynamic report through a fluent, stateful query. A template
 * sets Name and, optionally, EntityId, then calls Get. Get blocks on the indicator manager's async
 * query over the report period and converts each returned value into a report sample with
 * localized quality and validity labels. Get then clears the configured values, so the next chain
 * on the same instance starts from defaults. Name must be set before each Get.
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

public class InstantIndicatorDataSource
{
    private readonly DynamicReportGenerationParameters parameters;
    private readonly IServiceProvider serviceProvider;

    /// <summary>
    /// Required by Get. Reset to null after each successful Get.
    /// </summary>
    internal string? NameValue { get; set; }
    /// <summary>
    /// Guid.Empty means no override, so Get uses the report's own entity node.
    /// </summary>
    internal Guid EntityIdValue { get; set; }


    public InstantIndicatorDataSource Name(string value)
    {
        this.NameValue = value;

        return this;
    }
    
    /// <summary>
    /// Guid.Parse throws on a malformed string, and the previously set entity stays in place.
    /// </summary>
    public InstantIndicatorDataSource EntityId(string value)
    {
        this.EntityIdValue = Guid.Parse(value);

        return this;
    }
    
    public InstantIndicatorDataSource(DynamicReportGenerationParameters parameters, IServiceProvider serviceProvider)
    {
        this.parameters = parameters;
        this.serviceProvider = serviceProvider;
    }

    public DynamicReportDataSourceResult Get()
    {
        // Fails before any service call, so an unnamed query never reaches the indicator manager.
        ValidationHelper.IsNotNullOrWhiteSpace(NameValue);

        // Entity choice example: with no EntityId call, EntityIdValue is Guid.Empty, so the
        // report's EntityNode.Id is queried. After EntityId("…") the parsed id wins. Start and end
        // always come from the report period.
        IEnumerable<DoubleNamedValue>? measurements = AsyncHelper.RunSynchronously(() => GetInstantIndicatorDataAsync(
            NameValue,
            this.EntityIdValue == Guid.Empty ? this.parameters.EntityNode.Id : this.EntityIdValue,
            this.parameters.Period.StartTime,
            this.parameters.Period.EndTime));

        var dataSamples = BuildDynamicReportDataSamples(measurements);
        // The header has an empty id and empty strings. Only the sample list carries data.
        var information = new DynamicReportTimeSeriesInformation(Guid.Empty,
                                                                 string.Empty,
                                                                 string.Empty,
                                                                 string.Empty,
                                                                 string.Empty, null!);
        
        // The reset runs only when everything above succeeded. An exception earlier leaves Name
        // and EntityId set on the instance.
        this.RestoreToDefaultValues();
        
        return new DynamicReportDataSourceResult(information, dataSamples);
    }
    
    private void RestoreToDefaultValues()
    {
        this.NameValue = null;
        this.EntityIdValue = Guid.Empty;
    }

    private async Task<IEnumerable<DoubleNamedValue>?> GetInstantIndicatorDataAsync(string indicatorName,
                                                                                     Guid entityId,
                                                                                     DateTime startTime,
                                                                                     DateTime endTime)
    {
        IIndicatorManager? indicatorManager = serviceProvider.GetService<IIndicatorManager>();

        return await indicatorManager.GetInstantIndicatorDataAsync(indicatorName, entityId, startTime, endTime);
    }

    private IReadOnlyList<DynamicReportDataSample> BuildDynamicReportDataSamples(IEnumerable<DoubleNamedValue>? dataSamples)
    {
        // An empty result maps to the shared empty array instead of a new list.
        if(!dataSamples.Any())
            return Array.Empty<DynamicReportDataSample>();

        return dataSamples.Select(BuildDynamicReportDataSample).ToList();
    }

    /// <summary>
    /// The ITimeService is resolved again for every sample.
    /// </summary>
    private DynamicReportDataSample BuildDynamicReportDataSample(DoubleNamedValue sample)
    {
        ITimeService? timeService = serviceProvider.GetService<ITimeService>();
        // Validity is reduced to two states: Valid when IsValid is true, otherwise Invalid.
        var validityStatus = sample.IsValid ? DataSampleValidityStatus.Valid : DataSampleValidityStatus.Invalid;

        // A missing value becomes 0.0. Labels are looked up by composed resource keys; for
        // example, quality Good reads "DataSampleQuality_Good".
        return new DynamicReportDataSample
        {
            Time = timeService.ConvertTimeToLocal(sample.Time),
            Value = sample.Value ?? 0.0,
            Quality = new DynamicReportDataSampleStateMetadata(sample.Quality.ToString(), ReportingUIResources.ResourceManager.GetString($"DataSampleQuality_{sample.Quality}")),
            Validity = new DynamicReportDataSampleStateMetadata(validityStatus.ToString(), ReportingUIResources.ResourceManager.GetString($"DataSampleValidityStatus_{validityStatus}")),
        };
    }
}
