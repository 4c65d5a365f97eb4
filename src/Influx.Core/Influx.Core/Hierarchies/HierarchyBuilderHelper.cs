/*
 * Lazily collects scalar time series that an entity reaches through reference properties,
 * following only referenced entities embedded in it. Embedded means their GetRoot is the starting
 * entity itself. The entry point starts from reference properties that are not
 * ScalarTimeSeriesReference, so series the entity references directly are left out.
 * GetEmbeddedSeries then recurses: it yields any ScalarTimeSeries instance and descends into
 * further embedded entities. Reflection runs only as the caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Hierarchies
{
    public static class HierarchyBuilderHelper
    {
        public static IEnumerable<ITimeSeriesBase> GetNestedEmbeddedSeries(IEntityBase entity)
        {
            Type type = entity.GetType();
            PropertyInfo[] array = ReflectionTools.GetProperties(type)
                .Where(p => p.PropertyType.IsReference() && !typeof(ScalarTimeSeriesReference).IsAssignableFrom(p.PropertyType))
                .ToArray();
            foreach (PropertyInfo propertyInfo in array)
            {
                IEntityReference value = (IEntityReference)propertyInfo.GetValue((object)entity);
                // A null reference or an unloaded instance fails the embedded test here, so the
                // property is skipped.
                if (HierarchyBuilderHelper.IsEmbeddedEntity(entity, value))
                {
                    foreach (ITimeSeriesBase timeSeriesBase in HierarchyBuilderHelper.GetEmbeddedSeries(entity, value.Instance))
                    {
                        yield return timeSeriesBase;
                    }
                }
            }
        }

        /// <summary>
        /// root stays the original entity throughout the recursion, so the embedded test always
        /// compares against the top entity, not against the entity currently being walked.
        /// </summary>
        private static IEnumerable<ITimeSeriesBase> GetEmbeddedSeries(
          IEntityBase root,
          IEntityBase entity)
        {
            IEnumerable<PropertyInfo> source = ReflectionTools.GetProperties(entity.GetType()).Where(p => p.PropertyType.IsReference());
            foreach (PropertyInfo propertyInfo in source)
            {
                IEntityReference reference = (IEntityReference)propertyInfo.GetValue((object)entity);
                if (reference != null && reference.Instance != null)
                {
                    // A ScalarTimeSeries is yielded without an embedded test. Other instances are
                    // followed only if embedded, which keeps the walk inside the root's own parts.
                    if (reference.Instance is ScalarTimeSeries scalarTimeSeries)
                    {
                        yield return scalarTimeSeries;
                    }
                    else if (HierarchyBuilderHelper.IsEmbeddedEntity(root, reference))
                    {
                        foreach (ITimeSeriesBase timeSeriesBase in HierarchyBuilderHelper.GetEmbeddedSeries(root, reference.Instance))
                        {
                            yield return timeSeriesBase;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares by object reference: an instance counts as embedded only when its GetRoot
        /// returns the very root object. Null references, unloaded instances, and instances not
        /// derived from EntityBase are never embedded.
        /// </summary>
        private static bool IsEmbeddedEntity(IEntityBase root, IEntityReference reference)
        {
            if (reference != null && reference.Instance != null && reference.Instance is EntityBase instance)
            {
                return (object)instance.GetRoot() == (object)root;
            }
            return false;
        }
    }
}
