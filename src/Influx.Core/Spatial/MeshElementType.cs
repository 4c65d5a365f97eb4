namespace FendaVia.Influx.Spatial
{
    /// <summary>
    ///     Enumeration of all <see cref="Element" /> types. For elements not specified,
    ///     Unknown value must be set.
    /// </summary>
    public enum MeshElementType
    {
        /// <summary>	A binary constant representing the line flag.  </summary>
        Line = 1,
        /// <summary>	A binary constant representing the triangle flag.  </summary>
        Triangle = 2,
        /// <summary>	A binary constant representing the quadrangle flag.  </summary>
        Quadrangle = 3,
        /// <summary>	A binary constant representing the tetrahedron flag.  </summary>
        Tetrahedron = 4,
        /// <summary>	(Immutable) the hexahedron.  </summary>
        Hexahedron = 5,
        /// <summary>	(Immutable) the prism.  </summary>
        Prism = 6,
        /// <summary>	(Immutable) the pyramid.  </summary>
        Pyramid = 7,
        /// <summary>	(Immutable) the line 3.  </summary>
        Line3 = 8,
        /// <summary>	(Immutable) the triangle 6.  </summary>
        Triangle6 = 9,
        /// <summary>	(Immutable) the quadrangle 9.  </summary>
        Quadrangle9 = 10,
        /// <summary>	(Immutable) the tetrahedron 10.  </summary>
        Tetrahedron10 = 11,
        /// <summary>	(Immutable) the hexahedron 27.  </summary>
        Hexahedron27 = 12,
        /// <summary>	(Immutable) the prism 18.  </summary>
        Prism18 = 13,
        /// <summary>	(Immutable) the type of the pyramid 14.  </summary>
        Pyramid14 = 14,
        /// <summary>	(Immutable) the point.  </summary>
        Point = 15,
        /// <summary>	(Immutable) the quadrangle 8.  </summary>
        Quadrangle8 = 16,
        /// <summary>	(Immutable) the hexahedron 20.  </summary>
        Hexahedron20 = 17,
        /// <summary>	(Immutable) the prism 15.  </summary>
        Prism15 = 18,
        /// <summary>	(Immutable) the type of the pyramid 13.  </summary>
        Pyramid13 = 19,
        /// <summary>	(Immutable) the triangle 9.  </summary>
        Triangle9 = 20,
        /// <summary>	(Immutable) the triangle 10.  </summary>
        Triangle10 = 21,
        /// <summary>	(Immutable) the triangle 12.  </summary>
        Triangle12 = 22,
        /// <summary>	(Immutable) the triangle 15.  </summary>
        Triangle15 = 23,
        /// <summary>	(Immutable) the type of the triangle incomplete 15.  </summary>
        TriangleIncomplete15 = 24,
        /// <summary>	(Immutable) the triangle 21.  </summary>
        Triangle21 = 25,
        /// <summary>	(Immutable) the edges 4.  </summary>
        Edges4 = 26,
        /// <summary>	(Immutable) the edges 5.  </summary>
        Edges5 = 27,
        /// <summary>	(Immutable) the edges 6.  </summary>
        Edges6 = 28,
        /// <summary>	(Immutable) the tetrahedron 20.  </summary>
        Tetrahedron20 = 29,
        /// <summary>	(Immutable) the tetrahedron 35.  </summary>
        Tetrahedron35 = 30,
        /// <summary>	(Immutable) the tetrahedron 56.  </summary>
        Tetrahedron56 = 31,
        /// <summary>	(Immutable) the hexahedron 64.  </summary>
        Hexahedron64 = 92,
        /// <summary>	(Immutable) the hexahedron 125.  </summary>
        Hexahedron125 = 93,
        /// <summary>	A binary constant representing the polygon flag.  </summary>
        Polygon = 1000,
    }
}
