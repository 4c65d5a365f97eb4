namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// A function interpolating scattered values (longitude as abscissa, latitude as ordinate) on a regular grid.
    /// </summary>
    public interface ISpatialInterpolerFunction
    {
        /// <summary>
        /// Gets the values at the nodes of a <paramref name="gridWidth"/> x <paramref name="gridHeight"/> grid laid over
        /// the rectangle; <c>result[x, y]</c>.
        /// </summary>
        double[,] GetInterpolatedGrid(int gridWidth, int gridHeight, double rectXmin, double rectYmin, double rectXmax, double rectYmax);
    }
}
