using FendaVia.Em2s;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendaVia.Influx.Spatial
{
    /// <summary>
    /// A mesh grid is a special type of spatial grid
    /// Does not have row & columns, has definition of cells and nodes
    /// </summary>
    public class MeshGrid
    {
        /// <summary>
        /// New instance of <see cref="MeshGrid"/>
        /// </summary>
        public MeshGrid()
        {
            // Empty arrays, so building from an untouched grid gives zero cells rather than
            // failing.
            Nodes = new MeshNode[] { };
            Elements = new MeshElement[] { };
        }

        /// <summary>
        /// Mesh nodes
        /// </summary>
        public MeshNode[] Nodes { get; set; }

        /// <summary>
        /// Mesh elements
        /// </summary>
        public MeshElement[] Elements { get; set; }
        /// <summary>
        /// Build unstuctured spatial grid
        /// </summary>
        /// <returns></returns>
        public UnstructureSpatialGrid BuildUnstructuredSpatialGrid()
        {
            var gridResult = new UnstructureSpatialGrid();

            // A node id that appears twice makes Single throw InvalidOperationException.
            var nodesDictionary = Nodes.GroupBy(e => e.Id).ToDictionary(e => e.Key, a => a.Single());

            var cells = new List<SpatialCell>();

            foreach (var element in Elements)
            {
                var cellLocations = new List<Location>();
                foreach (var nodeId in element.Nodes)
                {
                    if (nodesDictionary.ContainsKey(nodeId))
                    {
                        var node = nodesDictionary[nodeId];
                        // Node X goes in as the first Location argument and Y as the second. Z is
                        // dropped.
                        cellLocations.Add(new Location(node.X, node.Y));
                    }
                    else
                    {
                        // One element naming an unknown node aborts the whole build.
                        throw new System.NotSupportedException(StringHelper.FormatInvariantCulture(SpatialResources.MissingMeshNode, nodeId, element.Id));
                    }
                }
                // Element id 1 is passed as 0, id 2 as 1, and so on.
                var cell = new SpatialCell(0, element.Id - 1, cellLocations.ToArray());
                cells.Add(cell);
            }
            gridResult.GridCells = new System.Collections.ObjectModel.Collection<SpatialCell>(cells);
            // The grid has one column, with one row per element.
            gridResult.Columns = 1;
            gridResult.Rows = cells.Count;

            return gridResult;
        }
    }
}
