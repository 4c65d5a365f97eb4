/*
 * Finds the configuration versions that match the given criteria.
 */
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Configuration;

public interface IConfigurationService
{
    ConfigurationVersion[] FindVersions(ConfigurationVersionCriteria criteria);
}
