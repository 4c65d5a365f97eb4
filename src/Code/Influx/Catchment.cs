/*
 * Models one sub-catchment whose outline is held in Points. The outline feeds a cached Polygon
 * exposed through IGeographicArea. On save, when no position has been set, the centroid of an
 * image drawn from the outline becomes Location. Validation adds a check on the characters of the
 * entity name.
 */
namespace FendaVia.Influx.Entities
{
    using System.Collections.ObjectModel;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Influx.Spatial;
    using FendaVia.Em2s;


    /// <summary>
    /// Represents a catchment composed of a group of polygon.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SubCatchment))]
    public class Catchment : Area, IGeographicArea
    {
        /// <summary>
        /// Built once from Points on first access through IGeographicArea.Polygon and returned
        /// unchanged afterwards, so later edits to Points do not reach it.
        /// </summary>
        private Polygon polygon;

        /// <summary>
        /// Initializes a new instance of the <see cref="Catchment"/> class.
        /// </summary>
        public Catchment()
        {
            this.Points = new Collection<Location>();
        }

        /// <inheritdoc />
        public string Tag => Name;

        /// <summary>
        /// Gets the collection of points.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Points))]
        public Collection<Location> Points
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the polygon.
        /// </summary>
        Polygon IGeographicArea.Polygon
            => polygon ?? (polygon = new Polygon(new LinearRing(this.Points)));

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Location))]
        public Location Location { get; set; }

        /// <inheritdoc/>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            context.CheckEntityNameContainsStandardASCIIString(this);
        }

        /// <inheritdoc />
        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);

            // A catchment without points keeps whatever Location it already has.
            if (this.Points != null && this.Points.Count > 0)
            {
                // A Location at exactly (0, 0) counts as unset, the same as null, and is
                // recomputed from the outline.
                if (this.Location == null || (this.Location.Latitude == 0 && this.Location.Longitude == 0))
                {
                    var polygon = new Polygon(new LinearRing(Points));

                    // The bitmap serves only to find the centroid of the exterior ring and is
                    // disposed right after.
                    using (var bitmap = BitmapHelper.DrawImageFromPoints(polygon.ExteriorRing))
                    {
                        this.Location = bitmap.Centroid;
                    }
                }
            }
        }
    }
}
