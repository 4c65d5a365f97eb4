/*
 * Models a grid of equal cells laid out from an anchor corner with fixed row and column step
 * vectors rotated by Angle degrees, and maps between cells and points. GetCell builds one cell's
 * corners from the anchor, while GetIndex builds the whole grid's four corners the same way,
 * rejects outside points with the same two-triangle CalculateDirection test used for irregular
 * grids, and turns the point's perpendicular distances from the bottom and left edges into a row
 * and column. Row 0 is the row farthest from the anchor.
 */
using System;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Represents a regular spatial grid.
    /// </summary>
    [DataContract(Name = "RegularSpatialGrid", Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResources), "RegularSpatialGrid")]
    public class RegularSpatialGrid : SpatialGrid
    {
        #region Methods

        public override SpatialGridCell GetCell(int row, int column)
        {
            ValidationHelper.IsBetween(row, 0, this.Rows - 1);
            ValidationHelper.IsBetween(column, 0, this.Columns - 1);

            Location primo = new Location();
            Location secondo = new Location();
            Location terzo = new Location();
            Location quarto = new Location();

            Location offsetRiga = new Location();
            Location offsetColonna = new Location();

            // The column step is IncrementLongitude along the direction Angle, as (latitude,
            // longitude) = (sin, cos), and the row step is IncrementLatitude along Angle plus 90
            // degrees, so the two are perpendicular; with Angle 0 the column step is (0,
            // IncrementLongitude) and the row step is, up to rounding, (IncrementLatitude, 0).
            double radAngle = this.Angle * Math.PI / 180;
            offsetColonna.Latitude = this.IncrementLongitude * Math.Sin(radAngle);
            offsetColonna.Longitude = this.IncrementLongitude * Math.Cos(radAngle);
            offsetRiga.Latitude = this.IncrementLatitude * Math.Sin(radAngle + (Math.PI * 0.5));
            offsetRiga.Longitude = this.IncrementLatitude * Math.Cos(radAngle + (Math.PI * 0.5));


            // Bottom-left corner of the cell: rows count down from the far side, so row Rows - 1
            // sits on the anchor. With anchor (10, 20), IncrementLatitude 1, IncrementLongitude 2,
            // Angle 0 and Rows 3, cell (0, 1) gets bottom-left (12, 22), bottom-right (12, 24),
            // top-left (13, 22) and top-right (13, 24).
            terzo.Latitude = FirstPointLatitude + (offsetRiga.Latitude * (Rows - row - 1)) + (offsetColonna.Latitude * column);
            terzo.Longitude = FirstPointLongitude + (offsetRiga.Longitude * (Rows - row - 1)) + (offsetColonna.Longitude * column);

            quarto.Latitude = terzo.Latitude + offsetColonna.Latitude;
            quarto.Longitude = terzo.Longitude + offsetColonna.Longitude;
            primo.Latitude = terzo.Latitude + offsetRiga.Latitude;
            primo.Longitude = terzo.Longitude + offsetRiga.Longitude;
            secondo.Latitude = primo.Latitude + offsetColonna.Latitude;
            secondo.Longitude = primo.Longitude + offsetColonna.Longitude;

            // Constructor order is top-left, top-right, bottom-right, bottom-left.
            return new SpatialGridCell(primo, secondo, quarto, terzo);
        }


        public override SpatialDataIndex GetIndex(double latitude, double longitude)
        {
            ValidationHelper.IsLatitude(latitude);
            ValidationHelper.IsLongitude(longitude);

            Location primo = new Location();
            Location secondo = new Location();
            Location terzo = new Location();
            Location quarto = new Location();

            Location offsetRiga = new Location();
            Location offsetColonna = new Location();

            Location punto;
            double scostamentoLatitudinale, scostamentoLongitudinale, m, k;
            double angoloDouble = this.Angle * Math.PI / 180;
            bool puntoPresente = false;
            bool direzione;
            punto = new Location();
            punto.Latitude = latitude;
            punto.Longitude = longitude;

            // Here the steps are multiplied by Columns and Rows, so these vectors span the whole
            // grid rather than one cell.
            offsetColonna.Latitude = this.IncrementLongitude * Math.Sin(angoloDouble) * Columns;
            offsetColonna.Longitude = this.IncrementLongitude * Math.Cos(angoloDouble) * Columns;
            offsetRiga.Latitude = this.IncrementLatitude * Math.Sin(angoloDouble + (Math.PI * 0.5)) * Rows;
            offsetRiga.Longitude = this.IncrementLatitude * Math.Cos(angoloDouble + (Math.PI * 0.5)) * Rows;

            // Non-positive increments leave nothing to search and the method returns null;
            // otherwise the whole grid's corners are built from the anchor just as GetCell builds
            // one cell.
            if ((IncrementLatitude > 0) && (IncrementLongitude > 0))
            {
                terzo.Latitude = FirstPointLatitude;
                terzo.Longitude = FirstPointLongitude;

                quarto.Latitude = terzo.Latitude + offsetColonna.Latitude;
                quarto.Longitude = terzo.Longitude + offsetColonna.Longitude;
                primo.Latitude = terzo.Latitude + offsetRiga.Latitude;
                primo.Longitude = terzo.Longitude + offsetRiga.Longitude;
                secondo.Latitude = primo.Latitude + offsetColonna.Latitude;
                secondo.Longitude = primo.Longitude + offsetColonna.Longitude;
            }
            else
            {
                return null;
            }

            // The point must lie in triangle top-left, top-right, bottom-right or in triangle
            // top-left, bottom-left, bottom-right; outside both the result is null.
            direzione = CalculateDirection(primo, secondo, quarto);
            if ((CalculateDirection(primo, secondo, punto) == direzione) && (CalculateDirection(secondo, quarto, punto) == direzione) && (CalculateDirection(quarto, primo, punto) == direzione))
            {
                puntoPresente = true;
            }

            if (!puntoPresente)
            {
                direzione = CalculateDirection(primo, terzo, quarto);
                if ((CalculateDirection(primo, terzo, punto) == direzione) && (CalculateDirection(terzo, quarto, punto) == direzione) && (CalculateDirection(quarto, primo, punto) == direzione))
                {
                    puntoPresente = true;
                }
            }

            if (!puntoPresente)
            {
                return null;
            }


            // Distance from the point to the bottom edge's line, latitude = m * longitude + k, is
            // |m * longitude - latitude + k| / sqrt(m * m + 1); an edge with no longitude change
            // has no slope, so the longitude difference is used. As the row step is perpendicular
            // to this edge, the distance measures progress in row steps.
            if (quarto.Longitude == terzo.Longitude)
            {
                scostamentoLatitudinale = longitude - quarto.Longitude;
            }
            else
            {
                m = (quarto.Latitude - terzo.Latitude) / (quarto.Longitude - terzo.Longitude);
                k = -1 * (terzo.Longitude) * m + (terzo.Latitude);
                scostamentoLatitudinale = ((m) * longitude - latitude + k) / (Math.Sqrt((m * m) + 1));
            }

            // The same distance to the left edge's line measures progress along the column step.
            if (terzo.Longitude == primo.Longitude)
            {
                scostamentoLongitudinale = longitude - terzo.Longitude;
            }
            else
            {
                m = (terzo.Latitude - primo.Latitude) / (terzo.Longitude - primo.Longitude);
                k = -1 * (primo.Longitude) * m + (primo.Latitude);
                scostamentoLongitudinale = ((m) * longitude - latitude + k) / (Math.Sqrt((m * m) + 1));
            }

            // The sign depends on which side of the line the point lies and on the slope, so only
            // the size is kept.
            scostamentoLatitudinale = Math.Abs(scostamentoLatitudinale);
            scostamentoLongitudinale = Math.Abs(scostamentoLongitudinale);
            int indiceRiga, indiceColonna;
            // Dividing by the step lengths and truncating gives zero-based counts from the bottom
            // and left edges, and the row is then flipped to count from the far side. In the
            // GetCell example with Columns 4, point (12.5, 23) is 2.5 from the bottom edge and 3
            // from the left, giving counts 2 and 1 and index (3 - 2 - 1, 1) = (0, 1).
            double indiceRigaDouble = scostamentoLatitudinale / this.IncrementLatitude;
            double indiceColonnaDouble = scostamentoLongitudinale / this.IncrementLongitude;

            indiceRiga = Decimal.ToInt32(decimal.Truncate(Convert.ToDecimal(indiceRigaDouble)));
            if (indiceRiga > indiceRigaDouble)
            {
                indiceRiga--;
            }

            indiceColonna = Decimal.ToInt32(decimal.Truncate(Convert.ToDecimal(indiceColonnaDouble)));
            if (indiceColonna > indiceColonnaDouble)
            {
                indiceColonna--;
            }

            return new SpatialDataIndex(Rows - indiceRiga - 1, indiceColonna);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the Latitude of the first center point.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResources), "RegularSpatialGridFirstPointLatitude")]
        public double FirstPointLatitude { get; set; }


        /// <summary>
        /// Gets or sets the Longitude of the first center point.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResources), "RegularSpatialGridFirstPointLongitude")]
        public double FirstPointLongitude { get; set; }

        /// <summary>
        /// Gets or sets the increment in the Latitude direction.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue]
        [LocalizableDisplayName(typeof(TimeSeriesResources), "RegularSpatialGridIncrementLatitude")]
        public double IncrementLatitude { get; set; }

        /// <summary>
        /// Gets or sets the increment in the Longitude direction.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue]
        [LocalizableDisplayName(typeof(TimeSeriesResources), "RegularSpatialGridIncrementLongitude")]
        public double IncrementLongitude { get; set; }

        /// <summary>
        /// Gets or sets the angle between the longitude axis and the <see cref="FirstPointLongitude"/> direction.
        /// </summary>

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResources), "RegularSpatialGridAngle")]
        public double Angle { get; set; }

        #endregion
    }
}
