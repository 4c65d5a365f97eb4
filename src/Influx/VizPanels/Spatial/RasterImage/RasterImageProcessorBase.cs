/*
 * Shared base for turning time-series samples on a spatial grid into colored raster images. It
 * holds the display options that subclasses read while drawing. Subclasses assign Grid and
 * implement ProcessDataSamples, and the extension builders set the options fluently.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FendaVia.Influx.Client;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Spatial;

public abstract class RasterImageProcessorBase<TValue>
{
    protected RasterImageProcessorBase(TimeSeriesBase<TValue> timeSeries,
                                       ColorizerInterpoler    colorizer)
    {
        TimeSeries = timeSeries;
        Colorizer = colorizer;
    }

    public TimeSeriesBase<TValue> TimeSeries { get; }

    public SpatialGridInflux Grid { get; protected set; }

    /// <summary>
    ///     Maximum resolution (number of pixel) of the output raster image
    /// </summary>
    public int MaximumBitmapResolution { get; set; } = 600;

    public ColorizerInterpoler Colorizer { get; }

    public bool UseMaximumCompression { get; set; }

    public bool HideLowerValues { get; set; }

    public bool HideUpperValues { get; set; }

    public double LowerThreshold { get; set; }

    public double UpperThreshold { get; set; } = 100;

    public int OuterBorderWidth { get; set; } = 2;

    public Color OuterBorderColor { get; set; } = Color.White;

    public Quantity Quantity { get; set; }

    public abstract RasterImageResult ProcessDataSamples(IEnumerable<DataSample<TValue>> dataSamples,
                                                         int                             bitmapAlpha = 255);

    /// <summary>
    /// Allows 15 pixels per cell along the larger grid dimension, capped by
    /// MaximumBitmapResolution. A 20x10 grid gives 300, and a 50x30 grid gives min(750, 600) = 600.
    /// Grid must already be set.
    /// </summary>
    protected int GetOptimalBitmapSize() => Math.Min(Math.Max(Grid.Rows, Grid.Columns) * 15, MaximumBitmapResolution);
}
