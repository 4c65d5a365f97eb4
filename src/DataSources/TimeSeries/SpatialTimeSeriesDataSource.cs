/*
 * Abstract base for raster sources drawn from a spatial time series, holding the serialized
 * settings the subclasses share: the layer, how to find the series, and bitmap and border options.
 * GetTimeSeries resolves the series either directly by TimeSeriesId or, when that id is empty,
 * through an entity-reference property named by EntityPropertyName. That property is read on the
 * given entity or on the current hierarchy node. It throws when neither path yields a series.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Spatial;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Client
{
    [DataContract(Name = "SpatialTimeSeriesDataSource", Namespace = ApiConstants.WebServiceNamespace)]
    public abstract class SpatialTimeSeriesDataSource : RasterDataSourceBase
    {
        protected SpatialTimeSeriesDataSource()
        {
        }

        public abstract RasterImageResult GetData(IDataSourceContext context, DataSourceIntervalQuery query);

        [DataMember]
        public int LayerLevel
        {
            get;
            set;
        }

        [DataMember]
        public Guid TimeSeriesId
        {
            get;
            set;
        }

        [DataMember]
        public Guid? EntityId { get; set; }

        [DataMember]
        public string EntityPropertyName { get; set; }

        /// <summary>
        /// The message lists all three lookup inputs so the failing path can be seen.
        /// </summary>
        protected TimeSeriesBase GetTimeSeries(IDataSourceContext context)
        {
            TimeSeriesBase? timeSeries = TryGetTimeSeries(context);
            if (timeSeries is null)
            {
                throw new InvalidOperationException($"Unable to load time series timeSeriesId='{TimeSeriesId}', entityId='{EntityId}', entityPropertyName='{EntityPropertyName}'");
            }

            return timeSeries;
        }

        /// <summary>
        /// Order matters: a set TimeSeriesId returns the store's result directly and the property
        /// path is never tried, even if that result is null.
        /// </summary>
        private TimeSeriesBase TryGetTimeSeries(IDataSourceContext context)
        {
            var entityStore = context.GetRequiredService<IExecutionEntityStore>(); 
            if (TimeSeriesId != default)
            {
                return entityStore.GetEntity<TimeSeriesBase>(TimeSeriesId);
            }

            if (!string.IsNullOrEmpty(this.EntityPropertyName))
            {
                // Without an explicit EntityId the context's current hierarchy node is used; if
                // both are null the lookup yields null.
                var entityId = EntityId ?? context.CurrentHierarchyNodeId;
                if (entityId != null)
                {
                    var entity = entityStore.GetEntity<InfluxEntity>(entityId.Value);
                    if (entity != null)
                    {
                        var metadata = context.GetRequiredService<IExecutionEntityMetadata>();
                        // The member is read as an entity reference; a null reference or an
                        // instance that is not a TimeSeriesBase yields null.
                        metadata.TryGetDataMemberValue<FendaVia.Em2s.IEntityReference>(entity, this.EntityPropertyName, out var reference);
                        return reference?.Instance as TimeSeriesBase;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Subclasses replace zero or negative values with 1000 when building the processor.
        /// </summary>
        [DataMember]
        public int MaximumBitmapResolution { get; set; } = 1200;

        [DataMember]
        public int OuterBorderWidth { get; set; } = 2;

        [DataMember]
        public string OuterBorderColor { get; set; } = "#FFFFFF";
    }
}
