/*
 * Replaces the cells of an existing unstructured spatial grid with the elements of a mesh file.
 * Update finds the target grid, parses the file with MeshReader, and turns each mesh element into
 * one cell, converting node coordinates to WGS when the grid has a projection. It then lays the
 * cells out as one column and saves the entity through the import context. Creating a new entity
 * from a file is not supported.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Configuration;

namespace FendaVia.Influx.Spatial.Mesh
{
    /// <summary>
    /// MeshImportService allows to import a grid file from a MIKE 11 model
    /// </summary>
    /// <seealso cref="FendaVia.Influx.Configuration.IConfigurationImport" />
    public class MeshImportService : IConfigurationImport
    {
        /// <inheritdoc />
        public void Import(IConfigurationImportContext context, byte[] fileContent)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Update the configuration of an entity and build model's grid cells from a grid file
        /// </summary>
        /// <param name="context">represent the configuration import context.</param>
        /// <param name="entityTargetId">represent the Id of the model to update.</param>
        /// <param name="fileContent">represent the model grid file.</param>
        public void Update(IConfigurationImportContext context, Guid entityTargetId, byte[] fileContent)
        {
            ValidationHelper.IsNotNull(context);
            ValidationHelper.IsNotNull(fileContent);

            // Single throws if no grid, or more than one grid, has the target id.
            var model = context.AllEntities.OfType<UnstructureSpatialGrid>().Single(e => e.Id == entityTargetId);

            var grid = MeshReader.ProcessFile(fileContent);
            var cells = BuildCells(model, grid);

            // The cell list is assigned before Rows is set, so Rows matches the number of mesh
            // elements. For example, 500 elements give 500 rows in one column.
            model.GridCells = new Collection<SpatialCell>(cells);
            model.Columns = 1;
            model.Rows = cells.Count;

            context.UpdateEntity(model);
        }

        private static List<SpatialCell> BuildCells(UnstructureSpatialGrid influxGrid, MeshGrid grid)
        {
            // Single inside the grouping throws if two nodes share an id.
            var nodes = grid.Nodes.GroupBy(e => e.Id).ToDictionary(e => e.Key, a => a.Single());
            var cells = new List<SpatialCell>();
            foreach (var element in grid.Elements)
            {
                var locationArray = new List<Location>();
                foreach (var quadNodeId in element.Nodes)
                {
                    if (nodes.ContainsKey(quadNodeId))
                    {
                        var node = nodes[quadNodeId];
                        double x = node.X;
                        double y = node.Y;

                        // Without a projection, node X and Y are used as they are, as longitude
                        // and latitude.
                        if (influxGrid.Projection != null)
                        {
                            var location = (Location)influxGrid.Projection.ConvertToWgs(node.X, node.Y);
                            x = location.Longitude;
                            y = location.Latitude;
                        }

                        // Location takes latitude first, so y goes before x.
                        locationArray.Add(new Location(y, x));
                    }
                    else
                    {
                        // An element that refers to a node id not found in the file stops the
                        // whole import.
                        throw new NotSupportedException(StringHelper.FormatInvariantCulture(SpatialResources.MissingMeshNode, quadNodeId, element.Id));
                    }
                }

                // Element ids are treated as 1-based: element 1 becomes row 0, and every cell goes
                // in column 0.
                var cell = new SpatialCell(element.Id - 1, 0, locationArray.ToArray());
                cells.Add(cell);
            }

            return cells;
        }
    }
}
