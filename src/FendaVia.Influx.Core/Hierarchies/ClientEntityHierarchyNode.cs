/*
 * Builds the serializable client view of one entity node in a hierarchy. It collects the entity's
 * time series from three sources: properties found by reflection, children held in the execution
 * entity store, and attached scalar mappings when the entity is an InfluxEntity. It then filters
 * and deduplicates them and wraps each with edit and import rights checked against the entity.
 * Next it merges the node's additional time series, whose rights are checked against each series'
 * own ancestor, and finally adds the scalar indicators registered for the entity's type.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Indicators;
using Lordetro.Em2s.Application.Authorization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Hierarchies
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    public class ClientEntityHierarchyNode : ClientHierarchyNode
    {
        public ClientEntityHierarchyNode(EntityHierarchyNode node, IAuthorizationChecker authorizationChecker, IExecutionEntityStore executionEntityStore, IIndicatorManager indicatorManager)
            : base(node, authorizationChecker)
        {
            // The base constructor has already run by this point, so it has already checked node
            // and authorizationChecker and filled TimeSeries once.
            ValidationHelper.IsNotNull(node);

            var entity = node.Entity;

            Indicators = new List<ClientIndicatorHierarchyNode>();

            // The attribute is looked up with inherit set to false, so the entity's concrete type
            // must carry its own DataContract attribute, otherwise dtAttr is null. For namespace
            // "ns" with no Name set, the result is "ns/" followed by the CLR type name.
            var dtAttr = entity.GetType().GetCustomAttribute<DataContractAttribute>(false);
            EntityTypeName = string.Format(
                CultureInfo.InvariantCulture,
                "{0}/{1}",
                dtAttr.Namespace,
                string.IsNullOrWhiteSpace(dtAttr.Name) ? entity.GetType().Name : dtAttr.Name);
            // entity type
            EntityType = entity.GetType().FullName;

            // time series
            var timeSeriesList = GetEmbeddedTimeSeries(entity)
                .ToList();
            // Store children are appended after the embedded property values, so the same series
            // may appear twice until Distinct runs below.
            timeSeriesList.AddRange(executionEntityStore.GetChildren<ITimeSeriesBase>(entity));

            // attached scalar time series
            if (node.Entity is InfluxEntity influxEntity)
            {
                // Attached mappings contribute only their TimeSeries member; the mapping objects
                // themselves are not kept.
                var attachedTimeSeriesList = influxEntity.GetAttachedScalarTimeSeriesMappings();
                timeSeriesList.AddRange(attachedTimeSeriesList.Select(a => a.TimeSeries));
            }

            // authorization process
            var canEdit = AuthorizationCheckerHelper.CanEditAndValidateTimeSeriesData(authorizationChecker, entity.Id);
            // The asynchronous permission check is blocked on synchronously because a constructor
            // cannot await.
            var canImport = authorizationChecker.IsGrantedAsync(PlatformHierarchicalPermissions.TimeSeriesManualDataEntry, new SecurableHierarchyNode(entity.Id)).ConfigureAwait(false).GetAwaiter().GetResult();

            // Sorting happens before filtering and Distinct, so the list comes out in name order.
            // Distinct uses the series' own equality, so a series reached through more than one
            // source is kept once.
            var list = timeSeriesList
                .OrderBy(e => e.Name)
                .Where(t => !typeof(KeyValueTableTimeSeries).IsAssignableFrom(t.GetType())) // hide KeyValueTable time series
                .Distinct()
                .Select(ts => new ClientTimeSeriesHierarchyNode(ts, canEdit, canImport))
                .ToList();

            // Additional series are checked against their ancestor rather than this entity, so
            // their rights can differ from the entity's own series.
            foreach (var additionalSerie in node.AdditionalTimeSeries.OfType<TimeSeriesBase>())
            {
                var tsAncestor = additionalSerie.GetAncestor();
                var canEditAdditionalTs = AuthorizationCheckerHelper.CanEditAndValidateTimeSeriesData(authorizationChecker, tsAncestor.Id);
                var canImportAdditionalTs = authorizationChecker.IsGrantedAsync(PlatformHierarchicalPermissions.TimeSeriesManualDataEntry, new SecurableHierarchyNode(tsAncestor.Id)).ConfigureAwait(false).GetAwaiter().GetResult();
                // SingleOrDefault expects at most one entry per Id in the list, and throws if two
                // entries share an Id.
                var sameTs = list.SingleOrDefault(e => e.Id == additionalSerie.Id);

                // A series not already listed is appended with its ancestor-based rights. These
                // appended entries go to the end, outside the name order.
                if (sameTs == null)
                {
                    list.Add(new ClientTimeSeriesHierarchyNode(additionalSerie, canEditAdditionalTs, canImportAdditionalTs));
                    continue;
                }

                // An existing entry is replaced only when it is read-only here and the ancestor
                // grants edit. For example, an entry with CanEdit false and canEditAdditionalTs
                // true is swapped, while the reverse case keeps the existing entry.
                if (!sameTs.CanEdit && canEditAdditionalTs)
                {
                    list.Remove(sameTs);
                    list.Add(new ClientTimeSeriesHierarchyNode(additionalSerie, canEditAdditionalTs, canImportAdditionalTs));
                }
            }

            // This replaces the list the base constructor built from the same additional series,
            // so only the merged list is serialized.
            TimeSeries = new List<ClientTimeSeriesHierarchyNode>();
            TimeSeries.AddRange(list);

            // indicators
            var indicators = indicatorManager.GetIndicators(entity.GetType())
                .OfType<ScalarIndicator>()
                .Select(i => new ClientIndicatorHierarchyNode(entity, i))
                .OrderBy(i => i.Name);
            Indicators.AddRange(indicators);
        }

        [DataMember]
        public string EntityTypeName { get; set; }

        [DataMember]
        public string EntityType { get; set; }

        [DataMember]
        public List<ClientIndicatorHierarchyNode> Indicators { get; set; }

        /// <summary>
        /// Yields lazily the non-null values of the visible time series properties found on the
        /// entity's type hierarchy.
        /// </summary>
        private static IEnumerable<ITimeSeriesBase> GetEmbeddedTimeSeries(IEntityBase entity)
        {
            var properties = GetTimeSeriesProperties(entity.GetType());
            foreach (var property in properties)
            {
                var timeSeries = ((ITimeSeriesBase)property.GetValue(entity, null));
                if (timeSeries == null)
                {
                    continue;
                }

                yield return timeSeries;
            }
        }

        /// <summary>
        /// Walks from the given type up to System.Object, querying each level with DeclaredOnly so
        /// private properties of base classes are included too. Union removes any PropertyInfo
        /// repeated across levels. Properties whose type is not assignable to ITimeSeriesBase, or
        /// that carry HideTimeSeriesInHierarchyAttribute, are skipped.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetTimeSeriesProperties(Type objectType)
        {
            // Recursion stops at System.Object, which declares no time series properties.
            if (objectType == typeof(object))
            {
                yield break;
            }
            var props = objectType
                .GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Union(GetTimeSeriesProperties(objectType.BaseType));
            var matchingProperties = props.Where(p => typeof(ITimeSeriesBase).IsAssignableFrom(p.PropertyType));

            foreach (var p in matchingProperties)
            {
                // The attribute type is matched exactly, so an attribute subclassing
                // HideTimeSeriesInHierarchyAttribute does not hide the property.
                var hideTimeSeriesAttribute = p.CustomAttributes.Any(a => a.AttributeType == typeof(HideTimeSeriesInHierarchyAttribute));
                if (!hideTimeSeriesAttribute)
                {
                    yield return p;
                }
            }
        }
    }
}
