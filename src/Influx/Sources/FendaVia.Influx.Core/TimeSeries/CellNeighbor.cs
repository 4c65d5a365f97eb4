/*
 * An input grid cell given by row and column, with its distance and weight; the internal Weight
 * setter lets the dependency computation replace the initial value.
 */
using FendaVia.Influx.Spatial;

namespace FendaVia.Influx.TimeSeries
{
   internal class CellNeighbor
   {
      public CellNeighbor(SpatialCell cell, double distance, double weight) : this(cell.Row, cell.Column, distance, weight)
      {
      }

      public CellNeighbor(int row, int column, double distance, double weight)
      {
         Row = row;
         Column = column;
         Distance = distance;
         Weight = weight;
      }

      public int Row { get; }

      public int Column { get; }

      public double Distance { get; }

      public double Weight { internal set; get; }
   }
}
