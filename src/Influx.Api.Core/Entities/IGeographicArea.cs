/*
 * Both an area and an Influx entity, with a polygon and a location.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Spatial;

namespace FendaVia.Influx
{
    public interface IGeographicArea : IArea, IInfluxEntity
    {
        Polygon Polygon { get; }

        Location Location { get; }
    }
}
