/*
 * Tests whether points, localizable entities or grid cells fall inside a polygon given by its
 * corner locations, using an even-odd crossing count along lines of constant latitude. Each
 * constructor stores the corners, precomputes for every edge a line giving longitude as a function
 * of latitude, and records a latitude/longitude bounding box. The Polygon constructor also builds
 * one nested detector per interior ring. Only ElementsInPolygon and IsElementInPolygon subtract
 * those holes; PointsInPolygon, IsPointInPolygon and CellsInPolygon use the exterior corners
 * alone.
 */
using FendaVia.Em2s;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;

namespace FendaVia.Influx.Spatial
{
    /// <summary>
    /// Represent polygon detection
    /// </summary>
    // Based in: https://www.codeproject.com/Tips/84226/Is-a-Point-inside-a-Polygon
    public class PolygonDetection
    {
        /// <summary>
        /// Edge i runs from corner i-1 (the last corner when i is 0) to corner i; its longitude at
        /// latitude φ is φ * straightMultiple[i] + straightConstant[i].
        /// </summary>
        private readonly double[] straightConstant;
        private readonly double[] straightMultiple;
        /// <summary>
        /// Starts empty because the corner-array constructor never assigns holes, so HasInnerHoles
        /// is false for it.
        /// </summary>
        private readonly PolygonDetection[] innerHoles = new PolygonDetection[0];

        /// <summary>
        /// Create a new instance of polygon dectecion
        /// </summary>
        /// <param name="polygon"></param>
        public PolygonDetection(Polygon polygon)
        {
            // The line arrays are sized from Corners, so PrecalculateTheEcuationLines can run only
            // after both are assigned.
            this.Corners = polygon.ExteriorRing.ToArray();
            this.straightConstant = new double[this.Corners.Length];
            this.straightMultiple = new double[this.Corners.Length];
            this.PrecalculateTheEcuationLines();
            // An empty ring skips the bounding box, leaving Bound unassigned.
            if (Corners != null && Corners.Length > 0)
            {
                var maxNorth = Corners.Max(o => o.Latitude);
                var minNorth = Corners.Min(c => c.Latitude);
                var minWest = Corners.Min(c => c.Longitude);
                var maxEst = Corners.Max(c => c.Longitude);
                this.Bound = new GeoBound(maxNorth, minNorth, maxEst, minWest);
            }

            if (polygon.InteriorRings.Count > 0)
            {
                // Hole detectors are built from ring corners only, so they carry no holes of their
                // own.
                innerHoles = polygon.InteriorRings.Select(r => new PolygonDetection(r.ToArray())).ToArray();
            }
            
        }

        /// <summary>
        /// Create a new instance of polygon dectecion
        /// </summary>
        /// <param name="corners"></param>
        public PolygonDetection(Location[] corners)
        {
            // Unlike the Polygon constructor, this one does not guard the Max and Min calls, which
            // throw InvalidOperationException on an empty array.
            this.Corners = corners;
            this.straightConstant = new double[this.Corners.Length];
            this.straightMultiple = new double[this.Corners.Length];
            this.PrecalculateTheEcuationLines();

            var maxNorth = corners.Max(o => o.Latitude);
            var minNorth = corners.Min(c => c.Latitude);
            var minWest = corners.Min(c => c.Longitude);
            var maxEst = corners.Max(c => c.Longitude);
            // GeoBound takes north, south, east and west in that order.
            this.Bound = new GeoBound(maxNorth, minNorth, maxEst, minWest);
        }

        private bool HasInnerHoles { get { return innerHoles.Length > 0; } }

        /// <summary>
        /// Get the corners of the polygon
        /// </summary>
        public Location[] Corners { get; private set; }

        /// <summary>
        /// Get the bounding box of a polygon
        /// </summary>
        public GeoBound Bound { get; private set; }

        /// <summary>
        /// Filter the elements into polygon
        /// </summary>
        /// <param name="elements"></param>
        /// <returns></returns>
        public IEnumerable<ILocalizableEntity> ElementsInPolygon(IEnumerable<ILocalizableEntity> elements)
        {
            // Elements inside the exterior are gathered into a list first; each hole then removes
            // the ones it contains.
            var innerElements = CheckElementInPolygon(elements).ToList();
            if (HasInnerHoles)
            {
                innerHoles.ForEach(hole =>
                {
                    // The hole's own check enumerates a ToArray copy and returns a separate list,
                    // so removing from innerElements here does not disturb either enumeration.
                    hole.ElementsInPolygon(innerElements)
                    .ForEach(e => innerElements.Remove(e));
                });
            }

            return innerElements;
        }

        /// <summary>
        /// Filter the elements into polygon
        /// </summary>
        /// <param name="spatialGrid"></param>
        /// <returns></returns>
        public IReadOnlyList<SpatialCell> CellsInPolygon(SpatialGrid spatialGrid)
        {
            SpatialGridInflux grid = SpatialGridInflux.CastToInfluxGrid(spatialGrid);
            Location[] locations = Corners;
            List<SpatialCell> result = new List<SpatialCell>();
            foreach (SpatialCell cell in grid.Cells)
            {
                // Each cell becomes its own detector. A cell matches when any polygon corner lies
                // inside it or, failing that, when any cell vertex lies inside the polygon.
                PolygonDetection polygonPerCell = new PolygonDetection(cell.Vertices);
                if (polygonPerCell.PointsInPolygon(locations).Count() > 0)
                {
                    result.Add(cell);
                }
                else if (this.PointsInPolygon(cell.Vertices).Count() > 0)
                {
                    result.Add(cell);
                }
            }
            // Distinct drops cells that occur more than once in grid.Cells, under SpatialCell's
            // equality.
            return result.Distinct().ToList();
        }

