/*
 * Contract that turns a set of entities into a list of configuration export items.
 */
using FendaVia.Em2s;
using System.Collections.Generic;

namespace FendaVia.Influx.Configuration.Export;

public interface IConfigurationEntityExportDefinition
{
    List<ConfigurationExport> Export(IEnumerable<EntityBase> entities);
}
