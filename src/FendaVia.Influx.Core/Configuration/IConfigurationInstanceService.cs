/*
 * Re-saves every child entity of the entity with the given ID.
 */
using System;

namespace FendaVia.Influx.Configuration;

public interface IConfigurationInstanceService
{
    void ResaveAllChildEntities(Guid entityId);
}
