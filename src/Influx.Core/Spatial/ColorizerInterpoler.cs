/*
 * Maps numbers to colors along stops given as parallel position and color arrays, either blending
 * the two stops around a value or taking the lower one in discrete mode. SetRangeValue stores an
 * affine mapping, optionally applied to base-10 logarithms, that GetColor uses to move a data
 * value into position space. GetLegendScale inverts the same mapping to express each stop in data
 * units. Until SetRangeValue is called the mapping is identity, so values are compared with the
 * positions directly.
 */
using System;
using System.Linq;
using System.Drawing;
using FendaVia.Em2s;

namespace FendaVia.Influx.Spatial
{
    public class ColorizerInterpoler
    {
        public static ColorizerInterpoler Create(bool discreteMode, bool logarithmicScale, bool reverseScale, ColorScale colorScale)
        {
            return Create(discreteMode, logarithmicScale, reverseScale, colorScale.Values.Select(v => v.Value).ToArray(), colorScale.Values.Select(v => v.Color.Color).ToArray());
        }

        public static ColorizerInterpoler Create(bool discreteMode, bool logarithmicScale, bool reverseScale, double[] positions, Color[] colors)
        {
            return new ColorizerInterpoler(discreteMode, logarithmicScale, reverseScale, positions, colors);
        }
        
        private readonly Color[] colors;
        private readonly double[] positions;
        private readonly bool discreteMode;
        private readonly bool logarithmicScale;
        private double affineA;
        private double affineB;
        private readonly double lowBound;
        private readonly double highBound;
        private double logOffset;

        /// <summary>
        /// Needs at least two stops and one color per stop. reverseScale reverses only the colors,
        /// so the first position gets the last color while the positions keep their given order.
        /// </summary>
        private ColorizerInterpoler(bool discreteMode, bool logarithmicScale, bool reverseScale, double[] positions, Color[] colors)
        {
            if (positions.Length < 2)
            {
                throw new ArgumentOutOfRangeException("positions");
            }

            if (positions.Length != colors.Length)
            {
                throw new InvalidOperationException("positions and colors must have the same length");
            }

            this.discreteMode = discreteMode;
            this.logarithmicScale = logarithmicScale;
            
            this.colors = colors;
            this.positions = positions;

            if (reverseScale)
            {
                this.colors = colors.Reverse().ToArray();
            }
            
            this.lowBound = positions[0];
            this.highBound = positions[positions.Length - 1];

            this.affineB = 0;
            this.affineA = 1;
        }

        /// <summary>
        /// Afterwards minValue maps to 0 and maxValue to 1 in position space. In log mode logOffset
        /// lifts the low end to at least 1 so its logarithm is not negative: minValue -5 gives
        /// offset max(1, 6) = 6 and log10(1) = 0; minValue 0.5 gives offset 1; a minValue of 1 or
        /// more gives offset 0.
        /// </summary>
        public void SetRangeValue(double minValue, double maxValue)
        {
            ValidationHelper.IsGreaterThan(maxValue, minValue, "maxValue");
            
            if (this.logarithmicScale)
            {
                this.logOffset = minValue < 1 ? Math.Max(1, Math.Abs(1 - minValue)) : 0;
                this.affineB = Math.Log10(minValue + this.logOffset);
                this.affineA = Math.Log10(maxValue + this.logOffset) - Math.Log10(minValue + this.logOffset);
            }
            else
            {
                this.affineB = minValue;
                this.affineA = maxValue - minValue;
            }
        }

        public Color GetColor(double value)
        {
            if (double.IsNaN(value))
            {
                return this.colors[0];
            }

            if (this.logarithmicScale)
            {
                value = Math.Log10(value + this.logOffset);
            }

            // Example, linear range 10 to 20: a value of 15 becomes (15 - 10) / 10 = 0.5.
            value = (value - this.affineB) / this.affineA;

            // Values at or beyond the first and last positions clamp to the end colors, so the
            // search below only sees values strictly between them.
            if (value <= this.lowBound)
            {
                return this.colors[0];
            }

            if (value >= this.highBound)
            {
                return this.colors[this.colors.Length - 1];
            }

            // Stops at the first position above value, starting at 1 so index - 1 is the stop at
            // or below it; with positions [0, 0.5, 1], a value of 0.25 stops at index 1.
            int index = 1;
            while (index < this.positions.Length && this.positions[index] <= value)
            {
                index++;
            }

            if (this.discreteMode)
            {
                return this.colors[index - 1];
            }

            // Per-channel linear blend, alpha included: for the example, ratio = (0.25 - 0) / (0.5
            // - 0) = 0.5, so a red of 0 and a red of 200 give 100.
            double ratio = (value - this.positions[index - 1]) / (this.positions[index] - this.positions[index - 1]);
            Color c1 = this.colors[index - 1];
            Color c2 = this.colors[index];
            byte red = (byte)Math.Round((c1.R * (1 - ratio)) + (c2.R * ratio));
            byte green = (byte)Math.Round((c1.G * (1 - ratio)) + (c2.G * ratio));
            byte blue = (byte)Math.Round((c1.B * (1 - ratio)) + (c2.B * ratio));
            byte alpha = (byte)Math.Round((c1.A * (1 - ratio)) + (c2.A * ratio));

            if (red < 0 || green < 0 || blue < 0 || alpha < 0)
            {
                return Color.FromArgb(0, 0, 0, 0);
            }
            
            return Color.FromArgb(alpha, red, green, blue);
        }

        /// <summary>
        /// Each stop is mapped back to data units and paired with the next stop's value as its
        /// upper bound; the last stop has none. Example: log range 1 to 100 gives offset 0, affineB
        /// 0 and affineA 2, so position 0.5 maps to 10^1 = 10.
        /// </summary>
        public RasterImageScale GetLegendScale()
        {
            RasterImageScale scale = new RasterImageScale()
            {
                IsLogarithmic = this.logarithmicScale
            };
            
            for (int i = 0; i < this.positions.Length; i++)
            {
                double value1 = this.positions[i] * this.affineA + this.affineB;

                if (this.logarithmicScale)
                {
                    value1 = Math.Pow(10, value1) - this.logOffset;
                }

                double? value2 = null;
                if (i < this.positions.Length - 1)
                {
                    value2 = this.positions[i + 1] * this.affineA + this.affineB;

                    if (this.logarithmicScale)
                    {
                        value2 = Math.Pow(10, value2.Value) - this.logOffset;
                    }
                }

                scale.Values.Add(new RasterImageScaleValue(value1, value2, this.colors[i]));
            }

            return scale;
        }
    }
}
