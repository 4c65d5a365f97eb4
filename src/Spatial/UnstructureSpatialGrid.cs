using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Spatial
{
    /// <summary>
    /// Represents a spatial grid based on a list of spatial cells.
    /// It doesn't automatically compute spatial grid grid at any time.
    /// Cells are defined externally, maintenance of the model provided by Mike is also stored
    /// in the influx application.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SpatialResources), nameof(SpatialResources.UnstructureSpatialGrid))]
    public class UnstructureSpatialGrid : SpatialGridInflux
    {
        private IReadOnlyList<SpatialCell> gridCells;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnstructureSpatialGrid"/> class.
        /// </summary>
        public UnstructureSpatialGrid()
        {
        }

        /// <summary>
        /// Gets the grid angle, in degrees.
        /// </summary>
        public override double GridAngleInDegrees => 0;

        /// <summary>
        /// Gets or sets the grid cells composing this spatial grid.
        /// </summary>
        /// <value>
        /// The grid cells.
        /// </value>
        public IReadOnlyList<SpatialCell> GridCells
        {
            get => this.gridCells;

            set
            {
                this.gridCells = value;

                // Release the cached grid, in case we are trying to access it before generating cells
                this.ClearGrid();
            }
        }

        /// <summary>
        /// This byte array is the persisted form of the cells. Its layout must stay in step between
        /// the getter and the setter.
        /// </summary>
        [ConfigurationPersistable]
        private byte[] SerializedCells
        {
            get
            {
                // Null cells are saved as an empty array, and the setter maps empty back to null.
                if (this.gridCells == null)
                {
                    return Array.Empty<byte>();
                }

                // Layout: an Int32 cell count, then per cell Int32 row, Int32 column and Int32
                // vertex count, then two doubles per vertex. One cell with 4 vertices takes 4 + 12
                // + 4×16 = 80 bytes.
                using (MemoryStream memStream = new MemoryStream())
                using (BinaryWriter writer = new BinaryWriter(memStream))
                {
                    writer.Write(this.gridCells.Count);
                    foreach (SpatialCell c in this.GridCells)
                    {
                        writer.Write(c.Row);
                        writer.Write(c.Column);
                        writer.Write(c.Vertices.Length);
                        foreach (var location in c.Vertices)
                        {
                            // Latitude is written before longitude. The reader depends on this
                            // order.
                            writer.Write(location.Latitude);
                            writer.Write(location.Longitude);
                        }
                    }

                    return memStream.ToArray();
                }
            }

            set
            {
                if (value == null || value.Length == 0)
                {
                    this.gridCells = null;
                    return;
                }

                var cells = new List<SpatialCell>();
                using (MemoryStream memStream = new MemoryStream(value))
                using (BinaryReader reader = new BinaryReader(memStream))
                {
                    var total = reader.ReadInt32();
                    for (int i = 0; i < total; i++)
                    {
                        var row = reader.ReadInt32();
                        var column = reader.ReadInt32();

                        var count = reader.ReadInt32();
                        var locations = new Location[count];
                        for (int j = 0; j < count; j++)
                        {
                            // C# evaluates arguments left to right, so the first double read is
                            // the latitude.
                            locations[j] = new Location(reader.ReadDouble(), reader.ReadDouble());
                        }

                        cells.Add(new SpatialCell(row, column, locations));
                    }
                }

                // Assigning through the property also clears the cached grid.
                this.GridCells = cells;
            }
        }

        /// <inheritdoc />
        protected override SpatialCell[] ConstructCells()
        {
            // Returns a copy. A null cell list throws here.
            return this.gridCells.ToArray();
        }

        /// <inheritdoc />
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            // Let us allow empty unstructure grids at validation because import is done asynchronously
            if (this.SerializedCells?.Length > 0)
            {
                // An empty but non-null cell list still serializes to 4 bytes, so only a null list
                // skips validation.
                base.OnValidate(context);
            }
        }
    }
}
