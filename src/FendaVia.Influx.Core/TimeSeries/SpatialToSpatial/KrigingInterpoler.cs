/*
 * Computes each period's isohyet field by ordinary kriging. Compute gathers the aggregated and
 * scaled input points through the base class, wraps them with the variogram settings in an
 * Interpoler, and hands that to the base ComputeInterpolation, which asks it for a grid of values
 * over the cells' bounding box. The Interpoler fixes the range and inverts the kriging system
 * once, in its constructor. After that, each grid node costs one variogram vector and one
 * matrix-vector product. Distances are taken in plain longitude and latitude degrees.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries.SpatialToSpatial;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// Isohyets by ordinary kriging: the variogram model (<see cref="Method"/>) has the nugget
    /// <see cref="NuggetEffect"/>, the partial sill <see cref="SillNuggetEffect"/> (sill less nugget) and a range of
    /// half the largest distance between the inputs.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class KrigingInterpoler : IsohyetInterpolationBase
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        public KrigingInterpoler()
        {
            SillNuggetEffect = 1.0;
            Method = SpatialKrigingInterpolerMethod.Spherical;
        }

        [DataMember]
        [ConfigurationPersistable]
        public double NuggetEffect { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        public double SillNuggetEffect { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.MethodType))]
        public SpatialKrigingInterpolerMethod Method { get; set; }

        public override DataSample<SpatialField> Compute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IPeriodicComputeContext computeContext)
        {
            // Inputs with no position, no series, or no valid sample in [time, time + TimeSpan)
            // are left out of the points.
            var points = GetPoint3DValuesFromDataSamples(inputDataSamples, time);
            if (points.Count == 0)
            {
                // With no point to krige, the period is logged as an error and yields a missing
                // sample instead of a field.
                TraceSource.TraceEvent(TraceEventType.Error, 0, TimeSeriesResources.SpatialInterpolerNoInputValidDataSamples);
                return DataSample<SpatialField>.CreateMissing(time);
            }

            // A new Interpoler is built for each period, because the points' values come from that
            // period's samples.
            return ComputeInterpolation(inputDataSamples, time, new Interpoler(points, NuggetEffect, SillNuggetEffect, Method));
        }

        /// <summary>
        /// Holds one period's points together with the inverted kriging system that is built from
        /// them.
        /// </summary>
        private sealed class Interpoler : ISpatialInterpolerFunction
        {
            private readonly Location3D[] points;
            private readonly double nugget;
            private readonly double partialSill;
            private readonly double range;
            private readonly SpatialKrigingInterpolerMethod method;
            private readonly double[,] inverse;

            public Interpoler(List<Location3D> points, double nugget, double partialSill, SpatialKrigingInterpolerMethod method)
            {
                this.points = points.ToArray();
                // A negative nugget becomes 0, and a partial sill of 0 or below becomes 1. For
                // example, a nugget of -0.2 is used as 0.
                this.nugget = Math.Max(0, nugget);
                this.partialSill = partialSill > 0 ? partialSill : 1.0;
                this.method = method;

                // The largest distance is searched over every ordered pair. Inputs at (0,0), (3,4)
                // and (0,4) give 5, so the range is 2.5. With one point, or with all points at one
                // place, it stays 0, and the range falls back to 1 so that h / range never divides
                // by zero.
                double maxDistance = 0;
                foreach (var a in this.points)
                {
                    foreach (var b in this.points)
                    {
                        maxDistance = Math.Max(maxDistance, Distance(a.Longitude, a.Latitude, b.Longitude, b.Latitude));
                    }
                }

                range = maxDistance > 0 ? maxDistance / 2 : 1.0;
                // The inverse is null when the system is singular, and GetInterpolatedGrid then
                // falls back to the mean.
                inverse = Invert(BuildSystem());
            }

            /// <summary>
            /// Returns values indexed [column, row], which is the order the base class reads them
            /// back in.
            /// </summary>
            public double[,] GetInterpolatedGrid(int gridWidth, int gridHeight, double rectXmin, double rectYmin, double rectXmax, double rectYmax)
            {
                var result = new double[gridWidth, gridHeight];
                int n = points.Length;
                // With one point or a singular system, every node gets the plain mean of the
                // altitudes, which hold the inputs' aggregated values.
                if (n == 1 || inverse == null)
                {
                    double mean = points.Average(p => p.Altitude);
                    for (int x = 0; x < gridWidth; x++)
                    {
                        for (int y = 0; y < gridHeight; y++)
                        {
                            result[x, y] = mean;
                        }
                    }

                    return result;
                }

                // This array is reused for every node; each node overwrites all n + 1 entries.
                var right = new double[n + 1];
                for (int y = 0; y < gridHeight; y++)
                {
                    // Nodes sit at the centres of equal parts. With rectYmin 0, rectYmax 10 and
                    // gridHeight 5, y = 0 gives curY = 0.5 * 10 / 5 = 1.
                    double curY = rectYmin + (y + 0.5) * (rectYmax - rectYmin) / gridHeight;
                    for (int x = 0; x < gridWidth; x++)
                    {
                        double curX = rectXmin + (x + 0.5) * (rectXmax - rectXmin) / gridWidth;
                        for (int i = 0; i < n; i++)
                        {
                            right[i] = Variogram(Distance(points[i].Longitude, points[i].Latitude, curX, curY));
                        }

                        // The final 1 matches the border of ones in BuildSystem, which is the
                        // ordinary-kriging condition that the weights sum to 1.
                        right[n] = 1;

                        // weights = inverse * right; value = sum(weights_i * z_i)
                        double value = 0;
                        // Only the first n rows of the inverse give weights; row n yields the
                        // Lagrange multiplier, which weights no value.
                        for (int i = 0; i < n; i++)
                        {
                            double weight = 0;
                            for (int k = 0; k <= n; k++)
                            {
                                weight += inverse[i, k] * right[k];
                            }

                            value += weight * points[i].Altitude;
                        }

                        result[x, y] = value;
                    }
                }

                return result;
            }

            /// <summary>
            /// Two points at distance d give [[0, g(d), 1], [g(d), 0, 1], [1, 1, 0]], where g is
            /// Variogram.
            /// </summary>
            private double[,] BuildSystem()
            {
                int n = points.Length;
                var system = new double[n + 1, n + 1];
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < n; j++)
                    {
                        // At a node lying exactly on an input, the right-hand vector equals that
                        // input's column here, so the weights select its value alone.
                        system[i, j] = i == j ? 0 : Variogram(Distance(points[i].Longitude, points[i].Latitude, points[j].Longitude, points[j].Latitude));
                    }

                    system[i, n] = 1;
                    system[n, i] = 1;
                }

                system[n, n] = 0;
                return system;
            }

            private double Variogram(double h)
            {
                // A zero distance gives 0 with no nugget, in line with the zero diagonal of the
                // system.
                if (h <= 0)
                {
                    return 0;
                }

                double ratio = h / range;
                switch (method)
                {
                    case SpatialKrigingInterpolerMethod.Exponential:
                        // For the exponential and Gaussian models, the factor 3 makes the
                        // variogram reach 1 - e^-3, about 95% of the partial sill, at the range.
                        return nugget + partialSill * (1 - Math.Exp(-3 * ratio));
                    case SpatialKrigingInterpolerMethod.Gaussian:
                        return nugget + partialSill * (1 - Math.Exp(-3 * ratio * ratio));
                    default:
                        // The spherical model is the default for any other method. With ratio 0.5,
                        // nugget 0 and partial sill 1 it gives 0.75 - 0.0625 = 0.6875. From ratio
                        // 1 onwards it stays flat at nugget + partialSill.
                        return ratio >= 1 ? nugget + partialSill : nugget + partialSill * (1.5 * ratio - 0.5 * ratio * ratio * ratio);
                }
            }

            private static double Distance(double x1, double y1, double x2, double y2)
            {
                // One degree of longitude counts as much as one degree of latitude here.
                double dx = x1 - x2;
                double dy = y1 - y2;
                return Math.Sqrt(dx * dx + dy * dy);
            }

            // Gauss-Jordan with partial pivoting; null when the system is singular (e.g. two inputs at one place)
            private static double[,] Invert(double[,] matrix)
            {
                int size = matrix.GetLength(0);
                // The method works on a copy, so the caller's matrix is left unchanged. inv starts
                // as the identity and receives every row operation applied to a.
                var a = (double[,])matrix.Clone();
                var inv = new double[size, size];
                for (int i = 0; i < size; i++)
                {
                    inv[i, i] = 1;
                }

                for (int column = 0; column < size; column++)
                {
                    // The pivot is the row, from this column down, whose entry in this column has
                    // the largest absolute value.
                    int pivot = column;
                    for (int row = column + 1; row < size; row++)
                    {
                        if (Math.Abs(a[row, column]) > Math.Abs(a[pivot, column]))
                        {
                            pivot = row;
                        }
                    }

                    // Any pivot below 1e-12 in absolute value is treated as zero.
                    if (Math.Abs(a[pivot, column]) < 1e-12)
                    {
                        return null;
                    }

                    // Rows are swapped in both a and inv, so that the two matrices stay in step.
                    if (pivot != column)
                    {
                        for (int k = 0; k < size; k++)
                        {
                            (a[pivot, k], a[column, k]) = (a[column, k], a[pivot, k]);
                            (inv[pivot, k], inv[column, k]) = (inv[column, k], inv[pivot, k]);
                        }
                    }

                    // Dividing the row by its pivot makes the diagonal entry 1.
                    double diagonal = a[column, column];
                    for (int k = 0; k < size; k++)
                    {
                        a[column, k] /= diagonal;
                        inv[column, k] /= diagonal;
                    }

                    // The column is cleared in every other row, both above and below. Once the
                    // last column is done, a is the identity and inv is the inverse.
                    for (int row = 0; row < size; row++)
                    {
                        if (row == column || a[row, column] == 0)
                        {
                            continue;
                        }

                        // The factor is read before the loop, because the loop sets a[row, column]
                        // to zero when k reaches column.
                        double factor = a[row, column];
                        for (int k = 0; k < size; k++)
                        {
                            a[row, k] -= factor * a[column, k];
                            inv[row, k] -= factor * inv[column, k];
                        }
                    }
                }

                return inv;
            }
        }
    }
}
