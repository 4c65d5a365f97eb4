/*
 * Wraps one store entity as a hierarchy node whose label is the entity's name and whose Id is the
 * entity's Id. Time-series entities are rejected with an InvalidOperationException, so a time
 * series never appears as a node.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Hierarchies
{
    public class EntityHierarchyNode : HierarchyNode
    {
        private readonly IEntityBase entity;

        public EntityHierarchyNode(IEntityBase entity)
            : base(LocalizableString.FromString(entity.Name))
        {
            ValidationHelper.IsNotNull(entity);

            if (entity is ITimeSeriesBase)
            {
                throw new InvalidOperationException(HierarchyResources.TimeSeriesIsNotAllowedAsEntityNode);
            }

            this.Id = entity.Id;
            this.entity = entity;
        }

        public IEntityBase Entity
        {
            get { return entity; }
        }
    }
}
