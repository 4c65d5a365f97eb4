/*
 * Names export definitions and serves their results; Register returns the manager, so several
 * registrations can be chained before exports are listed or downloaded for a query.
 */
using System.Collections.Generic;

namespace FendaVia.Influx.Configuration.Export;

public interface IConfigurationExportManager
{
    IConfigurationExportManager Register(string name, IConfigurationEntityExportDefinition definition);
    IEnumerable<ConfigurationExportInfo> GetAvailableExports();
    AsyncFileProcessorResult DownloadExportsResult(ConfigurationExportQuery query);
}
