/*
 * Models a collection system as an area with a GeoJSON polygon, a location and per-area figures
 * such as inhabitants, surface, network length and rejection per capita. The geometry is stored as
 * text and parsed into a Polygon on first use; that result is cached until the text changes. On
 * save, a location that is missing or at (0, 0) is filled with a centroid computed from the
 * polygon. Validation rejects a system whose text yields no polygon.
 */
#region Using directives

using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Spatial.GeoJson;
using FendaVia.Influx.Utils;
using FendaVia.Shapefile;

#endregion

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Defines a collection system on which series of computations will be performed.
    /// </summary>
    [DataContract(Name = "CollectionSystemBase", Namespace = Consts.NamespaceUriV1)]
    public abstract class CollectionSystemBase : Area, IGeographicArea
    {
        /// <summary>
        /// Defines the polygon geometry of the collection system.
        /// </summary>
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(EntitiesResources), "Geometry")]
        [DataMember(Name = "Geometry")]
        public string SerializedGeometry
        {
            get { return serializedGeometry; }
            // Assigning new GeoJSON drops the cached polygon, so the next read of Polygon parses
            // the new text instead of returning the old geometry.
            set { serializedGeometry = value; polygon = null; }
        }
        private string serializedGeometry;

        /// <summary>
        /// Defines the Location of the collection system.
        /// </summary>
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Location")]
        [DataMember(Name = "Location")]
        public Location Location { get; set; }

        /// <summary>
        /// Defines the equivalent inhabitants of this area.
        /// </summary>
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "EquivalentInhabitants")]
        [PositiveValue(true)]
        [DataMember(Name = "EquivalentInhabitants")]
        public double? EquivalentInhabitants { get; set; }

        /// <summary>
        /// Defines area of this area, impervious and pervious surface in m².
        /// </summary>
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Surface")]
        [PositiveValue(true)]
        [DataMember(Name = "Surface")]
        public double? Surface { get; set; }

        /// <summary>
        /// Defines the network length of this area.
        /// </summary>
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "NetworkLength")]
        [PositiveValue(true)]
        [DataMember(Name = "NetworkLength")]
        public double? NetworkLength { get; set; }

        /// <summary>
        /// Defines Theoretical Rejection per Capita of this area.
        /// </summary>
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "TheoreticalRejectionPerCapita")]
        [PositiveValue(true)]
        [DataMember(Name = "TheoreticalRejectionPerCapita")]
        public double TheoreticalRejectionPerCapita { get; set; }

        /// <summary>
        /// Cache of the parsed geometry; null means it has not been parsed yet or there is no
        /// geometry text.
        /// </summary>
        private Polygon polygon;
        public Polygon Polygon
        {
            get
            {
                // Parsing happens only on the first access after construction or after
                // SerializedGeometry changes; null, empty or whitespace text leaves the result
                // null, which OnValidate reports as an error.
                if (polygon == null && !String.IsNullOrWhiteSpace(SerializedGeometry))
                {
                    // The explicit cast requires the deserialized geometry to be a Polygon.
                    polygon = (Polygon)GeoJsonSerializer.Deserialize(SerializedGeometry);
                }
                return polygon;
            }
        }

        public CollectionSystemBase() {
            // A system built through this constructor starts with a theoretical rejection of 0.15
            // per capita until another value is assigned.
            this.TheoreticalRejectionPerCapita = 0.15;
        }

        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);

            // A Location at exactly latitude 0 and longitude 0 counts as unset, so a system saved
            // at (0, 0) with a polygon gets the centroid instead; any non-zero location is kept.
            if (Polygon != null && ((Location == null) || (Location.Latitude == 0 && Location.Longitude == 0)))
            {
                // The centroid comes from a bitmap drawn from the exterior ring only, and the
                // using block disposes that bitmap once the centroid has been copied.
                using (var bmp = BitmapHelper.DrawImageFromPoints(Polygon.ExteriorRing))
                {
                    this.Location = bmp.Centroid;
                }
            }
        }

        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            // Reading Polygon here triggers parsing, so a blank geometry and a missing polygon
            // both end in this error.
            if (Polygon == null)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.PolygonIsEmpty));
            }
        }
    }
}
