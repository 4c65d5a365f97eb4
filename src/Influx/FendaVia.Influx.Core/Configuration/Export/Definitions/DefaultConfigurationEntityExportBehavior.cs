/*
 * Builds a table from header-to-delegate registrations: each registered header becomes a column,
 * and Export writes a header row followed by one row per entity. The header row and every content
 * row enumerate the same dictionary, so each cell lines up under its header.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Configuration.Export.Definitions;

public sealed class DefaultConfigurationEntityExportBehavior<T>
where T : class
{
    /// <summary>
    /// Returns itself so that registrations can be chained.
    /// </summary>
    public DefaultConfigurationEntityExportBehavior<T> RegisterExportDefinition(string header, Func<T, string> exportDefinition)
    {
        // Registering a header again replaces its delegate, so a header never produces two
        // columns.
        if (exportDefinitionByHeader.ContainsKey(header))
        {
            exportDefinitionByHeader[header] = exportDefinition;
        }
        else
        {
            exportDefinitionByHeader.Add(header, exportDefinition);
        }
        return this;
    }

    public List<ConfigurationExportLine> Export(IEnumerable<T> entities)
    {
        List<ConfigurationExportLine> lines = new List<ConfigurationExportLine>() { GetHeader() };
        List<ConfigurationExportLine> times = GetContentLines(entities);
        lines.AddRange(times);
        return lines;
    }

    private List<ConfigurationExportLine> GetContentLines(IEnumerable<T> entities)
    {
        // The cells of each row come from calling every registered delegate on that entity, in the
        // dictionary's enumeration order.
        return entities.Select(entity =>
            new ConfigurationExportLine(
            exportDefinitionByHeader.Select((kvp) => CallAndSanitize(kvp.Value, entity)).ToList())
            ).ToList();
    }
    
    private string CallAndSanitize(Func<T, string> exportDefinition, T entity)
    {
        string? content = exportDefinition.Invoke(entity);
        // A delegate that returns null yields an empty cell, so no row holds null cells.
        return content == null ? string.Empty : content;
    }

    private ConfigurationExportLine GetHeader()
    {
        return new ConfigurationExportLine(exportDefinitionByHeader.Keys.Select(key => key).ToList());
    }

    private readonly Dictionary<string, Func<T, string>> exportDefinitionByHeader = new Dictionary<string, Func<T, string>>();
}
