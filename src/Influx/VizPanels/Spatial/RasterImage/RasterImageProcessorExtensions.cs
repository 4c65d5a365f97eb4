/*
 * Fluent setters that configure a raster image processor and return the same instance for
 * chaining. Most leave the current value unchanged when their input is blank, non-positive, null
 * or invalid. The threshold setters always assign. Thresholds are scaled to the display unit using
 * whatever Quantity is set at the moment of the call. WithQuantity therefore has to come before
 * WithLowerThreshold and WithUpperThreshold for that conversion to happen.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Spatial;

public static class RasterImageProcessorExtensions
{
    public static RasterImageProcessorBase<TValue> WithOuterBorderColor<TValue>(this RasterImageProcessorBase<TValue> rasterImageProcessor,
                                                                                 string                               outerBorderColor)
    {
        // Accepts a color name or RGBA string. Null or whitespace keeps the current color, which
        // is white by default.
        if (!string.IsNullOrWhiteSpace(outerBorderColor))
        {
            rasterImageProcessor.OuterBorderColor = ColorHelper.ParseColorNameOrRgbaStringValue(outerBorderColor);
        }

        return rasterImageProcessor;
    }

    public static RasterImageProcessorBase<TValue> WithOuterBorderWidth<TValue>(this RasterImageProcessorBase<TValue> rasterImageProcessor,
                                                                                int                                  width)
    {
        // Zero or negative widths are ignored, keeping the current width (2 by default).
        if (width > 0)
        {
            rasterImageProcessor.OuterBorderWidth = width;
        }

        return rasterImageProcessor;
    }

    public static RasterImageProcessorBase<TValue> WithLowerThreshold<TValue>(this RasterImageProcessorBase<TValue> rasterImageProcessor,
                                                                              double                               threshold)
    {
        var convertedThreshold = threshold;
        // Without a Quantity the raw value is stored unscaled. The drawing code compares
        // thresholds against cell values scaled to the display unit.
        if (rasterImageProcessor.Quantity != null)
        {
            convertedThreshold = rasterImageProcessor.Quantity.ScaleToDisplayUnit(threshold);
        }

        rasterImageProcessor.LowerThreshold = convertedThreshold;

        return rasterImageProcessor;
    }

    public static RasterImageProcessorBase<TValue> WithUpperThreshold<TValue>(this RasterImageProcessorBase<TValue> rasterImageProcessor,
                                                                              double                               threshold)
    {
        var convertedThreshold = threshold;
        if (rasterImageProcessor.Quantity != null)
        {
            convertedThreshold = rasterImageProcessor.Quantity.ScaleToDisplayUnit(threshold);
        }

        rasterImageProcessor.UpperThreshold = convertedThreshold;

        return rasterImageProcessor;
    }

    public static RasterImageProcessorBase<TValue> WithQuantity<TValue>(this RasterImageProcessorBase<TValue> rasterImageProcessor,
                                                                        Quantity                             quantity)
    {
        // A null quantity keeps any previously set one rather than clearing it.
        if (quantity == null)
        {
            return rasterImageProcessor;
        }

        rasterImageProcessor.Quantity = quantity;

        return rasterImageProcessor;
    }

    public static RasterSpatialVectorImageProcessor WithExtrema(this RasterSpatialVectorImageProcessor rasterSpatialVectorImageProcessor,
                                                                NumericalExtrema                       extrema)
    {
        // Null or invalid extrema leave the vector range unchanged.
        if (extrema?.isValid() == true)
        {
            rasterSpatialVectorImageProcessor.SetVectorRange(extrema.Minimum.Value, extrema.Maximum.Value);
        }

        return rasterSpatialVectorImageProcessor;
    }

    public static RasterSpatialVectorImageProcessor WithOuterVectorColor(this RasterSpatialVectorImageProcessor rasterSpatialVectorImageProcessor,
                                                                         string                                vectorColor)
    {
        // Follows the same blank-input rule as WithOuterBorderColor.
        if (!string.IsNullOrWhiteSpace(vectorColor))
        {
            rasterSpatialVectorImageProcessor.VectorColor = ColorHelper.ParseColorNameOrRgbaStringValue(vectorColor);
        }

        return rasterSpatialVectorImageProcessor;
    }
}
