// Stand-in for the maker's FendaVia.Shapefile library: reads the shapes and their attributes
// (dBase metadata) of an Esri shapefile, handing the reading to the served NetTopologySuite.IO.Esri.Shapefile package.
using System.Collections;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using EsriShapefile = NetTopologySuite.IO.Esri.Shapefile;

namespace FendaVia.Shapefile
{
    /// <summary>Shape types of the Esri shapefile specification.</summary>
    public enum ShapeType
    {
        Null = 0,
        Point = 1,
        PolyLine = 3,
        Polygon = 5,
        MultiPoint = 8,
        PointZ = 11,
        PolyLineZ = 13,
        PolygonZ = 15,
        MultiPointZ = 18,
        PointM = 21,
        PolyLineM = 23,
        PolygonM = 25,
        MultiPointM = 28,
        MultiPatch = 31,
    }

    /// <summary>A point with double coordinates.</summary>
    public struct PointD
    {
        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public override string ToString() => $"{X}, {Y}";
    }

    /// <summary>A bounding rectangle.</summary>
    public struct RectangleD
    {
        public RectangleD(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }
    }

    /// <summary>A shape read from a shapefile, with its metadata (the dBase attributes of its record).</summary>
    public class Shape
    {
        private readonly Dictionary<string, string> metadata;

        public Shape(ShapeType type, int recordNumber, IDictionary<string, string> metadata)
        {
            Type = type;
            RecordNumber = recordNumber;
            this.metadata = new Dictionary<string, string>(metadata ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
        }

        public ShapeType Type { get; }

        public int RecordNumber { get; }

        /// <summary>The attributes of the shape's record, by field name (case insensitive).</summary>
        public IReadOnlyDictionary<string, string> Metadata => metadata;

        /// <summary>Returns the value of an attribute, or null if the record has no such field.</summary>
        public string GetMetadata(string metadataName)
        {
            return metadataName != null && metadata.TryGetValue(metadataName, out string value) ? value : null;
        }

        public string[] GetMetadataNames() => metadata.Keys.ToArray();
    }

    public class ShapePoint : Shape
    {
        public ShapePoint(ShapeType type, int recordNumber, IDictionary<string, string> metadata, PointD point)
            : base(type, recordNumber, metadata)
        {
            Point = point;
        }

        public PointD Point { get; }
    }

    public class ShapeMultiPoint : Shape
    {
        public ShapeMultiPoint(ShapeType type, int recordNumber, IDictionary<string, string> metadata, PointD[] points)
            : base(type, recordNumber, metadata)
        {
            Points = points;
        }

        public PointD[] Points { get; }
    }

    /// <summary>Shape made of parts (rings of a polygon or lines of a polyline).</summary>
    public class ShapePolyLine : Shape
    {
        public ShapePolyLine(ShapeType type, int recordNumber, IDictionary<string, string> metadata, List<PointD[]> parts)
            : base(type, recordNumber, metadata)
        {
            Parts = parts;
            BoundingBox = ComputeBoundingBox(parts);
        }

        public List<PointD[]> Parts { get; }

        public RectangleD BoundingBox { get; }

        private static RectangleD ComputeBoundingBox(List<PointD[]> parts)
        {
            var all = parts.SelectMany(p => p).ToList();
            if (all.Count == 0)
            {
                return new RectangleD();
            }
            return new RectangleD(all.Min(p => p.X), all.Max(p => p.Y), all.Max(p => p.X), all.Min(p => p.Y));
        }
    }

    /// <summary>Polygon: outer rings are clockwise, holes counter-clockwise (as in the shapefile specification).</summary>
    public class ShapePolygon : ShapePolyLine
    {
        public ShapePolygon(ShapeType type, int recordNumber, IDictionary<string, string> metadata, List<PointD[]> parts)
            : base(type, recordNumber, metadata, parts)
        {
        }
    }

