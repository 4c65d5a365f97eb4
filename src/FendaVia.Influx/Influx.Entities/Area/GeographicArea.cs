/*
 * A geographic area keeps its shape as a Polygon, persists it as a GeoJSON string under "Geometry"
 * and by default assigns children automatically. When saved, it derives a missing location from
 * the polygon.
 */
using DotSpatial.Projections;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Spatial.GeoJson;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities.APIModel;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "GeographicArea")]
    public class GeographicArea : Area, IGeographicArea
    {
        public GeographicArea()
        {
            //Geographic area by default automatically assigns children that belong to the area :
            Assignation = AreaChildrenAssignation.AutomaticAssignation;
        }

        /// <summary>
        /// Polygon has no DataMember attribute, so it persists only through SerializedGeometry.
        /// </summary>
        public Polygon Polygon { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Location")]
        public Em2s.Location Location { get; set; }

        [DataMember(Name = "Geometry")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Geometry")]
        public string SerializedGeometry
        {
            get
            {
                if (Polygon == null)
                {
                    return null;
                }
                else
                {
                    return GeoJsonSerializer.Serialize(Polygon);
                }
            }

            set
            {
                // Blank or whitespace text clears the polygon, and a null polygon reads back as
                // null.
                if (string.IsNullOrWhiteSpace(value))
                {
                    this.Polygon = null;
                }
                else
                {
                    // Only text containing the quoted token "Polygon" is parsed; any other
                    // non-blank geometry leaves the current Polygon unchanged.
                    if (value.Contains("\"Polygon\""))
                    {
                        this.Polygon = (Polygon)GeoJsonSerializer.Deserialize(value);
                    }
                }
            }
        }

        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);

            if (Polygon != null)
            {
                // A location counts as missing when it is null or sits exactly at latitude 0 and
                // longitude 0. In that case it becomes the centroid of a bitmap drawn from the
                // exterior ring, and the using block disposes the bitmap.
                if (Location == null || (Location.Latitude == 0 && Location.Longitude == 0))
                {
                    using (var bitmap = BitmapHelper.DrawImageFromPoints(Polygon.ExteriorRing))
                    {
                        this.Location = bitmap.Centroid;
                    }
                }
            }
        }
    }
}
