/*
 * Lists the sources of one data connector for a system view. It first gathers every scalar time
 * series whose source belongs to that connector. Series found as properties of store entities are
 * named "Entity.Series", with the entity's ancestors as their path. Series not found on any entity
 * are emitted afterwards under their own name, with their own ancestors as the path.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.DataServices;

public static class SystemViewConnectorsSourcesBuilder
{
    public static IEnumerable<SystemViewConnectorSource> BuildSources(IExecutionEntityStore entityStore, Guid connectorId)
    {
        var connector = entityStore.GetEntity<DataConnector>(connectorId);
        // Keyed by the series itself so each match can be removed, which stops a series held by
        // two entities from being yielded twice.
        Dictionary<ScalarTimeSeries, ScalarTimeSeries> allTimeSeries = entityStore.GetEntities<ScalarTimeSeries>().Where(t => t.Source != null && t.Source is IInfluxConnectorSource s && s.DataConnector == connector).ToDictionary(t => t, t => t);
        foreach (var entity in entityStore.Entities)
        {
            var timeSeries = entity.GetPropertiesInstances<ScalarTimeSeries>();
            foreach (var ts in timeSeries)
            {
                if (allTimeSeries.ContainsKey(ts))
                {
                    allTimeSeries.Remove(ts);
                    string tsName = $"{entity.Name}.{ts.Name}";
                    string tsParentPath = BuildFullName(entity);
                    yield return new SystemViewConnectorSource(tsName, (IInfluxConnectorSource)ts.Source, tsParentPath);
                }
            }
        }

        foreach (var ts in allTimeSeries.Values)
        {
            string tsParentPath = BuildFullName(ts);
            yield return new SystemViewConnectorSource(ts.Name, (IInfluxConnectorSource)ts.Source, tsParentPath);
        }
    }

    private static string BuildFullName(EntityBase entity)
    {
        // The entity itself is left out, so a root-level entity yields an empty path.
        List<string> tags = [];

        var tmpEntity = entity.Parent;
        int i = 0;
        while (tmpEntity != null)
        {
            tags.Insert(0, tmpEntity.Name);
            tmpEntity = tmpEntity.Parent;
            // Stops after six ancestors (i runs 0 to 5), so deeper trees lose their topmost levels
            // and the path starts at the farthest ancestor kept.
            if (i++ > 4) break;
        }

        return string.Join(" > ", tags);
    }
}
