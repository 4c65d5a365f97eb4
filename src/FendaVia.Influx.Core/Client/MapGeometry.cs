/*
 * Client form of a geographic area: its id, its name and its polygon converted to GeoJSON. An area
 * without a polygon leaves Geometry null instead of producing an empty geometry.
 */
namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s;
    using FendaVia.Influx.Spatial.GeoJson;
    using System;

    public class MapGeometry
    {
        public MapGeometry(IGeographicArea entity)
        {
            ValidationHelper.IsNotNull(entity);

            this.Id = entity.Id;
            this.Name = entity.Name;

            if (entity.Polygon != null)
            {
                this.Geometry = GeoJsonConverter.FromGeometry(entity.Polygon);
            }
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public GeoJsonGeometry Geometry { get; set; }
    }
}
