using System;
using FendaVia.Em2s;

namespace FendaVia.Influx
{
    /// <summary>
    /// A polygon drawn on a raster laid over its bounding box (longitude as abscissa, latitude as ordinate): the cells
    /// whose center lies inside the polygon are filled. Its <see cref="Centroid"/> is the center of the filled cells.
    /// </summary>
    public sealed class ProjectedBitmap : IDisposable
    {
        private bool[,] cells;

        internal ProjectedBitmap(bool[,] cells, double minLongitude, double minLatitude, double cellWidth, double cellHeight, Location fallbackCentroid)
        {
            this.cells = cells ?? throw new ArgumentNullException(nameof(cells));
            MinLongitude = minLongitude;
            MinLatitude = minLatitude;
            CellWidth = cellWidth;
            CellHeight = cellHeight;
            Centroid = ComputeCentroid() ?? fallbackCentroid;
        }

        public int Width => cells.GetLength(0);

        public int Height => cells.GetLength(1);

        public double MinLongitude { get; }

        public double MinLatitude { get; }

        /// <summary>
        /// Gets the width of a cell, in degrees of longitude.
        /// </summary>
        public double CellWidth { get; }

        /// <summary>
        /// Gets the height of a cell, in degrees of latitude.
        /// </summary>
        public double CellHeight { get; }

        /// <summary>
        /// Gets the center of the polygon's surface.
        /// </summary>
        public Location Centroid { get; }

        /// <summary>
        /// Whether the cell (column <paramref name="x"/>, row <paramref name="y"/> from the south-west corner) is inside
        /// the polygon.
        /// </summary>
        public bool IsFilled(int x, int y)
        {
            ObjectDisposedException.ThrowIf(cells == null, this);
            return x >= 0 && y >= 0 && x < Width && y < Height && cells[x, y];
        }

        public void Dispose()
        {
            cells = null;
        }

        private Location ComputeCentroid()
        {
            double sumX = 0;
            double sumY = 0;
            long count = 0;
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    if (cells[x, y])
                    {
                        sumX += x + 0.5;
                        sumY += y + 0.5;
                        count++;
                    }
                }
            }

            if (count == 0)
            {
                return null;
            }

            return new Location(MinLatitude + sumY / count * CellHeight, MinLongitude + sumX / count * CellWidth);
        }
    }
}