    /// <summary>An Esri shapefile (the .shp with its .dbf beside it), enumerated shape by shape.</summary>
    public class Shapefile : IEnumerable<Shape>, IDisposable
    {
        private List<Shape> shapes;

        public Shapefile(string path)
        {
            FilePath = path ?? throw new ArgumentNullException(nameof(path));
        }

        /// <param name="path">Path of the .shp file.</param>
        /// <param name="connectionStringTemplate">OLE DB connection string template once used to read the dBase file; kept for callers, the attributes are read directly.</param>
        public Shapefile(string path, string connectionStringTemplate)
            : this(path)
        {
            ConnectionStringTemplate = connectionStringTemplate;
        }

        public string FilePath { get; }

        public string ConnectionStringTemplate { get; }

        public bool IsOpen => shapes != null;

        public int Count
        {
            get
            {
                Open();
                return shapes.Count;
            }
        }

        public ShapeType Type
        {
            get
            {
                Open();
                return shapes.Count > 0 ? shapes[0].Type : (ShapeType)(int)EsriShapefile.GetShapeType(FilePath);
            }
        }

        public void Open()
        {
            if (shapes != null)
            {
                return;
            }
            if (!File.Exists(FilePath))
            {
                throw new FileNotFoundException("Shapefile not found.", FilePath);
            }

            var shapeType = (ShapeType)(int)EsriShapefile.GetShapeType(FilePath);
            var result = new List<Shape>();
            int recordNumber = 1;
            foreach (Feature feature in EsriShapefile.ReadAllFeatures(FilePath))
            {
                result.Add(ToShape(shapeType, recordNumber++, feature));
            }
            shapes = result;
        }

        public void Close()
        {
            shapes = null;
        }

        public IEnumerator<Shape> GetEnumerator()
        {
            Open();
            return shapes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            Close();
        }

        private static Shape ToShape(ShapeType fileType, int recordNumber, Feature feature)
        {
            var metadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (feature.Attributes != null)
            {
                foreach (string name in feature.Attributes.GetNames())
                {
                    metadata[name] = Convert.ToString(feature.Attributes[name], System.Globalization.CultureInfo.InvariantCulture)?.Trim();
                }
            }

            Geometry geometry = feature.Geometry;
            if (geometry == null || geometry.IsEmpty)
            {
                return new Shape(ShapeType.Null, recordNumber, metadata);
            }

            switch (geometry)
            {
                case Point point:
                    return new ShapePoint(fileType, recordNumber, metadata, new PointD(point.X, point.Y));
                case MultiPoint multiPoint:
                    return new ShapeMultiPoint(fileType, recordNumber, metadata, multiPoint.Coordinates.Select(ToPoint).ToArray());
                case Polygon or MultiPolygon:
                {
                    var parts = new List<PointD[]>();
                    for (int i = 0; i < geometry.NumGeometries; i++)
                    {
                        var polygon = (Polygon)geometry.GetGeometryN(i);
                        parts.Add(Ring(polygon.ExteriorRing.Coordinates, clockwise: true));
                        foreach (var hole in polygon.InteriorRings)
                        {
                            parts.Add(Ring(hole.Coordinates, clockwise: false));
                        }
                    }
                    return new ShapePolygon(fileType, recordNumber, metadata, parts);
                }
                default:
                {
                    var parts = new List<PointD[]>();
                    for (int i = 0; i < geometry.NumGeometries; i++)
                    {
                        parts.Add(geometry.GetGeometryN(i).Coordinates.Select(ToPoint).ToArray());
                    }
                    return new ShapePolyLine(fileType, recordNumber, metadata, parts);
                }
            }
        }

        private static PointD[] Ring(Coordinate[] coordinates, bool clockwise)
        {
            var points = coordinates.Select(ToPoint).ToArray();
            if (coordinates.Length >= 4 && Orientation.IsCCW(coordinates) == clockwise)
            {
                Array.Reverse(points);
            }
            return points;
        }

        private static PointD ToPoint(Coordinate coordinate) => new PointD(coordinate.X, coordinate.Y);
    }
}
