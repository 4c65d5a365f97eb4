using DotSpatial.Projections;

using FendaVia.Influx.Entities;
using FendaVia.Shapefile;

namespace FendaVia.Influx.Entities.ReceivingWater
{
    /// <summary>
    /// Read a shapeFile and return all shape from it
    /// </summary>
    public interface IShapeFileReader
    {
        /// <summary>
        /// Return all shape in the shape file
        /// </summary>
        /// <param name="shapeFilePath">Path of the shape file</param>
        /// <returns>Array of shapes contain in the file</returns>
        Shape[] Read(string shapeFilePath);
    }
}
