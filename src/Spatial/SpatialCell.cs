/*
 * Holds one grid cell: its row and column indices and at least three corner locations, plus a
 * centre that is computed from the vertices on first access and then cached.
 */
using System;
using FendaVia.Em2s;

namespace FendaVia.Influx.Spatial
{
    public class SpatialCell
    {
        private readonly Int32 column;
        private readonly Int32 row;
        private readonly Location[] vertices;
        private Location center;
        public SpatialCell(Int32 row, Int32 column, params Location[] vertices)
        {
            vertices.IsNotNull();

            row.IsGreaterOrEqualThan(0);
            column.IsGreaterOrEqualThan(0);
            vertices.Length.IsGreaterOrEqualThan(3);

            this.row = row;
            this.column = column;
            // The array is stored as passed, without a copy.
            this.vertices = vertices;
        }

        public Int32 Column => column;

        public Int32 Row => row;

        public Location[] Vertices => vertices;
        public Location Center => center ?? (center = GeometryHelper.Center(Vertices));
    }

}