        /// <summary>
        /// check if an pecific element is into polygon
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public bool IsElementInPolygon(ILocalizableEntity element)
        {
            // Goes through ElementsInPolygon, so an element inside a hole yields false.
            return ElementsInPolygon(new[] { element }).Count() == 1;
        }

        /// <summary>
        /// Check if a point is inside the polygon
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public bool IsPointInPolygon(Location point)
        {
            // Uses only the exterior corners; a point inside a hole still yields true.
            return this.PointsInPolygon(new[] { point }).Count == 1;
        }

        /// <summary>
        /// Check if a point is inside the polygon
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public IList<Location> PointsInPolygon(Location[] points)
        {
            List<Location> result = new List<Location>();

            int i = 0, j;
            int cornerCount = Corners.Length;
            for (int index = 0; index < points.Length; index++)
            {
                j = cornerCount - 1;
                double latitude = points[index].Latitude;
                double longitude = points[index].Longitude;
                bool inPolygon = false;
                // Each edge that straddles the point's latitude flips inPolygon when its longitude
                // there is less than the point's; an odd number of flips means inside.
                for (i = 0; i < cornerCount; i++)
                {
                    // One end must be strictly below the point's latitude and the other at or
                    // above it. A vertex exactly at that latitude therefore counts for only one of
                    // its two edges, and flat edges never qualify.
                    if ((Corners[i].Latitude < latitude) && (Corners[j].Latitude >= latitude)
                        || (Corners[j].Latitude < latitude) && (Corners[i].Latitude >= latitude))
                    {
                        // With corners (lat,lon) (0,0), (0,10), (10,10), (10,0) and point (5,5),
                        // the edge into corner 0 has longitude 0 < 5 and flips to true. The edge
                        // into corner 2 has longitude 10 and does not flip, and the two flat edges
                        // are skipped, so the point is inside.
                        inPolygon ^= (latitude * this.straightMultiple[i] + this.straightConstant[i] < longitude);
                    }
                    // j trails i, so the first pass checks the closing edge from the last corner
                    // to corner 0.
                    j = i;
                }

                if (inPolygon)
                {
                    result.Add(points[index]);
                }
            }
            return result;
        }




        /// <summary>
        /// Same crossing test as PointsInPolygon, but it reads each entity's Location and keeps the
        /// entity itself.
        /// </summary>
        private IEnumerable<ILocalizableEntity> CheckElementInPolygon(IEnumerable<ILocalizableEntity> elements)
        {
            var elementsArray = elements.ToArray();
            List<ILocalizableEntity> result = new List<ILocalizableEntity>();

            int i = 0, j;
            int cornerCount = Corners.Length;
            for (int index = 0; index < elementsArray.Length; index++)
            {
                ILocalizableEntity element = elementsArray[index];
                j = cornerCount - 1;
                double latitude = element.Location.Latitude;
                double longitude = element.Location.Longitude;
                bool inPolygon = false;
                for (i = 0; i < cornerCount; i++)
                {
                    if ((Corners[i].Latitude < latitude) && (Corners[j].Latitude >= latitude)
                        || (Corners[j].Latitude < latitude) && (Corners[i].Latitude >= latitude))
                    {
                        inPolygon ^= (latitude * this.straightMultiple[i] + this.straightConstant[i] < longitude);
                    }
                    j = i;
                }

                if (inPolygon)
                {
                    result.Add(element);
                }
            }
            return result;
        }

        private void PrecalculateTheEcuationLines()
        {
            int cornerCount = Corners.Length;
            int i, j = cornerCount - 1;
            for (i = 0; i < cornerCount; i++)
            {
                // Equal-latitude edges get a flat placeholder line, which avoids dividing by zero;
                // such edges never pass the straddle test. A ring that repeats its first corner at
                // the end produces one of these as its zero-length closing edge.
                if (Corners[j].Latitude == Corners[i].Latitude)
                {
                    straightConstant[i] = Corners[i].Longitude;
                    straightMultiple[i] = 0;
                }
                else
                {
                    // This is the line through corners j and i, lon_i + (φ - lat_i) * slope, with
                    // the constant lon_i - lat_i * slope written as two fractions. From (0,0) to
                    // (10,10), the slope is 1 and the constant is 10 - 0 - 10 = 0, so longitude
                    // equals latitude.
                    straightConstant[i] = Corners[i].Longitude - (Corners[i].Latitude * Corners[j].Longitude) / (Corners[j].Latitude - Corners[i].Latitude) +
                                         (Corners[i].Latitude * Corners[i].Longitude) / (Corners[j].Latitude - Corners[i].Latitude);
                    straightMultiple[i] = (Corners[j].Longitude - Corners[i].Longitude) / (Corners[j].Latitude - Corners[i].Latitude);
                }
                j = i;
            }
        }
    }
}
