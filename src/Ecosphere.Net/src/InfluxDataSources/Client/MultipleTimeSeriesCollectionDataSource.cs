/*
 * Builds, for the node entity named by a query, one entry per child entity that holds at least one
 * of the configured time series, and saves and restores its settings as XML. GetData first calls
 * GetScalarTimeSeries, which picks children of the configured type and looks up each name in
 * TimeSeriesPropertyNames on each child. GetData then wraps every series found in its own
 * UDScalarTimeSeriesDataSource carrying this object's sampling, aggregation, scaling and shift
 * settings. TimeSeriesPropertyNames must be set before GetScalarTimeSeries or
 * SerializeConfiguration runs, because both loop over it and a foreach over a null array throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Linq;

using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;

using FendaVia.Em2s;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Client
{
    /// <summary>
    /// Provides un multiple time series tables from influx for a given scada component entity. Instantiates an XML
    /// serializable query parameters object.
    /// </summary>
    public class MultipleTimeSeriesCollectionDataSource
        : TimeSeriesCollectionDataSource, ICollectionDataSource
    {
        /// <summary>
        /// Defaults give raw observed samples over a one-hour period with no shift, and identity
        /// scaling: each value times 1.0 plus 0.0 is unchanged.
        /// </summary>
        public MultipleTimeSeriesCollectionDataSource()
        {
            this.IncludeAllDescendants = false;
            this.Aggregation = AggregationFunction.None;
            this.DataSamplesType = DataSamplesTypes.Observed;
            this.AggregationPeriod = InfluxPeriodSpan.FromHours(1);
            this.TimeShift = TimeSpan.Zero;
            this.DataOffset = 0.0;
            this.DataScale = 1.0;
        }

        /// <summary>
        /// The names are looked up on each child in this order, which also sets the order of that
        /// child's series; names a child lacks are skipped.
        /// </summary>
        public string[] TimeSeriesPropertyNames { get; set; }

        /// <summary>
        /// Each tuple from GetScalarTimeSeries becomes one result item, so an entity appears at
        /// most once, with all its series together.
        /// </summary>
        public TimeSeriesCollectionResultItem[] GetData(IInfluxDataSourceContext context, WebDataQuery query)
        {
            var se = this.GetScalarTimeSeries(context, query);
            var resultItems = new List<MultipleTimeSeriesCollectionResultItem>();
            foreach (var result in se)
            {
                var entity = result.Item1;
                var scalarTimeSeriesArray = result.Item2;
                var details = new List<TimeSeriesDetails>();
                foreach (var scalarTimeSeries in scalarTimeSeriesArray)
                {
                    // Every series gets its own data source with the same settings, so all
                    // children share one scaling, offset, shift and aggregation; the period is
                    // converted from InfluxPeriodSpan to TimeSpan here.
                    var dataSource = new UDScalarTimeSeriesDataSource(scalarTimeSeries)
                    {
                        DataSamplesType = DataSamplesType,
                        Aggregation     = Aggregation,
                        AggregationPeriod   = AggregationPeriod.ToTimeSpan(),
                        DataScale       = DataScale,
                        DataOffset      = DataOffset,
                        TimeShift       = TimeShift
                    };
                    var detail = new TimeSeriesDetails(new ClientTimeSeriesInformation(scalarTimeSeries), dataSource);
                    details.Add(detail);
                }

                resultItems.Add(new MultipleTimeSeriesCollectionResultItem(entity, details.ToArray()));
            }

            return resultItems.ToArray();
        }

        /// <summary>
        /// The attribute names written here must match those read in DeserializeConfiguration,
        /// since the two methods round-trip the configuration.
        /// </summary>
        protected override void SerializeConfiguration(XElement configuration)
        {
            base.SerializeConfiguration(configuration);

            configuration.AddAttribute("ChildrenEntityTypeName", this.ChildrenEntityTypeName);
            configuration.AddAttribute("IncludeAllDescendants", this.IncludeAllDescendants);
            
            configuration.AddAttribute("DataSamplesType", this.DataSamplesType);
            configuration.AddAttribute("Aggregation", this.Aggregation);
            configuration.AddAttribute("AggregationPeriod", this.AggregationPeriod);
            configuration.AddAttribute("DataScale", this.DataScale);
            configuration.AddAttribute("DataOffset", this.DataOffset);
            configuration.AddAttribute("TimeShift", this.TimeShift);

            // Each name becomes a Property child with a Name attribute, which
            // DeserializeConfiguration reads back through Descendants("Property").
            var timeSeriesPropertyNamesElement = configuration.CreateElement("TimeSeriesPropertyNames");
            foreach (var p in this.TimeSeriesPropertyNames)
            {
                var timeSeriesPropertyNameElement = timeSeriesPropertyNamesElement.CreateElement("Property");
                timeSeriesPropertyNameElement.AddAttribute("Name", p);
            }
        }

        protected override void DeserializeConfiguration(XElement configuration)
        {
            base.DeserializeConfiguration(configuration);

            this.ChildrenEntityTypeName = configuration.GetStringAttribute("ChildrenEntityTypeName");

            var includeAllDescendants = configuration.GetBooleanAttribute("IncludeAllDescendants", false);
            this.IncludeAllDescendants = includeAllDescendants;

            this.DataSamplesType    = configuration.GetEnumValue<DataSamplesTypes>("DataSamplesType");
            this.Aggregation        = configuration.GetEnumValue<AggregationFunction>("Aggregation");
            // When the attribute is absent the period falls back to one day, not the constructor's
            // one hour.
            this.AggregationPeriod  = configuration.GetPeriodSpanAttribute("AggregationPeriod", InfluxPeriodSpan.FromDays(1));
            // The value is read as a number of seconds, for example 3600 gives one hour; the
            // .Value call means the attribute must yield a value.
            this.TimeShift          = TimeSpan.FromSeconds(
                    configuration.GetDoubleAttribute("TimeShift").Value);
            this.DataScale          = configuration.GetDoubleAttribute("DataScale", 1.0);
            this.DataOffset         = configuration.GetDoubleAttribute("DataOffset", 0.0);

            var timeSeriesPropertyNames = new List<string>();
            // Descendants matches Property elements at any depth under the configuration, and an
            // element without a Name attribute adds an empty string to the list.
            foreach (var timeSeriesPropertyNameElement in configuration.Descendants("Property"))
            {
                var timeSeriesPropertyName = timeSeriesPropertyNameElement.GetStringAttribute("Name", String.Empty);
                timeSeriesPropertyNames.Add(timeSeriesPropertyName);
            }

            this.TimeSeriesPropertyNames = timeSeriesPropertyNames.ToArray();
        }

        /// <summary>
        /// A data-contract deserializer does not run the constructor, so these assignments supply
        /// the defaults for members missing from the payload.
        /// </summary>
        [System.Runtime.Serialization.OnDeserializing]
        void OnDeserializing(System.Runtime.Serialization.StreamingContext context)
        {
            this.Aggregation = AggregationFunction.None;
            this.DataSamplesType = DataSamplesTypes.Observed;
            this.DataScale = 1.0;
            this.DataOffset = 0.0;
        }
        
        public Tuple<InfluxEntity, ScalarTimeSeries[]>[] GetScalarTimeSeries(IInfluxDataSourceContext context, WebDataQueryBase query)
        {
            // The entity id from the query is the root whose children or descendants are searched,
            // so it must be present.
            query.CheckNodeEntityIdNotNull();

            var result = new List<Tuple<InfluxEntity, ScalarTimeSeries[]>>();

            var modelMetadata = context.GetService<IModelMetadata>();
            // The configured type name is resolved to metadata whose CLR type filters the
            // hierarchy entities below.
            var childrenMetadata = this.GetEntityMetadata(modelMetadata, this.ChildrenEntityTypeName);

            List<InfluxEntity> children;
            // True searches the whole subtree under the default hierarchy; false searches only the
            // direct children.
            if (this.IncludeAllDescendants)
            {
                children = context.HierarchyService
                    .GetDescendantsUsingDefaultHierarchy(query.EntityId)
                    .AsQueryable()
                    .DynamicOfType(childrenMetadata.ClrType)
                    .Cast<InfluxEntity>()
                    .ToList();
            }
            else
            {
                children = context.HierarchyService
                    .GetChildrenEntitiesUsingDefaultHierarchy(query.EntityId)
                    .AsQueryable()
                    .DynamicOfType(childrenMetadata.ClrType)
                    .Cast<InfluxEntity>()
                    .ToList();
            }


            foreach (var child in children)
            {
                var scalarTimeSeries = new List<ScalarTimeSeries>();
                foreach (var propertyName in this.TimeSeriesPropertyNames)
                {
                    var scalarTs = child.GetScalarTimeSeriesByPropertyName(propertyName);
                    // A null result means the child has no series for that property name, so it is
                    // left out.
                    if (scalarTs != null)
                        scalarTimeSeries.Add(scalarTs);
                }

                // Children with no matching series are dropped, so the result can be shorter than
                // the child list; for example, three children where one matches nothing yield two
                // tuples.
                if (scalarTimeSeries.Count > 0)
                    result.Add(new Tuple<InfluxEntity, ScalarTimeSeries[]>(child, scalarTimeSeries.ToArray()));
            }

            return result.ToArray();
        }
    }
}
