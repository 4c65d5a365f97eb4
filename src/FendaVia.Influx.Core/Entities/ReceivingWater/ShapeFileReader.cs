/*
 * Reads every shape of a shapefile into an array, opening its attribute table through an OLE DB
 * connection string.
 */
using System.Linq;
using FendaVia.Shapefile;
using Shape = FendaVia.Shapefile.Shape;

namespace FendaVia.Influx.Entities.ReceivingWater
{
    internal class ShapeFileReader : IShapeFileReader
    {
        #region Public methods

        public Shape[] Read(string shapeFilePath)
        {
            using (var shapefile = new FendaVia.Shapefile.Shapefile(shapeFilePath, "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=dBase IV"))
            {
                // ToArray reads all shapes before the using block disposes the shapefile, so the
                // returned array stays usable afterwards.
                return shapefile.ToArray();
            }
        }

        #endregion
    }
}
