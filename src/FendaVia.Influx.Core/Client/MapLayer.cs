/*
 * Base class for map layers, holding zoom, expand, toggle, visibility and opacity settings. Both
 * titled constructors set the same defaults: minimum zoom 12, expandable, toggleable, visible and
 * opacity 0.0. KnownTypes calls TypeLoaderHelper.GetKnownTypes for DataSource, WebDataQueryBase
 * and UIElement and caches the result.
 */
namespace FendaVia.Influx.Client
{
    using System;
    using FendaVia.Influx.Spatial.GeoJson;
    using FendaVia.Em2s;

    public abstract class MapLayer : UIElement
    {
        private static Type[] knownTypes;

        /// <summary>
        /// Leaves MinZoomLevel at 0, every flag false and Opacity at 0.0, unlike the titled
        /// constructors.
        /// </summary>
        public MapLayer()
            : base()
        {
        }

        public MapLayer(LocalizableString title)
            : base()
        {
            // A LocalizableString title goes to LocalizableName, whereas the string overload below
            // sets Name.
            this.LocalizableName = title;
            this.MinZoomLevel = 12;
            this.IsExpandable = true;
            this.IsToggleable = true;
            this.IsVisible = true;
            this.Opacity = 0.0;
        }

        public MapLayer(string title)
            : base()
        {
            this.Name = title;
            this.MinZoomLevel = 12;
            this.IsExpandable = true;
            this.IsToggleable = true;
            this.IsVisible = true;
            this.Opacity = 0.0;
        }

        public int MinZoomLevel { get; set; }

        public bool IsExpandable { get; set; }
        public bool IsToggleable { get; set; }

        public bool IsVisible { get; set; }

        public double Opacity { get; set; }

        public static Type[] KnownTypes
        {
            get
            {
                // Computed on the first read and kept in the static field for all later reads.
                if (knownTypes == null)
                {
                    Type[] types =
                    {
                        typeof (DataSource),
                        typeof (WebDataQueryBase),
                        typeof (UIElement)
                    };

                    knownTypes = TypeLoaderHelper.GetKnownTypes(types);
                }

                return knownTypes;
            }
        }
    }
}
