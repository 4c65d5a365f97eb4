/*
 * Exports scalar time series whose compute method is the by-priority method to one file. The
 * constructor registers four columns with the shared export behavior: name, GUID, the prioritized
 * source series, and the maximum data age. Export first filters the entities down to those series,
 * then passes them to that behavior, which writes the header row and one content row per series.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Configuration.Export.Definitions;

internal class ScalarTimeSeriesByPrioritySourceTimeSeriesConfigurationEntityExportDefinition : IConfigurationEntityExportDefinition
{
    internal static string FileName => (string)LocalizableString.FromFormatCurrentCulture(ConfigurationResources.ExportDefinitionLabelScalarTimeSeriesByPrioritySourceTimeSeries);

    internal static string HeaderSeriesByPriority => "Series by priority";

    internal static string HeaderDataMaximumAge => "Maximum age of data (seconds)";

    private readonly DefaultConfigurationEntityExportBehavior<ScalarTimeSeries> defaultExportBehavior;

    public ScalarTimeSeriesByPrioritySourceTimeSeriesConfigurationEntityExportDefinition()
    {
        // The order of registration fixes the column order: Name, GUID, Series by priority,
        // Maximum age of data.
        defaultExportBehavior = new DefaultConfigurationEntityExportBehavior<ScalarTimeSeries>()
            .RegisterExportDefinition(ConfigurationExportHelper.HeaderName, (ts) => ts.Name)
            .RegisterExportDefinition(ConfigurationExportHelper.HeaderGuid, ConfigurationExportHelper.GetId)
            .RegisterExportDefinition(HeaderSeriesByPriority, GetSeriesByPriority)
            .RegisterExportDefinition(HeaderDataMaximumAge, GetMaximumAgeOfData);
    }

    public List<ConfigurationExport> Export(IEnumerable<EntityBase> entities)
    {
        return new List<ConfigurationExport>() {
            new ConfigurationExport(defaultExportBehavior.Export(FilterEntities(entities)), FileName)
        };
    }

    /// <summary>
    /// Renders the source series in their listed priority order, each as "parent - name:::id",
    /// joined by "%%%". A series without the by-priority method gives an empty cell.
    /// </summary>
    private static string GetSeriesByPriority(ScalarTimeSeries timeSeries)
    {
        var compute = timeSeries.ComputeMethod as ScalarTimeSeriesByPriorityMethod;
        if (compute == null)
            return string.Empty;

        return string.Join(ConfigurationExportHelper.ObjectsInCollectionSeparator,
            compute.Series.SelectNonNull(serie => ConfigurationExportHelper.GetTimeSeriesId(serie)));
    }

    private static string GetMaximumAgeOfData(ScalarTimeSeries timeSeries)
    {
        var compute = timeSeries.ComputeMethod as ScalarTimeSeriesByPriorityMethod;
        // Example: a maximum age of 15 minutes gives "900". A missing age or method gives an empty
        // cell. ToString() without a culture uses the current culture, so fractional seconds may
        // be written with a comma.
        return compute?.MaximumAgeOfTheData?.TotalSeconds.ToString() ?? string.Empty;
    }

    private static IEnumerable<ScalarTimeSeries> FilterEntities(IEnumerable<EntityBase> entities)
    {
        // Only series computed by priority reach the export, so every row has by-priority data.
        return entities.OfType<ScalarTimeSeries>().Where(series => series.ComputeMethod is ScalarTimeSeriesByPriorityMethod);
    }
}
