/*
 * Renders each valid sample of a spatial time series as a bitmap whose shape follows the grid's
 * Mercator extent. Samples are processed in parallel. Each valid sample becomes a bitmap with an
 * outer border and one filled polygon per grid cell. A cell's color comes from the colorizer after
 * its value is scaled to the display unit and checked against any enabled thresholds. Invalid or
 * missing samples still produce an entry without an image. The entries are sorted by time and
 * packaged with the colorizer's legend scale.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FendaVia.Influx.Utils.Png;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Spatial;

public class RasterSpatialDoubleImageProcessor : RasterImageProcessorBase<SpatialField>
{
    public RasterSpatialDoubleImageProcessor(SpatialTimeSeries timeSeries,
                                             ColorizerInterpoler colorizer)
        : base(timeSeries, colorizer)
    {
        Grid = SpatialGridInflux.CastToInfluxGrid(timeSeries.SpatialGrid);
    }

    public override RasterImageResult ProcessDataSamples(IEnumerable<DataSample<SpatialField>> dataSamples,
                                                         int                                   bitmapAlpha = 255)
    {
        // The parallel query does not keep input order, which is why the samples are sorted by
        // Time below.
        var samples = dataSamples.ToList().AsParallel()
                                 .Select(dataSample =>
                                         {
                                             if (dataSample.IsValidAndNotMissing())
                                             {
                                                 var fullImage = GenerateFullImage(dataSample.Value, bitmapAlpha);

                                                 if (UseMaximumCompression)
                                                 {
                                                     fullImage = CompressionHelper.Compress(fullImage);
                                                 }

                                                 return new RasterImageSample(dataSample, fullImage);
                                             }

                                             // Kept without an image so the result still has one
                                             // entry per input sample.
                                             return new RasterImageSample(dataSample);
                                         })
                                 .ToList();


        return new RasterImageResult(TimeSeries,
                                     Grid,
                                     samples.OrderBy(d => d.Time).ToArray(),
                                     Colorizer.GetLegendScale());
    }

    private Bitmap GenerateFullImage(SpatialField spatialField,
                                     int          bitmapAlpha)
    {
        var mercatorBounds = MercatorConverter.WgsToMercator(Grid.Bounds);
        var boundsRatio = (mercatorBounds.Width) / (mercatorBounds.Height);

        var bitmapWidth = GetOptimalBitmapSize();
        var bitmapHeight = bitmapWidth;

        // Fits the larger side to the optimal size and shrinks the other side by the aspect ratio.
        // With 600 pixels and a width/height ratio of 2 the bitmap is 600x300; with a ratio of 0.5
        // it is 300x600.
        if (boundsRatio > 1)
        {
            bitmapHeight = Convert.ToInt32(bitmapWidth / boundsRatio);
        }
        else
        {
            bitmapWidth = Convert.ToInt32(bitmapHeight * boundsRatio);
        }

        var result = new Bitmap(bitmapWidth, bitmapHeight);

        // Maps Mercator x,y to pixels as x = (X - West) / xfactor and y = (Y - North) / yfactor.
        // The negative y factor puts North at row 0 and South at the bottom row.
        var coordinatesToPixelXfactor = (mercatorBounds.Width) / bitmapWidth;
        var xDeviation = mercatorBounds.West;
        var coordinatesToPixelYfactor = -(mercatorBounds.Height) / bitmapHeight;
        var yDeviation = mercatorBounds.North;

        // A threshold takes effect only when its hide flag is set; null means no limit on that
        // side.
        var lowerThreshold = HideLowerValues
                                 ? LowerThreshold
                                 : (double?)null;

        var upperThreshold = HideUpperValues
                                 ? UpperThreshold
                                 : (double?)null;

        using (var graphics = Graphics.FromImage(result))
        {
            var borderWidth = OuterBorderWidth;
            // The pen stroke is centered on the rectangle's edge. Offsetting by half the width and
            // shrinking by the full width keeps the whole border inside the bitmap. Cells are
            // drawn afterwards and can cover it.
            var borderDeviation = borderWidth / 2.0f;
            if (borderWidth > 0)
            {
                graphics.DrawRectangle(new Pen(OuterBorderColor, borderWidth), borderDeviation, borderDeviation, bitmapWidth - borderWidth, bitmapHeight - borderWidth);
            }


            foreach (var cell in Grid.Cells)
            {
                var valueForColoration = GetCellValueForColoration(cell, spatialField, lowerThreshold, upperThreshold);

                if (valueForColoration != null)
                {
                    var polygonMercator = new List<PointF>();
                    foreach (var l in cell.Vertices)
                    {
                        polygonMercator.Add(new PointF(Convert.ToSingle((MercatorConverter.LongitudeToX(l.Longitude) - xDeviation) / coordinatesToPixelXfactor),
                                                       Convert.ToSingle((MercatorConverter.LatitudeToY(l.Latitude) - yDeviation)   / coordinatesToPixelYfactor)));
                    }

                    // Repeats the first vertex at the end of the point list.
                    polygonMercator.Add(new PointF(polygonMercator[0].X, polygonMercator[0].Y));

                    // bitmapAlpha replaces whatever alpha the colorizer's color has.
                    var brushColor = Color.FromArgb(bitmapAlpha, Colorizer.GetColor(valueForColoration.Value));
                    graphics.FillPolygon(new SolidBrush(brushColor), polygonMercator.ToArray());
                }
            }
        }

        return result;
    }

    private double? GetCellValueForColoration(SpatialCell   cell,
                                              SpatialField  spatialField,
                                              double? lowerThreshold,
                                              double? upperThreshold)
    {
        if (!CanUseCellToDraw(cell))
        {
            return null;
        }

        // The field is indexed by column first, then row.
        var cellValue = spatialField[cell.Column, cell.Row];

        if (cellValue == null)
        {
            return null;
        }

        // Quantity must be set before processing, since it is used here without a null check.
        // Thresholds are compared in this same display unit.
        var valueForColoration = Quantity.ScaleToDisplayUnit(cellValue.Value);

        if (!CanUseValueToDraw(valueForColoration, lowerThreshold, upperThreshold))
        {
            return null;
        }

        return valueForColoration;
    }

    private bool CanUseCellToDraw(SpatialCell cell)
    {
        // At least three vertices are needed to form a fillable polygon.
        return cell.Vertices.Length > 2;
    }

    private bool CanUseValueToDraw(double? value,
                                   double? lowerThreshold,
                                   double? upperThreshold)
    {
        if (!value.HasValue)
        {
            return false;
        }

        // Both limits are inclusive: a value equal to a threshold is still drawn.
        if (lowerThreshold != null)
        {
            if (value < lowerThreshold)
            {
                return false;
            }
        }

        if (upperThreshold != null)
        {
            if (value > upperThreshold)
            {
                return false;
            }
        }

        return true;
    }

}
