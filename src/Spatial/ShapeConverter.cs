/*
 * Turns a shapefile shape into a geometry in WGS coordinates, converting each vertex through the
 * given projection. ToGeometry picks one of three builders by shape type. Each builder checks the
 * type again and returns null when the vertex groups do not fit the layout it expects. Polygons
 * are split by winding direction into one outer ring and any number of holes.
 */
using System;
using System.Collections.Generic;
using FendaVia.Em2s;
using FendaVia.Influx.Utils;
using FendaVia.Shapefile;

namespace FendaVia.Influx.Spatial
{
    public static class ShapeConverter
    {
        public static IGeometry ToGeometry(Shape shape, ProjectionSystem projection)
        {
            shape.IsNotNull();

            IGeometry result = null;
            // Polygon, PolyLine and Point are handled, and any other type throws
            // NotSupportedException; a builder can still return null.
            switch (shape.Type) {
                case ShapeType.Polygon:

                    result = ToPolygon(shape, projection);
                    break;

                case ShapeType.PolyLine:
                    result = ToLinearRing(shape, projection);
                    break;

                case ShapeType.Point:
                    result = ToPoint(shape, projection);
                    break;

                default:
                    throw new NotSupportedException();

            }

            return result;

        }

        private static Point ToPoint(Shape shape, ProjectionSystem projection)
        {
            if (shape.Type != ShapeType.Point) {
                throw new ArgumentException("Expected Shape of type Point");  
            }
            Point point = null;

            var vertices = ShapeHelper.GetShapeVertices(shape);

            // Only a single group holding a single vertex makes a point; anything else returns
            // null.
            if (vertices.Length == 1) {
                if (vertices[0].Length == 1) {
                    point = new Point(projection.ConvertToWgs(vertices[0][0].X, vertices[0][0].Y));
                }
            }

            return point;
        }

        private static LinearRing ToLinearRing(Shape shape, ProjectionSystem projection)
        {
            if (shape.Type != ShapeType.PolyLine) {
                throw new ArgumentException("Expected Shape of type PolyLine");
            }

            LinearRing ring = null;

            var vertices = ShapeHelper.GetShapeVertices(shape);

            // Only a single-part line becomes a ring; a polyline with no parts or with several
            // parts yields null.
            if (vertices.Length == 1) {

                var locations = new List<Location>();

                foreach (var vertex in vertices[0]) {
                    var location = projection.ConvertToWgs(vertex.X, vertex.Y);
                    locations.Add(location);
                }

                ring = new LinearRing(locations);
            }
            
            return ring;

        }

        private static Polygon ToPolygon(Shape shape, ProjectionSystem projection)
        {
            if (shape.Type != ShapeType.Polygon) {
                throw new ArgumentException("Expected Shape of type Polygon");
            }
            Polygon polygon = null;
            var vertices = ShapeHelper.GetShapeVertices(shape);

            // A shape with no vertex groups yields null rather than a polygon.
            if (vertices.Length > 0)
            {
                LinearRing externalBorder = null;
                var holes = new List<LinearRing>();

                foreach (var group in vertices) {

                    var locations = new List<Location>();

                    foreach (var vertex in group) {
                        var location = projection.ConvertToWgs(vertex.X, vertex.Y);
                        locations.Add(location);
                    }

                    // Winding is measured on the source coordinates before conversion and decides
                    // the role of each group. A clockwise group becomes the outer border and a
                    // counter-clockwise group becomes a hole. A second clockwise group throws
                    // NotSupportedException, and if there is no clockwise group, externalBorder is
                    // still null when the polygon is built.
                    var isClockwise = ShapeHelper.IsClockwise(group);

                    var linearRing = new LinearRing(locations);

                    if (isClockwise) {
                        if(externalBorder!=null)
                        {
                            throw new NotSupportedException();
                        }
                        externalBorder = linearRing;
                    }
                    else {
                        holes.Add(linearRing);
                    }
                }

                polygon = new Polygon(externalBorder, holes);
            }
            return polygon;
        }
    }
}
