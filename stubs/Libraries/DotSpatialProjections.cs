// Stand-in for the DotSpatial.Projections library (no registry serves it): projection definitions
// read from Proj4 or Esri strings, and point reprojection, all handed to the served ProjNET package.
using System.Globalization;
using System.Text;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace DotSpatial.Projections
{
    /// <summary>A coordinate system, as given by a Proj4 or an Esri (WKT) definition.</summary>
    public class ProjectionInfo
    {
        private static readonly CoordinateSystemFactory Factory = new CoordinateSystemFactory();

        private ProjectionInfo(CoordinateSystem coordinateSystem, string proj4String, string esriString)
        {
            CoordinateSystem = coordinateSystem;
            Proj4String = proj4String;
            EsriString = esriString;
        }

        /// <summary>The ProjNET coordinate system that does the work.</summary>
        public CoordinateSystem CoordinateSystem { get; }

        public string Proj4String { get; }

        public string EsriString { get; }

        public bool IsLatLon => CoordinateSystem is GeographicCoordinateSystem;

        public string Name => CoordinateSystem.Name;

        public static ProjectionInfo FromProj4String(string proj4String)
        {
            if (string.IsNullOrWhiteSpace(proj4String))
            {
                throw new ArgumentException("The Proj4 string is empty.", nameof(proj4String));
            }
            // The Proj4 text is rewritten as WKT and read by ProjNET, so only the projections
            // handled in Proj4ToWkt.Convert are accepted and any other throws ArgumentException.
            // DotSpatial instead reads the Proj4 parameters into its own, much larger set of
            // projections.
            string wkt = Proj4ToWkt.Convert(proj4String);
            return new ProjectionInfo(Factory.CreateFromWkt(wkt), proj4String, null);
        }

        public static ProjectionInfo FromEsriString(string esriString)
        {
            if (string.IsNullOrWhiteSpace(esriString))
            {
                throw new ArgumentException("The Esri string is empty.", nameof(esriString));
            }
            return new ProjectionInfo(Factory.CreateFromWkt(esriString), null, esriString);
        }

        public static ProjectionInfo FromCoordinateSystem(CoordinateSystem coordinateSystem)
        {
            return new ProjectionInfo(coordinateSystem, null, coordinateSystem.WKT);
        }

        public string ToEsriString() => EsriString ?? CoordinateSystem.WKT;

        /// <summary>
        /// In this stub this gives back the stored text, so it is null for a projection made by
        /// FromEsriString or FromCoordinateSystem. DotSpatial instead composes a Proj4 string from
        /// the projection's parameters.
        /// </summary>
        public string ToProj4String() => Proj4String;

        /// <summary>
        /// Because ToProj4String can be null, this falls back to the WKT text for projections not
        /// built from a Proj4 string.
        /// </summary>
        public override string ToString() => Proj4String ?? ToEsriString();
    }

    /// <summary>Reprojects points between two coordinate systems.</summary>
    public static class Reproject
    {
        private static readonly CoordinateTransformationFactory TransformationFactory = new CoordinateTransformationFactory();

        /// <summary>
        /// Reprojects <paramref name="numPoints"/> points from <paramref name="startIndex"/> in place.
        /// <paramref name="xy"/> holds x,y pairs (longitude, latitude in degrees for geographic systems);
        /// <paramref name="z"/> holds the heights, or is null.
        /// </summary>
        public static void ReprojectPoints(double[] xy, double[] z, ProjectionInfo source, ProjectionInfo dest, int startIndex, int numPoints)
        {
            ArgumentNullException.ThrowIfNull(xy);
            ArgumentNullException.ThrowIfNull(source);
            ArgumentNullException.ThrowIfNull(dest);
            if (startIndex < 0 || numPoints < 0 || (startIndex + numPoints) * 2 > xy.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(numPoints));
            }

            var transformation = TransformationFactory.CreateFromCoordinateSystems(source.CoordinateSystem, dest.CoordinateSystem);
            MathTransform math = transformation.MathTransform;
            for (int i = startIndex; i < startIndex + numPoints; i++)
            {
                double x = xy[2 * i];
                double y = xy[2 * i + 1];
                if (z != null && i < z.Length)
                {
                    double h = z[i];
                    math.Transform(ref x, ref y, ref h);
                    z[i] = h;
                }
                else
                {
                    math.Transform(ref x, ref y);
                }
                xy[2 * i] = x;
                xy[2 * i + 1] = y;
            }
        }
    }

    /// <summary>Well-known coordinate systems.</summary>
    public static class KnownCoordinateSystems
    {
        public static GeographicSystems Geographic { get; } = new GeographicSystems();

        public static ProjectedSystems Projected { get; } = new ProjectedSystems();
    }

    public class GeographicSystems
    {
        /// <summary>
        /// This stub offers only the World group with WGS1984, and ProjectedSystems offers only
        /// World with WebMercator. DotSpatial's KnownCoordinateSystems lists many more regions and
        /// systems.
        /// </summary>
        public WorldSystems World { get; } = new WorldSystems();
    }

    public class WorldSystems
    {
        public ProjectionInfo WGS1984 { get; } = ProjectionInfo.FromCoordinateSystem(GeographicCoordinateSystem.WGS84);
    }

    public class ProjectedSystems
    {
        public WorldProjectedSystems World { get; } = new WorldProjectedSystems();
    }

    public class WorldProjectedSystems
    {
        public ProjectionInfo WebMercator { get; } = ProjectionInfo.FromCoordinateSystem(ProjectedCoordinateSystem.WebMercator);
    }

    /// <summary>Turns a Proj4 definition into the WKT that ProjNET reads.</summary>
    internal static class Proj4ToWkt
    {
        private const string DegreeUnit = "UNIT[\"degree\",0.0174532925199433]";

        private static readonly Dictionary<string, (double A, double InvF)> Ellipsoids = new(StringComparer.OrdinalIgnoreCase)
        {
            ["WGS84"] = (6378137.0, 298.257223563),
            ["GRS80"] = (6378137.0, 298.257222101),
            ["WGS72"] = (6378135.0, 298.26),
            ["intl"] = (6378388.0, 297.0),
            ["bessel"] = (6377397.155, 299.1528128),
            ["clrk66"] = (6378206.4, 294.978698213898),
            ["clrk80"] = (6378249.145, 293.4663),
            ["clrk80ign"] = (6378249.2, 293.4660212936269),
            ["airy"] = (6377563.396, 299.3249646),
            ["mod_airy"] = (6377340.189, 299.3249646),
            ["krass"] = (6378245.0, 298.3),
            ["evrst30"] = (6377276.345, 300.8017),
            ["aust_SA"] = (6378160.0, 298.25),
            ["helmert"] = (6378200.0, 298.3),
            ["sphere"] = (6370997.0, 0.0),
        };

        private static readonly Dictionary<string, (string Ellipsoid, string ToWgs84)> Datums = new(StringComparer.OrdinalIgnoreCase)
        {
            ["WGS84"] = ("WGS84", "0,0,0,0,0,0,0"),
            ["NAD83"] = ("GRS80", "0,0,0,0,0,0,0"),
            ["NAD27"] = ("clrk66", null),
            ["potsdam"] = ("bessel", "598.1,73.7,418.2,0.202,0.045,-2.455,6.7"),
            ["OSGB36"] = ("airy", "446.448,-125.157,542.06,0.15,0.247,0.842,-20.489"),
            ["ch1903"] = ("bessel", "674.374,15.056,405.346,0,0,0,0"),
            ["nzgd49"] = ("intl", "59.47,-5.04,187.44,0.47,-0.1,1.024,-4.5993"),
            ["hermannskogel"] = ("bessel", "577.326,90.129,463.919,5.137,1.474,5.297,2.4232"),
            ["ire65"] = ("mod_airy", "482.530,-130.596,564.557,-1.042,-0.214,-0.631,8.15"),
            ["carthage"] = ("clrk80ign", "-263.0,6.0,431.0"),
            ["GGRS87"] = ("GRS80", "-199.87,74.79,246.62"),
        };

        private static readonly Dictionary<string, double> PrimeMeridians = new(StringComparer.OrdinalIgnoreCase)
        {
            ["greenwich"] = 0.0,
            ["paris"] = 2.33722917,
            ["lisbon"] = -9.131906111111,
            ["bogota"] = -74.08091666667,
            ["madrid"] = -3.687938888889,
            ["rome"] = 12.45233333333,
            ["bern"] = 7.439583333333,
            ["jakarta"] = 106.8077194444,
            ["ferro"] = -17.66666666667,
            ["brussels"] = 4.367975,
            ["stockholm"] = 18.05827777778,
            ["athens"] = 23.7163375,
            ["oslo"] = 10.72291666667,
        };

        private static readonly Dictionary<string, double> Units = new(StringComparer.OrdinalIgnoreCase)
        {
            ["m"] = 1.0,
            ["km"] = 1000.0,
            ["dm"] = 0.1,
            ["cm"] = 0.01,
            ["ft"] = 0.3048,
            ["us-ft"] = 1200.0 / 3937.0,
            ["yd"] = 0.9144,
            ["us-yd"] = 3600.0 / 3937.0,
            ["mi"] = 1609.344,
        };

        public static string Convert(string proj4)
        {
            var p = Parse(proj4);
            if (p.ContainsKey("init"))
            {
                throw new ArgumentException($"Proj4 'init' references ({p["init"]}) are not supported; give the full definition.");
            }
            if (!p.TryGetValue("proj", out string proj))
            {
                throw new ArgumentException("The Proj4 string has no '+proj' parameter.");
            }

            if (proj.Equals("merc", StringComparison.OrdinalIgnoreCase)
                && p.TryGetValue("nadgrids", out string grids) && grids == "@null"
                && Number(p, "a", 0) == 6378137.0 && Number(p, "b", 6378137.0) == 6378137.0)
            {
                // Web (pseudo) Mercator: spherical formulas over WGS84 coordinates.
                return ProjectedCoordinateSystem.WebMercator.WKT;
            }

            string geogcs = BuildGeographic(p);
            switch (proj.ToLowerInvariant())
            {
                case "longlat":
                case "latlong":
                case "lonlat":
                case "latlon":
                    return geogcs;
                case "utm":
                {
                    int zone = int.Parse(Required(p, "zone"), CultureInfo.InvariantCulture);
                    if (zone < 1 || zone > 60)
                    {
                        throw new ArgumentException("UTM zone must be within 1 and 60.");
                    }
                    bool south = p.ContainsKey("south");
                    return Projected(p, geogcs, "Transverse_Mercator",
                        ("latitude_of_origin", 0),
                        ("central_meridian", zone * 6 - 183),
                        ("scale_factor", 0.9996),
                        ("false_easting", 500000),
                        ("false_northing", south ? 10000000 : 0));
                }
                case "tmerc":
                    return Projected(p, geogcs, "Transverse_Mercator",
                        ("latitude_of_origin", Number(p, "lat_0")),
                        ("central_meridian", Number(p, "lon_0")),
                        ("scale_factor", ScaleFactor(p)),
                        ("false_easting", Number(p, "x_0")),
                        ("false_northing", Number(p, "y_0")));
                case "lcc":
                {
                    double lat1 = Number(p, "lat_1", Number(p, "lat_0"));
                    double lat2 = Number(p, "lat_2", lat1);
                    var parameters = new List<(string, double)>
                    {
                        ("standard_parallel_1", lat1),
                        ("standard_parallel_2", lat2),
                        ("latitude_of_origin", Number(p, "lat_0", lat1)),
                        ("central_meridian", Number(p, "lon_0")),
                        ("false_easting", Number(p, "x_0")),
                        ("false_northing", Number(p, "y_0")),
                    };
                    if (p.ContainsKey("k") || p.ContainsKey("k_0"))
                    {
                        parameters.Add(("scale_factor", ScaleFactor(p)));
                    }
                    return Projected(p, geogcs, "Lambert_Conformal_Conic_2SP", parameters.ToArray());
                }
                case "merc":
                    if (p.ContainsKey("lat_ts"))
                    {
                        return Projected(p, geogcs, "Mercator_2SP",
                            ("standard_parallel_1", Number(p, "lat_ts")),
                            ("latitude_of_origin", 0),
                            ("central_meridian", Number(p, "lon_0")),
                            ("false_easting", Number(p, "x_0")),
                            ("false_northing", Number(p, "y_0")));
                    }
                    return Projected(p, geogcs, "Mercator_1SP",
                        ("latitude_of_origin", 0),
                        ("central_meridian", Number(p, "lon_0")),
                        ("scale_factor", ScaleFactor(p)),
                        ("false_easting", Number(p, "x_0")),
                        ("false_northing", Number(p, "y_0")));
                case "sterea":
                    return Projected(p, geogcs, "Oblique_Stereographic",
                        ("latitude_of_origin", Number(p, "lat_0")),
                        ("central_meridian", Number(p, "lon_0")),
                        ("scale_factor", ScaleFactor(p)),
                        ("false_easting", Number(p, "x_0")),
                        ("false_northing", Number(p, "y_0")));
                case "somerc":
                    return Projected(p, geogcs, "Hotine_Oblique_Mercator",
                        ("latitude_of_center", Number(p, "lat_0")),
                        ("longitude_of_center", Number(p, "lon_0")),
                        ("azimuth", 90),
                        ("rectified_grid_angle", 90),
                        ("scale_factor", ScaleFactor(p)),
                        ("false_easting", Number(p, "x_0")),
                        ("false_northing", Number(p, "y_0")));
                case "omerc":
                    return Projected(p, geogcs, "Hotine_Oblique_Mercator",
                        ("latitude_of_center", Number(p, "lat_0")),
                        ("longitude_of_center", Number(p, "lonc", Number(p, "lon_0"))),
                        ("azimuth", Number(p, "alpha")),
                        ("rectified_grid_angle", Number(p, "gamma", Number(p, "alpha"))),
                        ("scale_factor", ScaleFactor(p)),
                        ("false_easting", Number(p, "x_0")),
                        ("false_northing", Number(p, "y_0")));
                case "aea":
                    return Projected(p, geogcs, "Albers_Conic_Equal_Area",
                        ("standard_parallel_1", Number(p, "lat_1")),
                        ("standard_parallel_2", Number(p, "lat_2", Number(p, "lat_1"))),
                        ("latitude_of_center", Number(p, "lat_0")),
                        ("longitude_of_center", Number(p, "lon_0")),
                        ("false_easting", Number(p, "x_0")),
                        ("false_northing", Number(p, "y_0")));
                case "laea":
                    return Projected(p, geogcs, "Lambert_Azimuthal_Equal_Area",
                        ("latitude_of_center", Number(p, "lat_0")),
                        ("longitude_of_center", Number(p, "lon_0")),
                        ("false_easting", Number(p, "x_0")),
                        ("false_northing", Number(p, "y_0")));
                case "cass":
                    return Projected(p, geogcs, "Cassini_Soldner",
                        ("latitude_of_origin", Number(p, "lat_0")),
                        ("central_meridian", Number(p, "lon_0")),
                        ("false_easting", Number(p, "x_0")),
                        ("false_northing", Number(p, "y_0")));
                case "poly":
                    return Projected(p, geogcs, "Polyconic",
                        ("latitude_of_origin", Number(p, "lat_0")),
                        ("central_meridian", Number(p, "lon_0")),
                        ("false_easting", Number(p, "x_0")),
                        ("false_northing", Number(p, "y_0")));
                case "krovak":
                    return Projected(p, geogcs, "Krovak",
                        ("latitude_of_center", Number(p, "lat_0")),
                        ("longitude_of_center", Number(p, "lon_0")),
                        ("azimuth", Number(p, "alpha", 30.28813972222222)),
                        ("pseudo_standard_parallel_1", 78.5),
                        ("scale_factor", ScaleFactor(p)),
                        ("false_easting", Number(p, "x_0")),
                        ("false_northing", Number(p, "y_0")));
                // Any Proj4 projection name not matched above is rejected, which is narrower than
                // DotSpatial's own Proj4 reading.
                default:
                    throw new ArgumentException($"The Proj4 projection '{proj}' is not supported.");
            }
        }

        private static Dictionary<string, string> Parse(string proj4)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string token in proj4.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string item = token.TrimStart('+');
                if (item.Length == 0)
                {
                    continue;
                }
                int equal = item.IndexOf('=');
                if (equal < 0)
                {
                    result[item] = string.Empty;
                }
                else
                {
                    result[item.Substring(0, equal)] = item.Substring(equal + 1);
                }
            }
            return result;
        }

        private static string Required(Dictionary<string, string> p, string key)
        {
            if (!p.TryGetValue(key, out string value) || string.IsNullOrEmpty(value))
            {
                throw new ArgumentException($"The Proj4 parameter '+{key}' is required.");
            }
            return value;
        }

        private static double Number(Dictionary<string, string> p, string key, double defaultValue = 0)
        {
            if (!p.TryGetValue(key, out string value) || string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            return ParseAngleOrNumber(value);
        }

        private static double ParseAngleOrNumber(string value)
        {
            // Accepts plain numbers and the d/m/s form (e.g. 2d20'14.025"E).
            value = value.Trim();
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                return number;
            }
            double sign = 1;
            if (value.EndsWith("W", StringComparison.OrdinalIgnoreCase) || value.EndsWith("S", StringComparison.OrdinalIgnoreCase))
            {
                sign = -1;
            }
            string trimmed = value.TrimEnd('N', 'S', 'E', 'W', 'n', 's', 'e', 'w');
            string[] parts = trimmed.Split(new[] { 'd', 'D', '\'', '"' }, StringSplitOptions.RemoveEmptyEntries);
            double result = 0;
            double divider = 1;
            foreach (string part in parts)
            {
                result += double.Parse(part, NumberStyles.Float, CultureInfo.InvariantCulture) / divider;
                divider *= 60;
            }
            return sign * result;
        }

        private static double ScaleFactor(Dictionary<string, string> p)
        {
            return Number(p, "k_0", Number(p, "k", 1.0));
        }

        private static string BuildGeographic(Dictionary<string, string> p)
        {
            string ellipsoidName;
            double a;
            double invF;
            string toWgs84 = null;

            if (p.TryGetValue("datum", out string datumName) && Datums.TryGetValue(datumName, out var datum))
            {
                ellipsoidName = datum.Ellipsoid;
                (a, invF) = Ellipsoids[datum.Ellipsoid];
                toWgs84 = datum.ToWgs84;
            }
            else if (p.TryGetValue("datum", out datumName))
            {
                throw new ArgumentException($"The Proj4 datum '{datumName}' is not known.");
            }
            else
            {
                ellipsoidName = p.TryGetValue("ellps", out string e) ? e : "WGS84";
                if (!Ellipsoids.TryGetValue(ellipsoidName, out var ellipsoid))
                {
                    if (!p.ContainsKey("a") && !p.ContainsKey("R"))
                    {
                        throw new ArgumentException($"The Proj4 ellipsoid '{ellipsoidName}' is not known.");
                    }
                    ellipsoid = (6378137.0, 298.257223563);
                }
                (a, invF) = ellipsoid;
            }

            if (p.ContainsKey("R"))
            {
                ellipsoidName = "sphere";
                a = Number(p, "R");
                invF = 0;
            }
            else if (p.ContainsKey("a"))
            {
                ellipsoidName = "custom";
                a = Number(p, "a");
                if (p.ContainsKey("rf"))
                {
                    invF = Number(p, "rf");
                }
                else if (p.ContainsKey("b"))
                {
                    double b = Number(p, "b");
                    invF = Math.Abs(a - b) < 1e-9 ? 0 : a / (a - b);
                }
                else if (p.ContainsKey("f"))
                {
                    double f = Number(p, "f");
                    invF = f == 0 ? 0 : 1 / f;
                }
            }

            if (p.TryGetValue("towgs84", out string explicitToWgs84) && !string.IsNullOrEmpty(explicitToWgs84))
            {
                toWgs84 = explicitToWgs84;
            }

            double primeMeridian = 0;
            string primeMeridianName = "Greenwich";
            if (p.TryGetValue("pm", out string pm))
            {
                if (PrimeMeridians.TryGetValue(pm, out double known))
                {
                    primeMeridian = known;
                }
                else
                {
                    primeMeridian = ParseAngleOrNumber(pm);
                }
                primeMeridianName = pm;
            }

            var wkt = new StringBuilder();
            wkt.Append("GEOGCS[\"").Append(ellipsoidName).Append("\",DATUM[\"D_").Append(datumName ?? ellipsoidName).Append("\",");
            wkt.Append("SPHEROID[\"").Append(ellipsoidName).Append("\",").Append(F(a)).Append(',').Append(F(invF)).Append(']');
            if (!string.IsNullOrEmpty(toWgs84))
            {
                var values = toWgs84.Split(',').Select(v => double.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture)).ToList();
                while (values.Count < 7)
                {
                    values.Add(0);
                }
                wkt.Append(",TOWGS84[").Append(string.Join(",", values.Select(F))).Append(']');
            }
            wkt.Append("],PRIMEM[\"").Append(primeMeridianName).Append("\",").Append(F(primeMeridian)).Append("],");
            wkt.Append(DegreeUnit).Append(']');
            return wkt.ToString();
        }

        private static string Projected(Dictionary<string, string> p, string geogcs, string projection, params (string Name, double Value)[] parameters)
        {
            double toMeter = 1.0;
            if (p.TryGetValue("to_meter", out string toMeterText))
            {
                toMeter = ParseAngleOrNumber(toMeterText);
            }
            else if (p.TryGetValue("units", out string unit))
            {
                if (!Units.TryGetValue(unit, out toMeter))
                {
                    throw new ArgumentException($"The Proj4 unit '{unit}' is not known.");
                }
            }

            var wkt = new StringBuilder();
            wkt.Append("PROJCS[\"").Append(projection).Append("\",").Append(geogcs);
            wkt.Append(",PROJECTION[\"").Append(projection).Append("\"]");
            foreach (var (name, value) in parameters)
            {
                double v = value;
                if (toMeter != 1.0 && (name == "false_easting" || name == "false_northing"))
                {
                    // Proj4 gives false easting/northing in metres; WKT gives them in the projection's unit.
                    v = value / toMeter;
                }
                wkt.Append(",PARAMETER[\"").Append(name).Append("\",").Append(F(v)).Append(']');
            }
            wkt.Append(",UNIT[\"unit\",").Append(F(toMeter)).Append("]]");
            return wkt.ToString();
        }

        private static string F(double value) => value.ToString("R", CultureInfo.InvariantCulture);
    }
}
