using System.Collections.Generic;

namespace FendaVia.Influx.Spatial
{
    /// <summary>
    /// Element of a mesh
    /// </summary>
    public class MeshElement
    {
        /// <summary>
        /// New instance of <see cref="MeshElement"/>
        /// </summary>
        public MeshElement()
        {
            // Both lists start empty and are filled by the reader. Tags gets TagNumber values, and
            // Nodes gets node identifiers that must match MeshNode.Id.
            this.Tags = new List<int>();
            Nodes = new List<int>();
        }

        /// <summary>
        /// Element type
        /// </summary>
        public MeshElementType Type { get; set; }

        /// <summary>
        /// Element identifier
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Number of tags
        /// </summary>
        public int TagNumber { get; set; }

        /// <summary>
        /// Element tags
        /// </summary>
        public List<int> Tags { get; set; }

        /// <summary>
        /// Identifiers of the element nodes
        /// </summary>
        public List<int> Nodes { get; set; }
    }
}
