/*
 * Decides whether a hierarchy node, or anything below it, leads to time series data. The two
 * HasTimeSeries overloads run the same chain of checks on the node's entity and return at the
 * first one that holds. One overload takes the Em2s node type and the other takes the local
 * EntityHierarchyNode. If no check holds, they recurse into children that are entity nodes. The
 * checks cover the entity's own scalar series reference properties, series in the supplied list
 * whose ParentId is the entity, attachment mappings held by an InfluxEntity, and mappings in the
 * list owned by the entity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Hierarchies
{
    public static class EntityHierarchyNodeExtensions
    {
        /// <summary>
        /// Each check returns as soon as it holds. The entities list is scanned again for every
        /// node the recursion visits, so a deep tree with a long list repeats that work at each
        /// level.
        /// </summary>
        public static bool HasTimeSeries(
          this FendaVia.Em2s.Hierarchies.EntityHierarchyNode node,
          FendaVia.Em2s.Metadata.IModelMetadata modelMetaData,
          ReadOnlyCollection<FendaVia.Em2s.EntityBase> entities)
        {
            FendaVia.Em2s.ValidationHelper.IsNotNull(node);
            FendaVia.Em2s.ValidationHelper.IsNotNull(modelMetaData);
            if (IsEntityWithTimeSeries(modelMetaData, node.Entity))
            {
                return true;
            }

            if (HasDirectChildrenSeries(entities, node.Entity))
            {
                return true;
            }

            if (HasExtensionTimeSeries(modelMetaData, node.Entity))
            {
                return true;
            }

            if (HasAttachedSerie(entities, node.Entity))
            {
                return true;
            }

            if (HasAttachedEntityWithTimeSeries(entities, node.Entity))
            {
                return true;
            }
            // OfType skips children that are not entity nodes, so their subtrees are never
            // searched. Any stops at the first child whose subtree has series.
            return ((IEnumerable<FendaVia.Em2s.Hierarchies.EntityHierarchyNode>)((IEnumerable)((FendaVia.Em2s.Hierarchies.HierarchyNode)node).Children).OfType<FendaVia.Em2s.Hierarchies.EntityHierarchyNode>()).Any<FendaVia.Em2s.Hierarchies.EntityHierarchyNode>((System.Func<FendaVia.Em2s.Hierarchies.EntityHierarchyNode, bool>)(child => EntityHierarchyNodeExtensions.HasTimeSeries(child, modelMetaData, entities)));
        }

        /// <summary>
        /// Works like the Em2s overload, except that series added to the node through
        /// AdditionalTimeSeries count first. Recursion goes through the local node type. The
        /// entities list is only used once the cheaper checks on the entity have failed.
        /// </summary>
        public static bool HasTimeSeries(
          this EntityHierarchyNode node,
          FendaVia.Em2s.Metadata.IModelMetadata modelMetaData,
          IReadOnlyCollection<FendaVia.Em2s.EntityBase> entities)
        {
            FendaVia.Em2s.ValidationHelper.IsNotNull(node);
            FendaVia.Em2s.ValidationHelper.IsNotNull(modelMetaData);

            // The HierarchyNode constructor creates this list empty, so a node counts here only if
            // series were added to it.
            if (node.AdditionalTimeSeries.Any<FendaVia.Em2s.TimeSeries.ITimeSeriesBase>())
            {
                return true;
            }

            if (IsEntityWithTimeSeries(modelMetaData, node.Entity))
            {
                return true;
            }

            if (HasDirectChildrenSeries(entities, node.Entity))
            {
                return true;
            }

            if (HasExtensionTimeSeries(modelMetaData, node.Entity))
            {
                return true;
            }

            if (HasAttachedSerie(entities, node.Entity))
            {
                return true;
            }

            if (HasAttachedEntityWithTimeSeries(entities, node.Entity))
            {
                return true;
            }
            return ((IEnumerable<EntityHierarchyNode>)((IEnumerable)node.Children).OfType<EntityHierarchyNode>()).Any<EntityHierarchyNode>((Func<EntityHierarchyNode, bool>)(child => EntityHierarchyNodeExtensions.HasTimeSeries(child, modelMetaData, entities)));
        }

        /// <summary>
        /// Returns true only when the entity is an InfluxEntity with IsHidden set. Any other entity
        /// type counts as visible.
        /// </summary>
        public static bool IsHidden(this FendaVia.Em2s.Hierarchies.EntityHierarchyNode node)
        {
            FendaVia.Em2s.ValidationHelper.IsNotNull(node);
            if ((object)node.Entity is InfluxEntity influxEntity)
            {
                var entity = influxEntity;
                if (entity != null && entity.IsHidden)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the model metadata for the entity's runtime type, not its declared type. It returns
        /// true if any entity-reference property holds a resolved scalar series.
        /// </summary>
        private static bool IsEntityWithTimeSeries(
          FendaVia.Em2s.Metadata.IModelMetadata modelMetaData,
          FendaVia.Em2s.IEntityBase entity)
        {
            FendaVia.Em2s.ValidationHelper.IsNotNull(modelMetaData);
            FendaVia.Em2s.ValidationHelper.IsNotNull(entity);
            return ((IEnumerable<FendaVia.Em2s.Metadata.PropertyMetadata>)modelMetaData.GetTypeMetadata(((object)entity).GetType()).Properties).Any<FendaVia.Em2s.Metadata.PropertyMetadata>((System.Func<FendaVia.Em2s.Metadata.PropertyMetadata, bool>)(property => IsTimeSeriesReferenceProperty(property, entity)));
        }

        private static bool IsTimeSeriesReferenceProperty(
          PropertyMetadata property,
          IEntityBase entity)
        {
            FendaVia.Em2s.ValidationHelper.IsNotNull(property);
            FendaVia.Em2s.ValidationHelper.IsNotNull(entity);
            if (!property.IsEntityReference)
            {
                return false;
            }
            object obj = property.GetValue(entity);
            if (obj == null)
            {
                return false;
            }
            // A reference to any other entity type, or one whose Instance is not loaded, does not
            // count.
            FendaVia.Em2s.EntityReference<ScalarTimeSeries> entityReference = obj as FendaVia.Em2s.EntityReference<FendaVia.Em2s.TimeSeries.ScalarTimeSeries>;
            return entityReference != null && entityReference.Instance != null;
        }

        /// <summary>
        /// True when some time series in the list names this entity as its parent by Id. A series
        /// with no ParentId never matches.
        /// </summary>
        private static bool HasDirectChildrenSeries(
          IReadOnlyCollection<FendaVia.Em2s.EntityBase> entities,
          FendaVia.Em2s.IEntityBase entity)
        {
            return ((IEnumerable<FendaVia.Em2s.TimeSeries.ITimeSeriesBase>)((IEnumerable)entities).OfType<FendaVia.Em2s.TimeSeries.ITimeSeriesBase>()).Any<FendaVia.Em2s.TimeSeries.ITimeSeriesBase>((System.Func<FendaVia.Em2s.TimeSeries.ITimeSeriesBase, bool>)(series =>
            {
                Guid? parentId = ((FendaVia.Em2s.IEntityBase)series).ParentId;
                Guid id = entity.Id;
                if (!parentId.HasValue)
                {
                    return false;
                }

                return parentId.GetValueOrDefault() == id;
            }));
        }

        private static bool HasAttachedEntityWithTimeSeries(
          IReadOnlyCollection<FendaVia.Em2s.EntityBase> entities,
          FendaVia.Em2s.IEntityBase entity)
        {
            // Mappings are matched to their owner by object reference, not by Id. The method then
            // asks whether any series in the list has such a mapping as its direct parent. Only
            // one level below the mapping is checked.
            return ((IEnumerable<FendaVia.Em2s.AttachedEntityMapping>)((IEnumerable)entities).OfType<FendaVia.Em2s.AttachedEntityMapping>().Where<FendaVia.Em2s.AttachedEntityMapping>((System.Func<FendaVia.Em2s.AttachedEntityMapping, bool>)(e => (object)e.OwnerEntity == (object)entity))).Any<FendaVia.Em2s.AttachedEntityMapping>((System.Func<FendaVia.Em2s.AttachedEntityMapping, bool>)(attachedEntity => EntityHierarchyNodeExtensions.HasDirectChildrenSeries(entities, attachedEntity)));
        }

        /// <summary>
        /// Looks at the entity's own mappings rather than the list. Any scalar series mapping
        /// counts, whatever its TimeSeries value. An entity mapping counts only if the mapping
        /// object itself has a resolved scalar series reference property. Entities that are not
        /// InfluxEntity return false.
        /// </summary>
        private static bool HasExtensionTimeSeries(
          FendaVia.Em2s.Metadata.IModelMetadata modelMetaData,
          FendaVia.Em2s.IEntityBase entity)
        {
            if (!(entity is InfluxEntity influxEntity))
            {
                return false;
            }
            bool flag1 = influxEntity.GetAttachedScalarTimeSeriesMappings().Any<FendaVia.Em2s.AttachedScalarTimeSeriesMapping>();
            bool flag2 = influxEntity.GetAttachedEntityMappings().Any<FendaVia.Em2s.AttachedEntityMapping>((System.Func<FendaVia.Em2s.AttachedEntityMapping, bool>)(mapping => IsEntityWithTimeSeries(modelMetaData, (IEntityBase)mapping)));
            return flag1 || flag2;
        }

        private static bool HasAttachedSerie(
          IReadOnlyCollection<FendaVia.Em2s.EntityBase> entities,
          FendaVia.Em2s.IEntityBase entity)
        {
            // Unlike HasExtensionTimeSeries, this checks mappings found in the list and requires
            // TimeSeries to be set. Ownership is again compared by reference.
            return ((IEnumerable<FendaVia.Em2s.AttachedScalarTimeSeriesMapping>)((IEnumerable)entities).OfType<FendaVia.Em2s.AttachedScalarTimeSeriesMapping>()).Any<FendaVia.Em2s.AttachedScalarTimeSeriesMapping>((System.Func<FendaVia.Em2s.AttachedScalarTimeSeriesMapping, bool>)(aem => (object)((FendaVia.Em2s.AttachedEntityMapping)aem).OwnerEntity == (object)entity && aem.TimeSeries != null));
        }
    }
}
