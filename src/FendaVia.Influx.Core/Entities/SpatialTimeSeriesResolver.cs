/*
 * Builds configurable filters that keep only some cells of a three-dimensional SpatialField and
 * clear the rest, plus a settings holder for a spatial time series input. ScalarValueFilter keeps
 * cells by comparing each value with a threshold. The polygon, explicit-cell and circle filters
 * share the abstract Filter contract and pick cells by position. Every filter allocates a new
 * field with the input's X, Y and Z sizes and copies only the chosen cells, so the others stay as
 * a fresh SpatialField initialises them. The polygon and circle filters work out their cell set
 * from the series' spatial grid on the first call and reuse it afterwards.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Core.Common;
using FendaVia.Em2s.TimeSeries;
// ReSharper disable once RedundantUsingDirective
using FendaVia.Em2s.TimeSeries.Sql;
using FendaVia.Influx.Utils;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Spatial;

namespace FendaVia.Influx.TimeSeries
{
    #region Sub functions

    /// <summary>
    /// Threshold filter on cell values; Condition chooses the direction of the comparison and Value
    /// is the bound, which itself always passes.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof (TimeSeriesResourcesUI), "ScalarValueFilter")]
    public class ScalarValueFilter
    {
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof (TimeSeriesResourcesUI), "Condition")]
        public ForecastConditionThresholdCondition Condition { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof (TimeSeriesResourcesUI), "Value")]
        public double Value { get; set; }


        /// <summary>
        /// Walks every x, y, z index and copies a cell only when it has a value that passes the
        /// test. Example: with Value 5 and GreaterOrEqual, cells holding 4, 5 and 7 give 5 and 7.
        /// With any other condition the same cells give 4 and 5.
        /// </summary>
        public SpatialField Filter(SpatialField field)
        {
            SpatialField ret = new SpatialField(field.XLength, field.YLength, field.ZLength);
            for (int x = 0; x < field.XLength; x++)
            {
                for (int y = 0; y < field.YLength; y++)
                {
                    for (int z = 0; z < field.ZLength; z++)
                    {
                        // Cells without a value are never copied, whatever the condition.
                        if (field[x,y,z].HasValue)
                        {
                            // Only GreaterOrEqual gets its own test; every other Condition value
                            // falls through to the less-or-equal branch.
                            if (Condition == ForecastConditionThresholdCondition.GreaterOrEqual)
                            {
                                if (field[x, y, z].Value >= Value)
                                {
                                    ret[x, y, z] = field[x, y, z];                                    
                                }
                            }
                            else
                            {
                                if (field[x, y, z].Value <= Value)
                                {
                                    ret[x, y, z] = field[x, y, z];
                                }
                            }
                        }
                    }
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// Horizontal cell position used by the cell-list filters; the filters below read X and Y
    /// either as zero-based or as one-based indexes, so the meaning depends on the consumer.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof (TimeSeriesResourcesUI), "SpatialCell2DIndex")]
    public class SpatialCell2DIndex
    {
        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue(false)]
        public int X { get; set; }
        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue(false)]
        public int Y { get; set; }
    }
    #endregion

    [DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SpatialDataTimeSeries")]
    public class SpatialDataTimeSeries
    {


        /// <summary>
        /// Defaults are Average, Observation and an empty input reference. The reference must exist
        /// before InputTimeSeries is read or set, because both accessors go through it.
        /// </summary>
        public SpatialDataTimeSeries()
        {
            MethodType = SpatialDoubleToScalarDoubleComputeType.Average;
            InputTimeSeriesReference = new EntityReference<SpatialTimeSeries>();
            DataType = TimeMode.Observation;
        }

        #region Props

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SpatialDoubleToScalarInstantName")]
        public string Name
        {
            get;
            set;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "MethodType")]
        public SpatialDoubleToScalarDoubleComputeType MethodType
        {
            get;
            set;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "DataType")]
        public TimeMode DataType
        {
            get;
            set;
        }


        /// <summary>
        /// Starts at 1000 through its initialiser; this class itself never reads it.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "FilterCircleRadius")]
        [PositiveValue(false)]
        public double CircleRadius { get; set; } = 1000;

        #endregion

        #region Entity references

        /// <summary>
        /// Not serialised itself; it reads and writes the instance held by
        /// InputTimeSeriesReference, which is the member stored under the name "InputTimeSeries".
        /// </summary>
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Input")]
        public SpatialTimeSeries InputTimeSeries
        {
            get { return InputTimeSeriesReference.Instance; }
            set { InputTimeSeriesReference.Instance = value; }
        }

        // ReSharper disable InconsistentNaming
        [DataMember(Name = "InputTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Input")]
        private EntityReference<SpatialTimeSeries> InputTimeSeriesReference { get; set; }
        // ReSharper restore InconsistentNaming

        #endregion
    }

    #region Spatial filters

    /// <summary>
    /// Keeps the grid cells that lie inside the polygon of the referenced GeographicArea.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof (TimeSeriesResourcesUI), "SpatialDoubleToScalarInstantAreaFilter")]
    public class SpatialDoubleToScalarInstantAreaFilter : SpatialDoubleToScalarInstantFilter
    {
        /// <summary>
        /// Cell set computed on the first Filter call and then reused; later calls never rebuild
        /// it, even when they pass another time series or the area changes.
        /// </summary>
        private IReadOnlyList<Spatial.SpatialCell> filter;
        private readonly object sync = new object();

        public SpatialDoubleToScalarInstantAreaFilter()
        {
            GeographicAreaReference = new EntityReference<GeographicArea>();
        }

        #region Entity references

        public FendaVia.Influx.Entities.GeographicArea GeographicArea
        {
            get { return GeographicAreaReference.Instance; }
            set { GeographicAreaReference.Instance = value; }
        }
        
        // ReSharper disable once InconsistentNaming
        [DataMember(Name = "GeographicArea")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof (TimeSeriesResourcesUI), "GeographicArea")]
        private EntityReference<GeographicArea> GeographicAreaReference { get; set; }

        #endregion
               


        public override SpatialField Filter(SpatialTimeSeries timeSeries,  SpatialField field)
        {
            // The lock ensures only one caller runs the polygon detection and assigns the cache;
            // the copy loop below runs outside the lock and reads the cached list.
            lock (sync)
            {
                if (filter == null)
                {
                    // Requires GeographicArea to be set, because its Polygon is read here.
                    var polygonDetection = new Spatial.PolygonDetection(GeographicArea.Polygon);
                    filter = polygonDetection.CellsInPolygon(timeSeries.SpatialGrid);
                }
            }

            // Each selected cell is copied through all Z layers; Column is used as the x index and
            // Row as the y index.
            SpatialField ret = new SpatialField(field.XLength, field.YLength, field.ZLength);
            foreach (var c in filter)
            {
                for (int z = 0; z < field.ZLength; z++)
                {
                    ret[c.Column, c.Row, z] = field[c.Column, c.Row, z];
                }
            }
            return ret;            
        }
    }

    /// <summary>
    /// Keeps the cells listed in CellsFilter; an empty list yields a field in which no cell is
    /// copied.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SpatialDoubleToScalarInstantCellsFilter")]
    public class SpatialDoubleToScalarInstantCellsFilter : SpatialDoubleToScalarInstantFilter
    {
        public SpatialDoubleToScalarInstantCellsFilter()
        {
            CellsFilter = new Collection<SpatialCell2DIndex>();
        }

        #region Props

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "CellsFilter")]
        public Collection<SpatialCell2DIndex> CellsFilter
        {
            get;
            set;
        }
        #endregion

        
        public override SpatialField Filter(SpatialTimeSeries timeSeries, SpatialField field)
        {
            SpatialField ret = new SpatialField(field.XLength, field.YLength, field.ZLength);
            foreach (var c in CellsFilter)
            {
                for (int z = 0; z<field.ZLength; z++)
                {
                    // Reads X and Y as one-based positions. Example: an entry with X 1, Y 3 copies
                    // field index [0, 2, z] on every layer.
                    ret[c.X-1, c.Y-1, z] = field[c.X-1, c.Y-1, z];
                }
            }
            return ret;
        }
    }

    [DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SpatialDoubleToScalarInstantCircleFilter")]
    public class SpatialDoubleToScalarInstantCircleFilter: SpatialDoubleToScalarInstantFilter
    {
        /// <summary>
        /// Zero-based column and row of a grid cell that lies inside the circle.
        /// </summary>
        private class CellIndex
        {
            public int X { get; set; }
            public int Y { get; set; }
        }

        #region Props
        #region Constructors

        /// <summary>
        /// Starts with a new Location as the centre and a radius of 1000, in the units that
        /// DistanceHelper.ComputeDistance returns.
        /// </summary>
        public SpatialDoubleToScalarInstantCircleFilter()
        {
            CircleCenter = new Location();
            CircleRayLength = 1000;
        }
        #endregion

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "CircleCenter")]
        [Required]
        public Location CircleCenter { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "CircleRayLength")]
        [PositiveValue(true)]
        public double CircleRayLength { get; set; }
        #endregion

        #region Computation

        /// <summary>
        /// Cell set cached by the first Filter call and reused afterwards, so later changes to
        /// CircleCenter or CircleRayLength have no effect.
        /// </summary>
        private List<CellIndex> filter;

        public override SpatialField Filter(SpatialTimeSeries timeSeries, SpatialField field)
        {
            if (filter == null)
            {
                // Requires the series' grid to be a SpatialGridInflux, because Cells is read from
                // that type; any other grid type makes the cast throw.
                SpatialGridInflux grid = (SpatialGridInflux)timeSeries.SpatialGrid;
                // Measures the distance from each cell centre to CircleCenter and keeps the cell
                // when that distance is at most CircleRayLength. Example: with a radius of 1000, a
                // cell whose centre is exactly 1000 away is kept and one at 1000.5 is dropped.
                filter = grid.Cells
                    .Select(c=> new {Cell=c, Distance=DistanceHelper.ComputeDistance(c.Center, CircleCenter) })
                    .Where(c=>c.Distance <= CircleRayLength)
                    .Select(c=>new CellIndex {X = c.Cell.Column, Y=c.Cell.Row})
                    .ToList();
            }
            
                SpatialField ret = new SpatialField(field.XLength, field.YLength, field.ZLength);
                foreach (var c in filter)
                {
                    for (int z = 0; z < field.ZLength; z++)
                    {
                        // Column and Row are used directly as zero-based x and y indexes.
                        ret[c.X, c.Y, z] = field[c.X, c.Y, z];
                    }
                }
                return ret;
            
            
        }

        #endregion
    }

    /// <summary>
    /// Contract for the position-based filters: given the series, which supplies the grid, and one
    /// field, return a same-sized field that holds only the selected cells.
    /// </summary>
    [DataContract(
       Name = "SpatialDoubleToScalarInstantFilter",
       Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SpatialDoubleToScalarInstantFilter")]
    public abstract class SpatialDoubleToScalarInstantFilter
    {
        public abstract SpatialField Filter(SpatialTimeSeries timeSeries, SpatialField field);


    }
    #endregion
}
