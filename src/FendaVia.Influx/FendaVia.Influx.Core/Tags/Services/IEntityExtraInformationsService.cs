/*
 * Declares a registry of tag and attribute callbacks, generic on an entity type T, together with
 * the queries that read them back for an array of entities at a given TimeContext. Each
 * registration takes a callback over a TagContext or an AttributeContext. Each query returns a
 * sequence of EntityTags or EntityAttributes.
 */
using System;
using System.Collections.Generic;
using FendaVia.Em2s;
using FendaVia.Influx.Client;

namespace FendaVia.Influx.Tags
{
    public interface IEntityExtraInformationsService
    {
        void RegisterTag<T>(Action<TagContext> registrationMethod);
        IEnumerable<EntityTags> GetTags(IEntityBase[] entities, TimeContext timeContext);

        void RegisterAttribute<T>(Action<AttributeContext> registrationMethod);
        IEnumerable<EntityAttributes> GetAttributes(IEntityBase[] entities, TimeContext timeContext);
    }
}
