using System;

namespace FendaVia.Influx.TimeSeries.SpatialToSpatial
{
    /// <summary>
    /// Thrown when a <see cref="Matrix"/> operation cannot be done (e.g. a matrix that cannot be inverted).
    /// </summary>
    public class MatrixException : Exception
    {
        public MatrixException(string message)
            : base(message)
        {
        }
    }
}
