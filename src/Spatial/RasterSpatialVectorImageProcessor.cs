/*
 * Renders each sample of a 2D vector time series onto a bitmap fitted to the grid's Mercator
 * bounds. Cells are filled with a colour for the vector magnitude, and arrows are drawn on a
 * spaced subset of cells to show direction. ProcessDataSamples renders the samples in parallel
 * through GenerateFullImage, which draws the border, the filled cells and then the arrows on one
 * Graphics, so each later layer covers the earlier ones. Fill and arrows both scale the magnitude
 * with Quantity.ScaleToDisplayUnit and pass it through the same threshold test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Utils.Png;

namespace FendaVia.Influx.Spatial
{
    public class RasterSpatialVectorImageProcessor : RasterImageProcessorBase<SpatialVector2DField>
    {
        /// <summary>
        /// Maps a display-unit magnitude to a fraction of the full arrow length when ScaleVector is
        /// on; it is shared by every image rendered in parallel.
        /// </summary>
        private readonly VectorRangeConverter vectorRangeConverter = new VectorRangeConverter();

        public bool FillWithColors { get; set; } = true;

        public bool ShowVectors { get; set; } = true;

        /// <summary>
        /// An arrow is drawn only on every Nth column and row; DrawVectors treats zero or negative
        /// values as 1, which puts an arrow on every cell.
        /// </summary>
        public Int32 VectorSpacing { get; set; } = 5;

        public Color VectorColor { get; set; } = Color.White;

        public RasterSpatialVectorImageProcessor(
            SpatialVector2DTimeSeries timeSeries,
            ColorizerInterpoler colorizer) 
            : base(timeSeries, colorizer)
        {
            // Grid supplies the cells, bounds and rotation used in every drawing step, so it is
            // taken from the series before any sample is processed.
            this.Grid = SpatialGridInflux.CastToInfluxGrid(timeSeries.SpatialGrid);
            // A range of 0..1 makes the converter return the magnitude unchanged, so with
            // ScaleVector on, a magnitude of 0.5 draws an arrow half the cell width until
            // SetVectorRange is called again.
            SetVectorRange(0, 1);
        }

        /// <summary>
        /// When false, every arrow has the full cell width; when true, its length is the cell width
        /// times the range-converted magnitude.
        /// </summary>
        public bool ScaleVector { get; set; }

        internal void SetVectorRange(Double minimum, Double maximum)
        {
            this.vectorRangeConverter.SetRangeValue(minimum, maximum);
        }

        public override RasterImageResult ProcessDataSamples(
            IEnumerable<DataSample<SpatialVector2DField>> dataSamples,
            Int32 bitmapAlpha = 255)
        {
            // ToList materialises the input before AsParallel so each sample renders
            // independently; the parallel Select does not keep input order, which is why the
            // result is sorted by Time below.
            var images = dataSamples
                .ToList()
                .AsParallel()
                .Select(dataSample =>
                    {
                        // Invalid or missing samples still produce an entry, just without a
                        // bitmap, so the result has one entry per input sample.
                        if (dataSample.IsValidAndNotMissing()) {
                            var bitmap = GenerateFullImage(dataSample.Value, bitmapAlpha);

                            if (this.UseMaximumCompression) {
                                bitmap = CompressionHelper.Compress(bitmap);
                            }

                            return new RasterImageSample(dataSample, bitmap);
                        }

                        return new RasterImageSample(dataSample);
                    })
                .ToList();

            // Sorting restores the chronological order that the parallel query loses; the legend
            // comes from the same colorizer that fills the cells.
            var rasterImageResult = new RasterImageResult(
                this.TimeSeries,
                this.Grid,
                images
                    .OrderBy(d => d.Time)
                    .ToArray(),
                this.Colorizer.GetLegendScale());

            return rasterImageResult;
        }

        private Bitmap GenerateFullImage(SpatialVector2DField spatialField, Int32 bitmapAlpha = 255)
        {
            // The bounds are projected to Mercator once, so the bitmap's aspect ratio and the
            // pixel mapping use the same extent.
            var geoBounds = MercatorConverter.WgsToMercator(this.Grid.Bounds);
            var bitmap = CreateBitmap(geoBounds);
            var mercatorToImageConverter = new MercatorToImageConverter(geoBounds, bitmap.Width, bitmap.Height);

            // A null threshold switches off that side of the filter in CanUseValueToDraw; the Hide
            // flags decide whether the configured thresholds apply at all.
            Double? lowerThreshold = HideLowerValues
                ? LowerThreshold
                : (Double?)null;
            Double? upperThreshold = HideUpperValues
                ? UpperThreshold
                : (Double?)null;

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // Draw order matters: fills paint over the border and arrows over the fills, so
                // reordering these calls changes what stays visible.
                DrawBorder(bitmap, g);
                DrawPoints(spatialField, bitmapAlpha, mercatorToImageConverter, lowerThreshold, upperThreshold, g);
                DrawVectors(spatialField, bitmap, mercatorToImageConverter, lowerThreshold, upperThreshold, g);
            }

            return bitmap;
        }

        private void DrawVectors(
            SpatialVector2DField spatialField,
            Bitmap bitmap,
            MercatorToImageConverter mercatorToImageConverter,
            Double? lowerThreshold,
            Double? upperThreshold,
            Graphics g)
        {
            if (!this.ShowVectors) {
                return;
            }

            // Example: spacing 5 gives offset 2, so arrows sit on columns and rows 2, 7, 12 and so
            // on; spacing 1 gives offset 0 and an arrow on every cell.
            var effectiveVectorSpacing = this.VectorSpacing > 0
                ? this.VectorSpacing
                : 1;
            var vectorSpacingOffset = Convert.ToInt32(Math.Floor(effectiveVectorSpacing / 2.0));
            // The full arrow length is half the average cell side in pixels times the spacing.
            // Example: a 1000x500 bitmap with 5000 cells gives sqrt(100) = 10, halved to 5, times
            // spacing 5 = 25 pixels; results under 4 are raised to 4.
            var cellWidth = Math.Sqrt(bitmap.Height * bitmap.Width / (Double)this.Grid.Cells.Length) / 2 * effectiveVectorSpacing;
            if (cellWidth < 4) {
                cellWidth = 4;
            }

            var vectorBrush = new SolidBrush(this.VectorColor);
            var vectorPen = new Pen(this.VectorColor, 1f);
            // The arrowhead half-width is a quarter of the arrow length, capped at 4 pixels: a
            // length of 25 gives 4, and the minimum length of 4 gives 1.
            var triangleWidth = Math.Min(4, cellWidth / 4.0);
            // This is the grid rotation in radians, used by DrawVector to turn each vector's
            // direction with the rotated grid.
            var gridAngle = this.Grid.GridAngleInDegrees * Math.PI / 180.0;

            foreach (var cell in this.Grid.Cells) {
                if (CanUseCellToDrawVector(cell, effectiveVectorSpacing, vectorSpacingOffset)) {
                    var value = spatialField[cell.Column, cell.Row];
                    if (value != null) {
                        // The arrow uses the same display-unit magnitude and threshold test as the
                        // fill, so a value left out of the colouring also gets no arrow.
                        var scaledValue = Quantity.ScaleToDisplayUnit(value.Length);
                        if (CanUseValueToDraw(scaledValue, lowerThreshold, upperThreshold)) {
                            var scaledModulus = ScaleVector ? this.vectorRangeConverter.Convert(scaledValue) * cellWidth : cellWidth;
                            DrawVector(mercatorToImageConverter, g, scaledModulus, vectorBrush, vectorPen, triangleWidth, gridAngle, cell, value);
                        }
                    }
                }
            }
        }

        private void DrawVector(
            MercatorToImageConverter mercatorToImageConverter,
            Graphics g,
            Double scaledModulus,
            SolidBrush vectorBrush,
            Pen vectorPen,
            Double triangleWidth,
            Double gridAngle,
            SpatialCell cell,
            Vector2D value)
        {
            // The arrow starts at the mean of the cell's vertex coordinates, not at the cell's
            // cached Center.
            var cellAverageX = cell.Vertices.Average(vertex => vertex.Longitude);
            var cellAverageY = cell.Vertices.Average(vertex => vertex.Latitude);
            var startPoint = mercatorToImageConverter.ToPoint(new Location(cellAverageY, cellAverageX));
            // The vector angle is taken relative to the grid axes, so the grid angle is added and
            // the sum is negated, because image Y grows downward: -(angle + grid).
            var vectorAngleRadians = -value.AngleRadians - gridAngle;

            var vectorLineEndX = startPoint.X +
                          Convert.ToSingle(Math.Cos(vectorAngleRadians) * scaledModulus);
            var vectorLineEndY = startPoint.Y +
                          Convert.ToSingle(Math.Sin(vectorAngleRadians) * scaledModulus);

            g.DrawLine(vectorPen, startPoint.X, startPoint.Y, vectorLineEndX, vectorLineEndY);

            // The arrowhead tip is the line end; its two base points lie one triangleWidth back
            // along the arrow and one triangleWidth to either side, so the head is twice as wide
            // as it is long.
            var triangle = new[]
            {
                new PointF(vectorLineEndX, vectorLineEndY),
                new PointF(Convert.ToSingle(triangleWidth * (-Math.Cos(vectorAngleRadians) + Math.Sin(vectorAngleRadians))) + vectorLineEndX, Convert.ToSingle(triangleWidth * (-Math.Sin(vectorAngleRadians) - Math.Cos(vectorAngleRadians))) + vectorLineEndY),
                new PointF(Convert.ToSingle(triangleWidth * (-Math.Cos(vectorAngleRadians) - Math.Sin(vectorAngleRadians))) + vectorLineEndX, Convert.ToSingle(triangleWidth * (Math.Cos(vectorAngleRadians) - Math.Sin(vectorAngleRadians))) + vectorLineEndY),
            };
            g.FillPolygon(vectorBrush, triangle);
        }

        private void DrawPoints(
            SpatialVector2DField spatialField,
            Int32 bitmapAlpha,
            MercatorToImageConverter mercatorToImageConverter,
            Double? lowerThreshold,
            Double? upperThreshold,
            Graphics g)
        {
            // With filling off no cell is coloured, but arrows are still drawn if ShowVectors is
            // set.
            if (!this.FillWithColors) {
                return;
            }

            foreach (var cell in this.Grid.Cells) {
                var value = GetCellValueForColoration(cell, spatialField, lowerThreshold, upperThreshold);
                if (value == null) {
                    continue;
                }

                DrawPoint(bitmapAlpha, mercatorToImageConverter, g, cell, value.Value);
            }
        }

        private void DrawPoint(Int32 bitmapAlpha, MercatorToImageConverter mercatorToImageConverter, Graphics g, SpatialCell cell, Double value)
        {
            // Each vertex is projected to pixels, and the first vertex is appended again to close
            // the outline.
            var path = cell.Vertices.Select(vertice => mercatorToImageConverter.ToPoint(vertice)).ToList();
            path.Add(new PointF(path[0].X, path[0].Y));

            // The requested alpha replaces the colorizer's alpha, so every fill in one image has
            // the same transparency.
            var color = Color.FromArgb(
                bitmapAlpha,
                this.Colorizer.GetColor(value));

            g.FillPolygon(new SolidBrush(color), path.ToArray());
        }

        private void DrawBorder(Bitmap bitmap, Graphics g)
        {
            if (this.OuterBorderWidth <= 0) {
                return;
            }

            // The pen is centred on the rectangle edge, so insetting by half the width and
            // shrinking by the full width keeps the stroke inside the bitmap; a width of 4 draws
            // at (2,2) with size Width-4 by Height-4.
            var borderWidth = this.OuterBorderWidth;
            var normalizedBorderWidth = borderWidth / 2f;

            g.DrawRectangle(
                new Pen(this.OuterBorderColor, borderWidth),
                normalizedBorderWidth,
                normalizedBorderWidth,
                bitmap.Width - borderWidth,
                bitmap.Height - borderWidth);
        }

        private Bitmap CreateBitmap(GeoBound mercatorBoundingBox)
        {
            // The width-to-height ratio of the projected bounds decides which side keeps the
            // optimal size. Example: an optimal size of 1024 with ratio 2 gives 1024x512, and
            // ratio 0.5 gives 512x1024.
            var boundingBoxRatio = mercatorBoundingBox.Width / mercatorBoundingBox.Height;

            var optimalImageWidth = this.GetOptimalBitmapSize();
            var optimalImageHeight = optimalImageWidth;

            if (boundingBoxRatio > 1) {
                optimalImageHeight = (Int32)Convert.ToInt32(optimalImageWidth / boundingBoxRatio);
            }
            else {
                optimalImageWidth = Convert.ToInt32(optimalImageHeight * boundingBoxRatio);
            }

            return new Bitmap(optimalImageWidth, optimalImageHeight);

        }

        /// <summary>
        /// Returns the display-unit magnitude to colour, or null when the cell has fewer than three
        /// vertices, has no value, or falls outside the thresholds.
        /// </summary>
        private Double? GetCellValueForColoration(SpatialCell cell, SpatialVector2DField spatialField, Double? lowerThreshold, Double? upperThreshold)
        {
            if (!CanUseCellToDraw(cell)) {
                return null;
            }

            var value = spatialField[cell.Column, cell.Row];
            if (value == null) {
                return null;
            }

            var scaledValue = Quantity.ScaleToDisplayUnit(value.Length);

            if (!CanUseValueToDraw(scaledValue, lowerThreshold, upperThreshold)) {
                return null;
            }

            return scaledValue;
        }

        private Boolean CanUseCellToDraw(SpatialCell cell)
        {
            return cell.Vertices.Length > 2;
        }

        /// <summary>
        /// Compares the column and row remainders against the offset, so arrows form a regular
        /// lattice every vectorSpacing cells.
        /// </summary>
        private Boolean CanUseCellToDrawVector(SpatialCell cell, Double vectorSpacing, Double vectorSpacingOffset)
        {
            return CanUseCellToDraw(cell)
                && cell.Column % vectorSpacing == vectorSpacingOffset
                && cell.Row % vectorSpacing == vectorSpacingOffset;
        }

        /// <summary>
        /// Both bounds are inclusive: a value equal to a threshold is still drawn.
        /// </summary>
        private Boolean CanUseValueToDraw(Double? value, Double? lowerThreshold, Double? upperThreshold)
        {
            if (!value.HasValue) {
                return false;
            }

            if (lowerThreshold != null && value.Value < lowerThreshold.Value) {
                return false;
            }

            if (upperThreshold != null && value.Value > upperThreshold.Value) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Linear map from [minimum, maximum] to [0, 1]: with a range of 2..6, the value 4 gives
        /// (4-2)/4 = 0.5; values outside the range map below 0 or above 1.
        /// </summary>
        private class VectorRangeConverter
        {
            private Double minimumValue;
            private Double deltaValue = 1.0;

            public void SetRangeValue(Double minimum, Double maximum)
            {
                maximum.IsGreaterThan(minimum);

                this.minimumValue = minimum;
                this.deltaValue = maximum - minimum;
            }

            public Double Convert(Double value)
            {
                return (value - this.minimumValue) / this.deltaValue;
            }
        }

        /// <summary>
        /// Linear map from Mercator units to pixels: x = (mercX - West) / (bounds width / bitmap
        /// width) and y = (mercY - North) / (-bounds height / bitmap height). The negative vertical
        /// scale puts North at row 0 with rows growing southward; with bounds 2000 units wide on a
        /// 1000-pixel bitmap, a point 500 units east of West lands at x = 250.
        /// </summary>
        private class MercatorToImageConverter
        {
            private readonly Double horizontalA;
            private readonly Double horizontalB;
            private readonly Double verticalA;
            private readonly Double verticalB;

            public MercatorToImageConverter(GeoBound bounds, Double width, Double height)
            {
                this.horizontalA = bounds.Width / width;
                this.horizontalB = bounds.West;
                this.verticalA = -bounds.Height / height;
                this.verticalB = bounds.North;
            }

            /// <summary>
            /// Takes a WGS latitude and longitude and projects them to Mercator before the linear
            /// map; the constructor's bounds are already in Mercator.
            /// </summary>
            public PointF ToPoint(Location location)
            {
                return new PointF(
                    Convert.ToSingle((MercatorConverter.LongitudeToX(location.Longitude) - this.horizontalB) / this.horizontalA),
                    Convert.ToSingle((MercatorConverter.LatitudeToY(location.Latitude) - this.verticalB) / this.verticalA));
            }
        }
    }
}
