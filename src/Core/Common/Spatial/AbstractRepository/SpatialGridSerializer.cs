/*
 * Writes a spatial grid's geometry as attributes of a new "Grid" child element appended to a given
 * XML element. A regularly spaced rectangular grid gets a single DX and DY increment, while an
 * irregularly spaced one gets space-separated lists of increments. A grid that is a
 * SpatialGridInflux also gets its four bound coordinates. A null grid writes nothing at all, not
 * even the empty element.
 */
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using FendaVia.Em2s;

namespace FendaVia.Influx.Spatial
{
    public static class SpatialGridSerializer
    {
        /// <summary>
        /// Fonction réservé a la serialization en XML. (Service/PublicationSpatialTimeSeriesToNetCDF ) Ne fonctionne pas avec les grid RectangularSpatialGrid et RectangularRegularySpacedSpatialGrid non constructed
        /// </summary>
        public static void WriteGrid(XElement element, SpatialGrid spatialGrid)
        {
            // A null grid returns before any element is created, so the caller's element is left
            // exactly as it was.
            if (spatialGrid == null)
                return;

            var gridElement = new XElement("Grid");
            // The child is attached before any attribute is set, so a grid that matches none of
            // the type tests below still leaves an attribute-less Grid element.
            element.Add(gridElement);

            // il semblerait que ces attributs du grid soient utilisés pour le publication du spatiatTimeSeries en HSD.
            if (spatialGrid is RectangularRegularySpacedSpatialGrid realRegularlyGrid)
            {
                // Projection is written only when one is set, so readers of this XML must treat
                // the attribute as optional.
                if (realRegularlyGrid.Projection != null)
                {
                    gridElement.AddAttribute("Projection", realRegularlyGrid.Projection.Proj4);
                }
                gridElement.AddAttribute("Type", "Rectangular");
                gridElement.AddAttribute("Spacing", "Constant");
                gridElement.AddAttribute("Columns", realRegularlyGrid.Columns);
                gridElement.AddAttribute("Rows", realRegularlyGrid.Rows);
                gridElement.AddAttribute("X", realRegularlyGrid.HorizontalFirstPoint);
                gridElement.AddAttribute("Y", realRegularlyGrid.VerticalFirstPoint);
                gridElement.AddAttribute("DX", realRegularlyGrid.HorizontalIncrement);
                gridElement.AddAttribute("DY", realRegularlyGrid.VerticalIncrement);
            }
            else if (spatialGrid is RectangularIrregularySpacedSpatialGrid realIrregularlyGrid)
            {
                if (realIrregularlyGrid.Projection != null)
                {
                    gridElement.AddAttribute("Projection", realIrregularlyGrid.Projection.Proj4);
                }
                gridElement.AddAttribute("Type", "Rectangular");
                gridElement.AddAttribute("Spacing", "Irregular");
                gridElement.AddAttribute("Columns", realIrregularlyGrid.Columns);
                gridElement.AddAttribute("Rows", realIrregularlyGrid.Rows);
                gridElement.AddAttribute("X", realIrregularlyGrid.HorizontalFirstPoint);
                gridElement.AddAttribute("Y", realIrregularlyGrid.VerticalFirstPoint);
                // Increments are formatted with the invariant culture, so the decimal separator is
                // a dot on any machine; increments 0.5 and 1.25 give DX="0.5 1.25".
                var DX_road = realIrregularlyGrid.HorizontalIncrements.Select(c => string.Format(CultureInfo.InvariantCulture, "{0}", c));
                var DY_road = realIrregularlyGrid.VerticalIncrements.Select(c => string.Format(CultureInfo.InvariantCulture, "{0}", c));
                gridElement.AddAttribute("DX", string.Join(" ", DX_road));
                gridElement.AddAttribute("DY", string.Join(" ", DY_road));
            }

            //ajout du compte pour tous les autres
            if (spatialGrid is SpatialGridInflux spatialGridInflux)
            {
                // This test stands apart from the if/else chain above, so bounds are added on top
                // of any geometry attributes already written.
                gridElement.AddAttribute("South", spatialGridInflux.Bounds.South);
                gridElement.AddAttribute("North", spatialGridInflux.Bounds.North);
                gridElement.AddAttribute("West", spatialGridInflux.Bounds.West);
                gridElement.AddAttribute("East", spatialGridInflux.Bounds.East);
            }
        }
    }
}
