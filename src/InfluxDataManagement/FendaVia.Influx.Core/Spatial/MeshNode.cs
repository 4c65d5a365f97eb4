namespace FendaVia.Influx.Spatial
{
    /// <summary>
    /// Node of a mesh
    /// </summary>
    public class MeshNode
    {
        /// <summary>
        /// New instance of <see cref="MeshNode"/>
        /// </summary>
        /// <param name="id"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public MeshNode(int id, double x, double y, double z)
        {
            // Plain holder for one node line of a mesh file: the identifier, then X, Y and Z, in
            // the order the reader parses them.
            X = x;
            Y = y;
            Z = z;
            Id = id;
        }

        /// <summary>
        /// Node identifier
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// X coordinate
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Y coordinate
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Z coordinate
        /// </summary>
        public double Z { get; set; }
    }
}
