/*
 * Map layer for a spatial raster time series. It adds observed and forecast horizons, zoom limits,
 * a background layer, a centre position and a manipulation flag. All public constructors go
 * through the private one, so each instance starts with both horizons at one hour plus MapLayer's
 * defaults. A layer built from a series takes the series name as its title.
 */
namespace FendaVia.Influx.Client
{
    using System;
    using FendaVia.Em2s.TimeSeries;

    public class SpatialRasterLayer : MapLayer
    {
        /// <summary>
        /// An empty title still receives every default set by the private constructor and the base
        /// class.
        /// </summary>
        public SpatialRasterLayer()
            : this(string.Empty)
        {
        }

        public SpatialRasterLayer(SpatialTimeSeries timeSeries)
            : this(timeSeries.Name)
        {
        }

        private SpatialRasterLayer(string title)
            : base(title)
        {
            // force a default value, to minimize incorrect usage
            this.ObservedHorizon = TimeSpan.FromHours(1);

            // force a default value, to minimize incorrect usage
            this.ForecastHorizon = TimeSpan.FromHours(1);
        }

        public TimeSpan ObservedHorizon { get; set; }

        public TimeSpan ForecastHorizon { get; set; }

        /// <summary>
        /// MaxZoomLevel, ZoomLevel, Latitude and Longitude are not set by any constructor and start
        /// at zero.
        /// </summary>
        public int MaxZoomLevel { get; set; }

        public int ZoomLevel { get; set; }

        public string BackgroundLayer { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public bool AllowManipulation { get; set; }
    }
}
