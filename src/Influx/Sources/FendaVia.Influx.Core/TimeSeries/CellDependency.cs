/*
 * Holds, for one output grid cell given by row and column, the input grid cells it draws from; an
 * empty neighbor array makes HasValue false.
 */
using FendaVia.Influx.Spatial;

namespace FendaVia.Influx.TimeSeries
{
   internal class CellDependency
   {
      public CellDependency(SpatialCell cell, CellNeighbor[] neighbors) : this(cell.Row, cell.Column, neighbors)
      {
      }

      internal CellDependency(int row, int column, CellNeighbor[] neighbors)
      {
         Row = row;
         Column = column;
         Neighbors = neighbors;
      }

      public int Row { get; }

      public int Column { get; }

      public CellNeighbor[] Neighbors { get; }

      public bool HasValue => Neighbors.Length > 0;
   }
}
