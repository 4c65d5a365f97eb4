/*
 * Finds, for each cell of an output grid, the nearby input grid cells and the inverse-distance
 * weights used to combine their values. GetCellDependencies first asks the persistence layer for a
 * stored result, and computes and saves one only when that result is empty. All of this runs under
 * one lock, so concurrent callers do not compute or write the same pair at once.
 */
using FendaVia.Influx.Spatial;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.TimeSeries
{
   internal class CellDependencyManager
   {
      private readonly int maximumNeighbors;

      private readonly int power;

      private readonly object sync = new object();

      private readonly ICellDependencyPersistance cellDependencyPersistance;

      public CellDependencyManager(int maximumNeighbors, int power) : this(maximumNeighbors, power, new CellDependencyFilePersistance())
      { 
      }

      internal CellDependencyManager(int maximumNeighbors, int power, ICellDependencyPersistance cellDependencyPersistance)
      {
         this.maximumNeighbors = maximumNeighbors;
         this.power = power;
         this.cellDependencyPersistance = cellDependencyPersistance;
      }

      /// <summary>
      /// An empty stored array counts as absent, so a grid pair whose computed result is empty is
      /// recomputed and saved again on each call.
      /// </summary>
      public CellDependency[] GetCellDependencies(SpatialGridInflux inputGrid, SpatialGridInflux outputGrid)
      {
         lock (sync)
         {
            var dependencies = cellDependencyPersistance.GetDependencies(inputGrid, outputGrid);
            if (dependencies.Length == 0)
            {
               dependencies = ComputeCellDepencies(inputGrid, outputGrid);
               cellDependencyPersistance.SaveDependencies(inputGrid, outputGrid, dependencies);
            }
            return dependencies;
         }
      }

      private CellDependency[] ComputeCellDepencies(SpatialGridInflux inputGrid, SpatialGridInflux outputGrid)
      {
         FendaVia.Em2s.ValidationHelper.IsNotNull(inputGrid);
         FendaVia.Em2s.ValidationHelper.IsNotNull(outputGrid);

         var allInputCellsFromInputGrid = inputGrid.Cells;
         // Keeps the input cells whose vertex extent overlaps the output grid's bounds. This
         // subset is searched for output cells whose center lies inside the input grid.
         var allInputCellsFromInputGridInventory = inputGrid.Cells.Where(c => c.Vertices.Max(v => v.Latitude) >= outputGrid.Bounds.South && c.Vertices.Min(v => v.Latitude) <= outputGrid.Bounds.North &&
                                                                       c.Vertices.Min(v => v.Longitude) <= outputGrid.Bounds.East && c.Vertices.Max(v => v.Longitude) >= outputGrid.Bounds.West).ToArray();

         // Twice the largest latitude or longitude span of any input cell sets the half-size of
         // the search box around each output cell center.
         var maxLatitudeDifferenceBetweenVertices = 2 * inputGrid.Cells.Max(c => c.Vertices.Max(a => a.Latitude) - c.Vertices.Min(b => b.Latitude));
         var maxLongitudeDifferenceBetweenVertices = 2 * inputGrid.Cells.Max(c => c.Vertices.Max(a => a.Longitude) - c.Vertices.Min(b => b.Longitude));
         var result = new List<CellDependency>();

         foreach (var cell in outputGrid.Cells)
         {
            var allCells = allInputCellsFromInputGrid;
            IEnumerable<CellNeighbor> neighbors = null;
            // This is the distance from the cell center to its farthest vertex; below 5% of it,
            // the nearest input cell is taken alone.
            var maxVerticesDistance = cell.Vertices.Select(i => DistanceHelper.ComputeDistance(i, cell.Center)).Max();
            var minVerticesDistance = maxVerticesDistance * 0.05;
            CellNeighbor[] cellNeighbors;

            if (inputGrid.Bounds.IsLocationInside(cell.Center))
            {

               var east = cell.Center.Longitude + maxLongitudeDifferenceBetweenVertices;
               var West = cell.Center.Longitude - maxLongitudeDifferenceBetweenVertices;
               var south = cell.Center.Latitude - maxLatitudeDifferenceBetweenVertices;
               var north = cell.Center.Latitude + maxLatitudeDifferenceBetweenVertices;
               var boundingBox = new GeoBound(north, south, east, West);

               neighbors = allInputCellsFromInputGridInventory
                   .Where(inputCell => boundingBox.IsLocationInside(inputCell.Center))
                   .Select(inputCell => new CellNeighbor(inputCell, DistanceHelper.ComputeDistance(inputCell.Center, cell.Center), 1.0));
            }
            else
            {
               // For an output center outside the input grid's bounds, every input cell is a
               // candidate, but only those closer than the farthest-vertex distance remain.
               neighbors = allInputCellsFromInputGrid
               .Select(inputCell => new CellNeighbor(inputCell, DistanceHelper.ComputeDistance(inputCell.Center, cell.Center), 1))
               .Where(neighbor => neighbor.Distance < maxVerticesDistance);
            }

            // Only the maximumNeighbors nearest candidates are kept; a value of zero gives an
            // empty dependency.
            cellNeighbors = neighbors.OrderBy(n => n.Distance).Take(maximumNeighbors).ToArray();
            if (cellNeighbors.Length > 0 && cellNeighbors[0].Distance < minVerticesDistance)
            {
               cellNeighbors = new[] { cellNeighbors[0] };
            }
            else
            {
               if (cellNeighbors.Length > 1)
               {
                  // neighbors is a deferred query, so this re-enumerates every candidate and sums
                  // their distances, not only those of the kept neighbors. Example with power 2
                  // and candidate distances 1 and 2: the sum is 3 and the weights are 9 and 2.25.
                  // The weights are not normalized, and a single neighbor keeps weight 1.
                  var sum = neighbors.Sum(x => x.Distance);
                  foreach (var cellNeighbor in cellNeighbors)
                  {
                     cellNeighbor.Weight = Math.Pow(sum, power) / Math.Pow(cellNeighbor.Distance, power);
                  }
               }
            }
            result.Add(new CellDependency(cell, cellNeighbors));
         }
         return result.ToArray();
      }
   }
}
