/*
 * Converts between longitude/latitude and Web Mercator tile numbers, and picks a zoom level from a
 * geographic extent.
 */
namespace FendaVia.Influx.Spatial;

using FendaVia.Em2s;
using System;

public static class TileConverter
{
    public static int GetZoomLevel(GeoBound bounds)
    {
        double max = Math.Max(bounds.Width, bounds.Height * 2);

        if (max < (360.0 / Math.Pow(2.0, 20.0)))
        {
            return 21;
        }

        // Truncates log2(360 / max) toward zero; e.g. max 45 gives 3, so 4 is returned after
        // clamping to at least 1 and adding one.
        int zoomLevel = (int)(-1.0 * ((Math.Log(max) / Math.Log(2.0)) - (Math.Log(360.0) / Math.Log(2.0))));

        if (zoomLevel < 1)
        {
            zoomLevel = 1;
        }

        return zoomLevel + 1;
    }

    public static Coordinate ConvertToTileXYZ(double longitude, double latitude, int zoom)
    {
        var tileCount = Math.Pow(2.0, zoom);
        var x = tileCount * ((longitude + 180.0) / 360.0);
        var latigr = latitude * Math.PI / 180.0;
        // Mercator y grows southward from the top edge; both results are floored to whole tile
        // indices.
        var y = (tileCount * (1 - (Math.Log(Math.Tan(latigr) + 1.0 / Math.Cos(latigr)) / Math.PI)) / 2.0);

        return new(Math.Floor(x), Math.Floor(y), zoom);
    }

    public static Location ConvertToLocation(double x, double y, int zoom)
    {
        var tileCount = Math.Pow(2.0, zoom);
        var latitude = (x / tileCount) * 360.0 - 180.0;

        // Inverse Mercator: y gives the first Location argument, and the value mapped linearly
        // from x is the second.
        return new Location(Math.Atan(Math.Sinh(Math.PI * (1 - ((2 * y) / tileCount)))) * 180.0 / Math.PI, latitude);
    }
}
