/*
 * Pairs the map geometry built from a geographic area with any number of keyed data sources.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Client
{
	public class ECPGeometrySource
	{
		public ECPGeometrySource(IGeographicArea entity, params ECPSource[] sources)
		{
			Geometry = new MapGeometry(entity);
			Sources = sources;
		}

		public MapGeometry Geometry { get; set; }
		public ECPSource[] Sources { get; set; }
	}
}
