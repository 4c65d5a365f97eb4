/*
 * Exports publications to one file with a name column and a time series ids column.
 * Non-publication entities are ignored. Rows are grouped by publication kind: scalar publications
 * first, then spatial ones, then those sent to NetCDF, whatever their order in the input. Each row
 * lists the ids of the publication's time series, joined by the collection separator.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;

namespace FendaVia.Influx.Configuration.Export.Definitions;

public class PublishedTimeSeriesConfigurationEntityExportDefinition : IConfigurationEntityExportDefinition
{
    public static string HeaderTimeSeriesIds => "Time series ids";

    /// <summary>
    /// The file label is resolved from resources in the current culture each time it is read.
    /// </summary>
    internal static string FileName => (string)LocalizableString.FromFormatCurrentCulture(ConfigurationResources.ExportDefinitionLabelPublishedTimeSeries);


    public List<ConfigurationExport> Export(IEnumerable<EntityBase> entities)
    {
        // The header row is added even when no publication matches, so the file then holds only
        // the header.
        List<ConfigurationExportLine> lines = new List<ConfigurationExportLine>() { GetHeader() };

        var publications = entities.OfType<PublicationBase>();

        var scalarTimeSeries = publications.OfType<PublicationScalarTimeSeries>();
        lines.AddRange(scalarTimeSeries.Select(GetLine));

        var spatialTimeSeries = publications.OfType<PublicationSpatialTimeSeries>();
        lines.AddRange(spatialTimeSeries.Select(GetLine));

        var spatialToNetCdfTimeSeries = publications.OfType<PublicationSpatialTimeSeriesToNetCDF>();
        lines.AddRange(spatialToNetCdfTimeSeries.Select(GetLine));

        return new List<ConfigurationExport>(){
            new ConfigurationExport(lines, FileName)
        };
    }

    private ConfigurationExportLine GetHeader()
    {
        return new ConfigurationExportLine(new List<string>(){
            ConfigurationExportHelper.HeaderName,
            HeaderTimeSeriesIds
        });
    }

    private ConfigurationExportLine GetLine(PublicationScalarTimeSeries series)
    {
        // Entries that have no time series give a null id through "?.". Example: ids A and B are
        // written as "A%%%B".
        return new ConfigurationExportLine(new List<string>(){
            series.Name,
            string.Join(ConfigurationExportHelper.ObjectsInCollectionSeparator,
                series.TimeSeries.SelectNonNull(s => s.TimeSeries?.Id))
        });
    }
    private ConfigurationExportLine GetLine(PublicationSpatialTimeSeries series)
    {
        // Same row layout as the scalar publication row.
        return new ConfigurationExportLine(new List<string>(){
            series.Name,
            string.Join(ConfigurationExportHelper.ObjectsInCollectionSeparator,
                series.TimeSeries.SelectNonNull(s => s.TimeSeries?.Id))
        });
    }
    private ConfigurationExportLine GetLine(PublicationSpatialTimeSeriesToNetCDF series)
    {
        // Same row layout as the scalar publication row.
        return new ConfigurationExportLine(new List<string>(){
            series.Name,
            string.Join(ConfigurationExportHelper.ObjectsInCollectionSeparator,
                series.TimeSeries.SelectNonNull(s => s.TimeSeries?.Id))
        });
    }
}
