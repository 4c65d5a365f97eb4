/*
 * Stores a grid of arbitrary quadrilateral cells as an explicit matrix of corner locations and
 * finds which cell contains a point. GetIndex scans cells in row-major order, takes each cell's
 * corners from GetCell and tests the point against two triangles with the inherited
 * CalculateDirection. The corner matrix is written raw through SerializedGrid, whose bytes the
 * serialization callbacks cache for the length of one write, and Deflate-compressed through
 * PersistableGrid for configuration.
 */
using System;
using FendaVia.Em2s.Collections;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Represents an irregular spatial grid.
    /// </summary>
    [DataContract(Name = "IrregularSpatialGrid", Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResources), "IrregularSpatialGrid")]
    public class IrregularSpatialGrid : SpatialGrid
    {
        #region Fields
        /// <summary>
        /// Bytes of Grid kept only while a data contract write or read is in progress; while set
        /// they take the place of Grid in SerializedGrid, so each callback that ends a write or
        /// read clears them.
        /// </summary>
        private byte[] serializedGrid;
        #endregion

        #region Methods

        public override SpatialGridCell GetCell(int row, int column)
        {
            ValidationHelper.IsBetween(row, 0, this.Rows - 1);
            ValidationHelper.IsBetween(column, 0, this.Columns - 1);

            if (Grid == null)
            {
                throw new InvalidOperationException(TimeSeriesResources.LocationsAreMissing);
            }

            // Corner (r, c) is the top-left of cell (r, c), so Grid needs at least Rows + 1 rows
            // and Columns + 1 columns; with Rows 2 and Columns 3 the matrix is 3 by 4, and cell
            // (1, 2) reads Grid[1,2], Grid[1,3], Grid[2,3] and Grid[2,2].
            return new SpatialGridCell(Grid[row, column], Grid[row, column + 1], Grid[row + 1, column + 1], Grid[row + 1, column]);
        }

        /// <summary>
        /// Returns null when Grid is null or no cell contains the point; the flag in both loop
        /// conditions stops the scan at the first match, so a lookup costs up to Rows times Columns
        /// GetCell calls.
        /// </summary>
        public override SpatialDataIndex GetIndex(double latitude, double longitude)
        {
            ValidationHelper.IsLatitude(latitude);
            ValidationHelper.IsLongitude(longitude);

            SpatialDataIndex index = null;
            bool IndexFound = false;
            bool direzione = false;
            SpatialGridCell cella;
            Location punto = new Location();

            punto.Latitude = latitude;
            punto.Longitude = longitude;
            if (Grid != null)
            {
                for (int r = 0; r < this.Rows && IndexFound == false; r++)
                {
                    for (int c = 0; c < this.Columns && IndexFound == false; c++)
                    {
                        cella = GetCell(r, c);
                        // The point lies inside triangle TopLeft, TopRight, BottomRight when every
                        // edge, walked in the same order, sees it on the same side as the
                        // triangle's own winding; comparing with that winding instead of a fixed
                        // sign works for clockwise and counter-clockwise corners alike.
                        direzione = CalculateDirection(cella.TopLeft, cella.TopRight, cella.BottomRight);
                        if ((CalculateDirection(cella.TopLeft, cella.TopRight, punto) == direzione)
                                && (CalculateDirection(cella.TopRight, cella.BottomRight, punto) == direzione)
                                && (CalculateDirection(cella.BottomRight, cella.TopLeft, punto) == direzione))
                        {
                            index = new SpatialDataIndex(r, c);
                            IndexFound = true;
                        }

                        if (!IndexFound)
                        {
                            // The second triangle shares the TopLeft to BottomRight diagonal with
                            // the first, so the pair covers the whole cell.
                            direzione = CalculateDirection(cella.TopLeft, cella.BottomLeft, cella.BottomRight);
                            if ((CalculateDirection(cella.TopLeft, cella.BottomLeft, punto) == direzione) &&
                                    (CalculateDirection(cella.BottomLeft, cella.BottomRight, punto) == direzione) &&
                                    (CalculateDirection(cella.BottomRight, cella.TopLeft, punto) == direzione))
                            {
                                index = new SpatialDataIndex(r, c);
                                IndexFound = true;
                            }
                        }
                    }
                }
            }

            return index;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the array of coordinates that represents the spatial grid.
        /// </summary>
        [LocalizableDisplayName(typeof(TimeSeriesResources), "RegularSpatialGrid")]
        [IgnoreDataMember]
        public Location[,] Grid { get; set; }

        /// <summary>
        /// Gets a binary representation of <see cref="Grid"/>.
        /// </summary>
        [DataMember(Name = "SerializedGrid")]
        [LocalizableDisplayName(typeof(TimeSeriesResources), "IrregularSpatialGridSerializedGrid")]
        internal byte[] SerializedGrid
        {
            get
            {
                if (this.serializedGrid != null)
                {
                    return this.serializedGrid;
                }

                if (this.Grid != null)
                {
                    return this.Grid.BinarySerialize(LocationArrayElementBinarySerializer.Instance);
                }

                return null;
            }

            // Used by data contract deserialization: the bytes are decoded straight into Grid, and
            // null clears Grid; OnDeserializedIrregularSpatialGrid drops the kept bytes
            // afterwards.
            private set
            {
                this.serializedGrid = value;

                if (value == null)
                {
                    this.Grid = null;
                    return;
                }

                this.Grid = (Location[,])ArrayHelper.BinaryDeserialize<Location>(this.serializedGrid, LocationArrayElementBinarySerializer.Instance);
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IrregularSpatialGrid"/> class.
        /// </summary>
        public IrregularSpatialGrid()
        {
        }
        #endregion

        #region Persistable properties
        /// <summary>
        /// Configuration form of Grid, compressed with Deflate at maximum level; the setter
        /// decompresses with the same element serializer to restore the Location matrix, and null
        /// on either side means no grid.
        /// </summary>
        [ConfigurationPersistable]
        private byte[] PersistableGrid
        {
            get
            {
                return this.Grid != null
                    ? CompressionHelper.Compress(this.Grid, CompressionAlgorithm.Deflate, CompressionLevel.Maximum, LocationArrayElementBinarySerializer.Instance)
                    : null;
            }

            set
            {
                this.Grid = value != null
                    ? (Location[,])CompressionHelper.DecompressArray(value, LocationArrayElementBinarySerializer.Instance)
                    : null;
            }
        }
        #endregion

        #region Serialization
        [OnSerializing]
        internal void OnSerializingIrregularSpatialGrid(StreamingContext context)
        {
            if (this.Grid != null)
            {
                // Cached so that every read of SerializedGrid during this write returns the same
                // array without encoding Grid again.
                this.serializedGrid = this.Grid.BinarySerialize(LocationArrayElementBinarySerializer.Instance);
            }
        }

        [OnSerialized]
        internal void OnSerializedIrregularSpatialGrid(StreamingContext context)
        {
            this.serializedGrid = null;
        }

        [OnDeserialized]
        internal void OnDeserializedIrregularSpatialGrid(StreamingContext context)
        {
            this.serializedGrid = null;
        }
       
        #endregion        
    }
}
