using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FendaVia.Influx.Spatial;
using FendaVia.Shapefile;

namespace FendaVia.Influx.Utils
{
    /// <summary>
    /// Reading of the shapefiles imported into the configuration (areas, collection systems, catchments): the shapes of
    /// a directory, their projection, their names and their vertices.
    /// </summary>
    public static class ShapeHelper
    {
        /// <summary>
        /// The WGS84 projection, assumed for a shapefile without .prj file.
        /// </summary>
        public const string Wgs84Proj4 = "+proj=longlat +datum=WGS84 +no_defs";

        /// <summary>
        /// The attribute names a shape's name is read from, in order of preference.
        /// </summary>
        private static readonly string[] NameFields = { "NAME", "NOM", "NAMES", "LABEL", "LIBELLE", "ID" };

        /// <summary>
        /// Reads all the shapes of the shapefiles (.shp) found in <paramref name="directory"/> and its sub-directories.
        /// </summary>
        public static List<Shape> GetShapes(string directory)
        {
            var shapes = new List<Shape>();
            foreach (var file in FindFiles(directory, "*.shp"))
            {
                using (var shapefile = new FendaVia.Shapefile.Shapefile(file))
                {
                    shapes.AddRange(shapefile);
                }
            }

            return shapes;
        }

        /// <summary>
        /// Gets the projection of the shapefile of <paramref name="directory"/> from its .prj file (WGS84 without one).
        /// </summary>
        public static ProjectionSystem GetProjectionSystem(string directory)
        {
            var projectionFile = FindFiles(directory, "*.prj").FirstOrDefault();
            if (projectionFile == null)
            {
                return new ProjectionSystem { Name = "WGS84", Code = "EPSG:4326", Proj4 = Wgs84Proj4 };
            }

            return new ProjectionSystem { Name = Path.GetFileNameWithoutExtension(projectionFile), Esri = File.ReadAllText(projectionFile).Trim() };
        }

        /// <summary>
        /// Gets the name of a shape from its attributes (NAME, NOM, LABEL... field), else its record number.
        /// </summary>
        public static string GetShapeName(Shape shape)
        {
            if (shape == null)
            {
                throw new ArgumentNullException(nameof(shape));
            }

            foreach (var field in NameFields)
            {
                var value = shape.GetMetadata(field);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value.Trim();
                }
            }

            var named = shape.GetMetadataNames().FirstOrDefault(n => n.IndexOf("NAME", StringComparison.OrdinalIgnoreCase) >= 0
                                                                    || n.IndexOf("NOM", StringComparison.OrdinalIgnoreCase) >= 0);
            var namedValue = named == null ? null : shape.GetMetadata(named);
            return string.IsNullOrWhiteSpace(namedValue)
                ? shape.RecordNumber.ToString(System.Globalization.CultureInfo.InvariantCulture)
                : namedValue.Trim();
        }

        /// <summary>
        /// Gets the vertices of a shape, one array per part (a point is one part of one vertex).
        /// </summary>
        public static PointD[][] GetShapeVertices(Shape shape)
        {
            switch (shape)
            {
                case ShapePoint point:
                    return new[] { new[] { point.Point } };
                case ShapeMultiPoint multiPoint:
                    return new[] { multiPoint.Points };
                case ShapePolyLine polyLine:
                    return polyLine.Parts.ToArray();
                case null:
                    throw new ArgumentNullException(nameof(shape));
                default:
                    return Array.Empty<PointD[]>();
            }
        }

        /// <summary>
        /// Whether the ring turns clockwise (in the shapefile convention, an outer ring; holes turn counter-clockwise).
        /// </summary>
        public static bool IsClockwise(PointD[] ring)
        {
            if (ring == null || ring.Length < 3)
            {
                return false;
            }

            double sum = 0;
            for (int i = 0; i < ring.Length; i++)
            {
                var current = ring[i];
                var next = ring[(i + 1) % ring.Length];
                sum += (next.X - current.X) * (next.Y + current.Y);
            }

            return sum > 0;
        }

        private static IEnumerable<string> FindFiles(string directory, string pattern)
        {
            if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
            {
                return Enumerable.Empty<string>();
            }

            return Directory.EnumerateFiles(directory, pattern, SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal);
        }
    }
}
