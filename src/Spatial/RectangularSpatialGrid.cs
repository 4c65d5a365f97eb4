/*
 * Builds the cells of a rectangular grid that may be rotated, from a first point and the
 * per-column and per-row increments that subclasses supply. ConstructCells walks rows and then
 * columns, adding up offsets along two axes rotated by AngleDegrees, and turns each offset into a
 * four-corner cell. When Projection is set, each corner is converted to WGS through it.
 * GetLatitude2DArray repeats the same walk over the grid's corner points rather than its cells,
 * producing arrays one larger than the grid in each direction.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Spatial
{
    [DataContract(Name = "RectangularSpatialGrid", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public abstract class RectangularSpatialGrid : SpatialGridInflux
    {
        /// <summary>
        /// Must return at least Columns entries, one width per column in grid coordinates.
        /// </summary>
        public abstract Double[] GetHorizontalIncrements();

        public abstract Double[] GetVerticalIncrements();

        /// <summary>
        /// The origin starts at 0,0 with no rotation until configured.
        /// </summary>
        protected RectangularSpatialGrid()
        {
            HorizontalFirstPoint = 0.0;
            VerticalFirstPoint = 0.0;
            AngleDegrees = 0.0;
        }

        /// <summary>
        /// Gets or sets the first horizontal point in the grid.
        /// </summary>
        /// <value>
        /// The first horizontal point.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SpatialResources), "HorizontalFirstPoint")]
        public Double HorizontalFirstPoint { get; set; }

        /// <summary>
        /// Gets or sets the first vertical point in the grid.
        /// </summary>
        /// <value>
        /// The first vertical point.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SpatialResources), "VerticalFirstPoint")]
        public Double VerticalFirstPoint { get; set; }

        /// <summary>
        /// Gets or sets the angle in degrees of the gridline of the first rectangle.
        /// </summary>
        /// <value>
        /// The angle of the gridline.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SpatialResources), "AngleDegrees")]
        public Double AngleDegrees { get; set; }
        /// <summary>
        /// Exposes the rotation so renderers can turn vector directions with the grid.
        /// </summary>
        public override Double GridAngleInDegrees => AngleDegrees;

        protected override SpatialCell[] ConstructCells()
        {
            // Vertical values are passed as the latitude arguments and horizontal values as the
            // longitude arguments, matching the parameter order of BuildCells.
            var cells = this.BuildCells(
                this.VerticalFirstPoint,
                this.HorizontalFirstPoint,
                this.GetVerticalIncrements(),
                this.GetHorizontalIncrements());

            return cells.ToArray();
        }

        private List<SpatialCell> BuildCells(
            Double firstPointLatitude,
            Double firstPointLongitude,
            Double[] latitudeIncrements,
            Double[] longitudeIncrements)
        {
            var truthProjection = this.Projection;
            // The column axis runs along (cos A, sin A), and the row axis runs along the
            // perpendicular (cos(A+90°), sin(A+90°)), which is (-sin A, cos A).
            var angle = (Math.PI / 180) * this.AngleDegrees;
            var sinAngle = Math.Sin(angle);
            var cosAngle = Math.Cos(angle);

            var sinRightAngle = Math.Sin(angle + (Math.PI) / 2);
            var cosRightAngle = Math.Cos(angle + (Math.PI) / 2);

            // y adds up row heights and x adds up column widths, so each cell's corner is the
            // origin plus y along the row axis and x along the column axis.
            var y = 0.0;


            List<SpatialCell> cells = new List<SpatialCell>();
            for (var row = 0; row < this.Rows; row++) {
                var x = 0.0;
                // Indexing throws if an increment array is shorter than Rows or Columns.
                var latitudeIncrement = latitudeIncrements[row];
                for (var column = 0; column < this.Columns; column++) {
                    var longitudeIncrement = longitudeIncrements[column];

                    var longitudeVector = new Location();
                    var latitudeVector = new Location();

                    // Despite the names, latitudeVector is the step across one column (this
                    // column's width), and longitudeVector is the step across one row (this row's
                    // height).
                    latitudeVector.Latitude = longitudeIncrement * sinAngle;
                    latitudeVector.Longitude = longitudeIncrement * cosAngle;
                    longitudeVector.Latitude = latitudeIncrement * sinRightAngle;
                    longitudeVector.Longitude = latitudeIncrement * cosRightAngle;

                    // Example with angle 0, first point (10, 20) and unit increments: row 0,
                    // column 1 gives leftTop (11, 20), rightTop (12, 20), leftBottom (11, 21) and
                    // rightBottom (12, 21).
                    var leftTopCorner = new Coordinate(
                        firstPointLongitude + (y * cosRightAngle) + (x * cosAngle),
                        firstPointLatitude + (y * sinRightAngle) + (x * sinAngle));

                    var rightTopCorner = new Coordinate(
                        leftTopCorner.X + latitudeVector.Longitude,
                        leftTopCorner.Y + latitudeVector.Latitude);

                    var leftBottomCorner = new Coordinate(
                        leftTopCorner.X + longitudeVector.Longitude,
                        leftTopCorner.Y + longitudeVector.Latitude);

                    var rightBottomCorner = new Coordinate(
                        leftBottomCorner.X + latitudeVector.Longitude,
                        leftBottomCorner.Y + latitudeVector.Latitude);


                    x += longitudeIncrement;


                    // With a projection, corners are treated as projected X/Y and converted to
                    // WGS; without one, X is used as longitude and Y as latitude. Both branches
                    // list the vertices in the order leftBottom, rightBottom, rightTop, leftTop.
                    if (truthProjection != null) {
                        cells.Add(new SpatialCell(
                                      row, column,
                                      truthProjection.ConvertToWgs(leftBottomCorner.X, leftBottomCorner.Y),
                                      truthProjection.ConvertToWgs(rightBottomCorner.X, rightBottomCorner.Y),
                                      truthProjection.ConvertToWgs(rightTopCorner.X, rightTopCorner.Y),
                                      truthProjection.ConvertToWgs(leftTopCorner.X, leftTopCorner.Y)));
                    }
                    else {
                        cells.Add(new SpatialCell(
                                      row, column,
                                      new Location(leftBottomCorner.Y, leftBottomCorner.X),
                                      new Location(rightBottomCorner.Y, rightBottomCorner.X),
                                      new Location(rightTopCorner.Y, rightTopCorner.X),
                                      new Location(leftTopCorner.Y, leftTopCorner.X)));
                    }



                }

                // The row offset advances only after the whole row is built, while x restarts at 0
                // for each row.
                y += latitudeIncrement;

            }

            return cells;
        }

        /// <summary>
        /// Fills corner-point arrays indexed [column, row] with sizes Columns+1 by Rows+1, so a
        /// grid of 2 columns and 3 rows yields 3x4 points.
        /// </summary>
        public void GetLatitude2DArray(out Single[,] latitude, out Single[,] longitude)
        {
            latitude = new Single[this.Columns + 1, this.Rows + 1];
            longitude = new Single[this.Columns + 1, this.Rows + 1];


            var angle = (Math.PI / 180) * this.AngleDegrees;
            var sinAngle = Math.Sin(angle);
            var cosAngle = Math.Cos(angle);

            var sinRightAngle = Math.Sin(angle + (Math.PI) / 2);
            var cosRightAngle = Math.Cos(angle + (Math.PI) / 2);

            var y = 0.0;

            var latitudeIncrements = this.GetVerticalIncrements();
            var longitudeIncrements = this.GetHorizontalIncrements();

            for (var row = 0; row <= this.Rows; row++) {
                var x = 0.0;
                for (var column = 0; column <= this.Columns; column++) {

                    // Uses the same origin and rotated axes as BuildCells; here gridPointY holds
                    // the horizontal coordinate and gridPointX the vertical one, and after
                    // projection they become longitude and latitude.
                    var gridPointY = this.HorizontalFirstPoint + (y * cosRightAngle) + (x * cosAngle);
                    var gridPointX = this.VerticalFirstPoint + (y * sinRightAngle) + (x * sinAngle);

                    if (this.Projection != null) {
                        var location = this.Projection.ConvertToWgs(gridPointY, gridPointX);
                        gridPointX = location.Latitude;
                        gridPointY = location.Longitude;
                    }

                    latitude[column, row] = Convert.ToSingle(gridPointX);
                    longitude[column, row] = Convert.ToSingle(gridPointY);

                    // The last column and row have no increment of their own, so the offsets
                    // advance only while an increment exists, which keeps the indexing within the
                    // arrays.
                    if (column < this.Columns) {
                        x += longitudeIncrements[column];
                    }
                }

                if (row < this.Rows) {
                    y += latitudeIncrements[row];
                }

            }

        }
    }
}
