/*
 * Converts one time series into a serializable client node. The node carries display names,
 * permission flags, a type tag and, for some types, a data source and geographic bounds.
 * ProcessTimeSeries picks the type branch, and any unsupported series type throws
 * NotSupportedException, which aborts building the enclosing entity node as well.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;
using DataSource = Lordetro.Em2s.Application.TimeSeries.DataSource;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Hierarchies
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    public class ClientTimeSeriesHierarchyNode
    {
        /// <summary>
        /// canEdit and canImport are computed by the caller; this class only stores them, narrowing
        /// canImport by whether a source exists.
        /// </summary>
        public ClientTimeSeriesHierarchyNode(ITimeSeriesBase timeSeries, bool canEdit, bool canImport)
        {
            Id = timeSeries.Id;
            Name = timeSeries.Name;
            Description = timeSeries.Description;

            // FullName stays null for series that do not derive from TimeSeriesBase.
            if (timeSeries is TimeSeriesBase tsBase)
            {
                FullName = tsBase.GetInfluxFullName();
            }

            // Import is offered only when a source exists, so a granted permission with a null
            // Source still yields false.
            CanImport = canImport && timeSeries.Source != null;
            if (timeSeries.Source != null
                && timeSeries.Source is IModelDataSource)
            {
                // Model-sourced series get a formatted display name that overwrites the plain name
                // set above; the raw name is still passed as the format argument.
                Name = StringHelper.FormatInvariantCulture(
                    HierarchyResourcesUI.ModelTimeSeriesNameFormat,
                    timeSeries.Name);
            }

            ManualDataSource = timeSeries.Source is IManualDataSource;

            // This must run before TimeSeriesTypeName is set, because that value is read from the
            // TimeSeriesType assigned here.
            ProcessTimeSeries(timeSeries);

            TypeFullName = timeSeries.GetType().FullName;
            // This is the enum member's name, for example "ScalarDoubleTimeSeries".
            TimeSeriesTypeName = TimeSeriesType.ToString();

            CanEdit = canEdit;
        }

        /// <summary>
        /// The first matching type check wins. Vector2D and table-pattern series get a type tag but
        /// no DataSource, which stays null for them.
        /// </summary>
        private void ProcessTimeSeries(ITimeSeriesBase timeSeries)
        {
            if (timeSeries is ScalarTimeSeries scalarTS)
            {
                TimeSeriesType = ClientTimeSeriesHierarchyNodeType.ScalarDoubleTimeSeries;
                DataSource = new ScalarTimeSeriesDataSourceLegacy(scalarTS);
            }
            else if (timeSeries is Vector2DTimeSeries)
            {
                TimeSeriesType = ClientTimeSeriesHierarchyNodeType.ScalarVectorTimeSeries;
            }
            else if (timeSeries is SpatialTimeSeries spatialDoubleTs)
            {
                TimeSeriesType = ClientTimeSeriesHierarchyNodeType.SpatialDoubleTimeSeries;
                DataSource = new SpatialDoubleTimeSeriesDataSource(spatialDoubleTs);
                // GeoBound stays null unless the grid is a SpatialGridInflux.
                if (spatialDoubleTs.SpatialGrid != null
                    && spatialDoubleTs.SpatialGrid is SpatialGridInflux spatialGridInflux)
                {
                    GeoBound = spatialGridInflux.Bounds;
                }
            }
            else if (timeSeries is SpatialVector2DTimeSeries spatialVectorTs)
            {
                TimeSeriesType = ClientTimeSeriesHierarchyNodeType.SpatialVectorTimeSeries;
                DataSource = new SpatialVector2DTimeSeriesDataSource(spatialVectorTs);
                if (spatialVectorTs.SpatialGrid != null
                    && spatialVectorTs.SpatialGrid is SpatialGridInflux spatialGridInflux)
                {
                    GeoBound = spatialGridInflux.Bounds;
                }
            }
            else if (timeSeries is ScalarTablePatternTimeSeries)
            {
                TimeSeriesType = ClientTimeSeriesHierarchyNodeType.ScalarTablePatternTimeSeries;
            }
            else
            {
                // Any type not listed above is rejected here, with the series' ToString text as
                // the message.
                throw new NotSupportedException(timeSeries.ToString());
            }
        }

        [DataMember]
        public Guid Id { get; protected set; }
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string FullName { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public bool ManualDataSource { get; set; }

        [DataMember]
        public GeoBound GeoBound { get; set; }

        [DataMember]
        public ClientTimeSeriesHierarchyNodeType TimeSeriesType { get; set; }

        [DataMember]
        public string TimeSeriesTypeName { get; set; }

        [DataMember]
        public DataSource DataSource { get; set; }

        [DataMember]
        public string TypeFullName { get; set; }

        [DataMember]
        public bool CanEdit { get; private set; }

        [DataMember]
        public bool CanImport { get; private set; }
    }
}
