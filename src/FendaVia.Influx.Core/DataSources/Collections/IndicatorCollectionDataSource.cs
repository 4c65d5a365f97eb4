/*
 * Builds one time-series entry for each child or descendant entity of the queried node. Each entry
 * pairs the entity with a scalar indicator data source for the configured indicator. GetData first
 * calls GetChildrenEntities. That method needs the query's node entity id, looks up
 * ChildrenEntityTypeName in the model metadata, and keeps only the default-hierarchy entities of
 * that CLR type. For data-contract serialization, the aggregation period is written as an
 * invariant-culture string before serializing and parsed back after deserializing.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Metadata;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Indicators;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Client
{
    public class IndicatorCollectionDataSource : DataSource, ICollectionDataSource
    {
        /// <summary>
        /// Serialized in place of AggregationPeriod, as invariant-culture text; it holds a value
        /// only between the serialization callbacks and is cleared after a successful parse.
        /// </summary>
        [DataMember(Name = "aggregationPeriod")]
        private string serializedAggregationPeriod;

        public IndicatorCollectionDataSource()
        {
            this.IncludeAllDescendants = false;
        }

        public string ChildrenEntityTypeName { get; set; }

        public bool IncludeAllDescendants { get; set; }

        public string IndicatorIdentifier { get; set; }

        public InfluxPeriodSpan AggregationPeriod { get; set; }

        public TimeSeriesCollectionResultItem[] GetData(IInfluxDataSourceContext context, WebDataQuery query)
        {
            InfluxEntity[] childrenEntities = this.GetChildrenEntities(context, query);

            var items = new List<TimeSeriesCollectionResultItem>();

            var indicatorManager = context.GetService<IIndicatorManager>();

            foreach (InfluxEntity entity in childrenEntities)
            {
                // The definition is looked up by each entity's runtime type, so children of
                // different derived types can resolve the same identifier to different
                // definitions.
                Indicator indicatorDefinition = indicatorManager.GetIndicator(entity.GetType(), this.IndicatorIdentifier);

                var dataSource = new ScalarIndicatorDataSource()
                {
                    IndicatorIdentifier = this.IndicatorIdentifier,
                    IndicatorEntityId = entity.Id,
                    AggregationPeriod = this.AggregationPeriod.ToTimeSpan()
                };

                var details = new TimeSeriesDetails(new ClientTimeSeriesInformation(indicatorDefinition, entity), dataSource);
                items.Add(new TimeSeriesCollectionResultItem(entity, details));
            }

            return items.ToArray();
        }

        public InfluxEntity[] GetChildrenEntities(IInfluxDataSourceContext context, WebDataQuery query)
        {
            query.CheckNodeEntityIdNotNull();

            IModelMetadata metaData = context.GetService<IModelMetadata>();
            TypeMetadataBase childEntityMetadata = GetEntityMetadata(metaData, this.ChildrenEntityTypeName);

            List<InfluxEntity> childrenEntities;
            // Descendants covers the whole subtree under the node, while the other branch uses
            // only direct children in the default hierarchy; both then keep only instances of the
            // metadata's CLR type.
            if (this.IncludeAllDescendants)
            {
                childrenEntities = context.HierarchyService.GetDescendantsUsingDefaultHierarchy(query.EntityId.Value)
                    .AsQueryable()
                    .DynamicOfType(childEntityMetadata.ClrType)
                    .Cast<InfluxEntity>()
                    .ToList();
            }
            else
            {
                childrenEntities = context.HierarchyService.GetChildrenEntitiesUsingDefaultHierarchy(query.EntityId.Value)
                    .AsQueryable()
                    .DynamicOfType(childEntityMetadata.ClrType)
                    .Cast<InfluxEntity>()
                    .ToList();
            }

            return childrenEntities.ToArray();
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            this.serializedAggregationPeriod = this.AggregationPeriod.ToString(CultureInfo.InvariantCulture);
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // A missing or blank string leaves AggregationPeriod at its current value instead of
            // trying to parse it.
            if (!string.IsNullOrWhiteSpace(this.serializedAggregationPeriod))
            {
                this.AggregationPeriod = InfluxPeriodSpan.Parse(this.serializedAggregationPeriod, CultureInfo.InvariantCulture);
                this.serializedAggregationPeriod = null;
            }
        }
    }
}
