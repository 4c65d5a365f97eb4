using System;
using System.Linq;
using FendaVia.Em2s;

namespace FendaVia.Influx.Spatial.GeoJson
{
    /// <summary>
    /// Provides methods to convert <see cref="IGeometry"/> to <see cref="GeoJsonGeometry"/> and vice versa.
    /// </summary>
    public static class GeoJsonConverter
    {
        /// <summary>
        /// Creates a geo json geometry from an <see cref="IGeometry"/> instance.
        /// </summary>
        /// <param name="geometry">The geometry to convert.</param>
        /// <returns>A <see cref="GeoJsonGeometry"/> instance.</returns>
        public static GeoJsonGeometry FromGeometry(IGeometry geometry)
        {
            ValidationHelper.IsNotNull(geometry);
            // Only Polygon and CompositeGeometry are handled. Any other geometry throws
            // NotSupportedException.
            if (geometry is Polygon p)
            {
                return new GeoJsonPolygon(p);
            }

            if (geometry is CompositeGeometry c)
            {
                // OfType silently drops composite items that are not polygons, so a composite with
                // no polygons yields an empty MultiPolygon.
                return new GeoJsonMultiPolygon(c.Items.OfType<Polygon>().Select(p => new GeoJsonPolygon(p)));
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Creates an <see cref="IGeometry"/> from a <see cref="GeoJsonGeometry"/> instance.
        /// </summary>
        /// <param name="geometry">The geometry to convert.</param>
        /// <returns>A <see cref="IGeometry"/> instance.</returns>
        public static IGeometry ToGeometry(GeoJsonGeometry geometry)
        {
            ValidationHelper.IsNotNull(geometry);
            if (geometry is GeoJsonPolygon p)
            {
                return new Polygon(p.ExteriorRing.ToLinearRing(), GeoJsonLinearRing.ToLinearRings(p.InteriorRings));
            }

            // A GeoJsonMultiLineString can be read from JSON but is not converted here, so it
            // reaches the NotSupportedException below.
            if (geometry is GeoJsonMultiPolygon m)
            {
                return new CompositeGeometry(m.Items.OfType<GeoJsonPolygon>().Select(p => new Polygon(p.ExteriorRing.ToLinearRing(), GeoJsonLinearRing.ToLinearRings(p.InteriorRings))));
            }

            throw new NotSupportedException();
        }
    }
}
