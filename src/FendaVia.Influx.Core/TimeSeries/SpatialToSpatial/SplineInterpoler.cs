/*
 * Interpolates a spatial field with a thin-plate spline through scattered points read from the
 * input samples. Each point carries longitude and latitude, and its value is stored as altitude.
 * Compute gathers the points at the given time and rejects sets with fewer than three points or
 * with all points collinear. It then hands an Interpoler to the base class's ComputeInterpolation.
 * For n points, Interpoler solves an (n+3)-square linear system for n weights plus an affine term
 * and evaluates the surface on the requested grid. It then checks that the surface reproduces
 * every input value.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using FendaVia.Em2s.TimeSeries;

using FendaVia.Em2s;

namespace FendaVia.Influx.TimeSeries.SpatialToSpatial
{
    [DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    public class SplineInterpoler : IsohyetInterpolationBase
    {
        /// <summary>
        /// TraceSource to use.
        /// </summary>
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        public SplineInterpoler()
        {
        }

        public override DataSample<SpatialField> Compute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IPeriodicComputeContext computeContext)
        {
            var tmp3D = GetPoint3DValuesFromDataSamples(inputDataSamples, time);
            // With fewer than three points, or all points on one line, the constant, longitude and
            // latitude columns of the system are linearly dependent and the matrix cannot be
            // inverted. A missing sample is returned instead.
            if (tmp3D.Count < 3 || AreCollinear(tmp3D))
            {
                TraceSource.TraceError(TimeSeriesResources.SpatialInterpolerNoInputValidDataSamples);
                return DataSample<SpatialField>.CreateMissing(time);
            }

            var interpoler = new Interpoler(tmp3D);
            return this.ComputeInterpolation(inputDataSamples, time, interpoler);
        }

        /// <summary>
        /// Takes cross products of the vectors from the first point to each pair of later points
        /// and stops at the first non-zero one. For (0,0),(1,1),(2,2): 1·2 − 1·2 = 0, so the points
        /// are collinear. For (0,0),(1,0),(0,1): 1·1 − 0·0 = 1, so they are not. The exact
        /// comparison means nearly collinear points count as not collinear.
        /// </summary>
        private static bool AreCollinear(List<Location3D> points)
        {
            var p0 = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                var dx = points[i].Longitude - p0.Longitude;
                var dy = points[i].Latitude - p0.Latitude;
                for (int j = i + 1; j < points.Count; j++)
                {
                    var cross = dx * (points[j].Latitude - p0.Latitude) - dy * (points[j].Longitude - p0.Longitude);
                    if (cross != 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private class Interpoler : ISpatialInterpolerFunction
        {
            private readonly Location3D[] points3d;
            private readonly int numberOfPoints;

            /// <summary>
            /// Beta is the constant term, alpha1 the longitude coefficient, alpha2 the latitude
            /// coefficient and lambda the weight of each point; ComputeCoefficients fills them.
            /// </summary>
            private double alpha1;
            private double alpha2;
            private double beta;
            private readonly double[] lambda;

            public Interpoler(System.Collections.Generic.List<Location3D> inputValues)
            {
                this.numberOfPoints = inputValues.Count;
                this.lambda = new double[this.numberOfPoints];
                this.points3d = inputValues.ToArray();
            }

            /// <summary>
            /// Coefficients are recomputed on every call. Cells step by (max − min) / size starting
            /// at min, so the max edge itself is never sampled: width 4 over x from 0 to 8 gives 0,
            /// 2, 4, 6. The result is indexed [column, row].
            /// </summary>
            public double[,] GetInterpolatedGrid(int gridWidth, int gridHeight, double rectXmin, double rectYmin, double rectXmax, double rectYmax)
            {
                ComputeCoefficients();

                var result = new double[gridWidth, gridHeight];

                for (int i = 0; i < gridHeight; i++)
                {
                    for (int j = 0; j < gridWidth; j++)
                    {
                        var cur_x = rectXmin + j * (rectXmax - rectXmin) / gridWidth;
                        var cur_y = rectYmin + i * (rectYmax - rectYmin) / gridHeight;

                        var val = this.beta + this.alpha1 * cur_x + this.alpha2 * cur_y;

                        for (int k = 0; k < this.numberOfPoints; k++)
                        {
                            val += this.lambda[k] * this.K(this.points3d[k].Longitude, this.points3d[k].Latitude, cur_x, cur_y);
                        }

                        result[j, i] = val;
                    }
                }

                // Re-evaluates the surface at each input point and throws when it misses the input
                // value by more than 0.00001. This runs only after the whole grid is computed.
                for (int i = 0; i < this.numberOfPoints; i++)
                {
                    double val = this.beta + this.alpha1 * this.points3d[i].Longitude + this.alpha2 * this.points3d[i].Latitude;

                    for (int j = 0; j < this.numberOfPoints; j++)
                    {
                        val += this.lambda[j] * this.K(this.points3d[i].Longitude, this.points3d[i].Latitude, this.points3d[j].Longitude, this.points3d[j].Latitude);
                    }

                    if (Math.Abs(val - this.points3d[i].Altitude) > 0.00001f)
                    {
                        throw new Exception(TimeSeriesResources.IncorrectSplineInterpolation);
                    }
                }

                return result;
            }

            /// <summary>
            /// Norm is the squared distance r², and the kernel returns r²·ln(r²), taking 0 at r = 0
            /// as its limit; distance 2 gives 4·ln 4 ≈ 5.545. The kernel is symmetric in its two
            /// points.
            /// </summary>
            private double K(double x1, double y1, double x2, double y2)
            {
                var valx = x1 - x2;
                var valy = y1 - y2;

                var norm = valx * valx + valy * valy;
                if (norm == 0) return 0;
                return norm * Math.Log(norm);
            }

            /// <summary>
            /// Rows and columns 0..n−1 hold the kernel values between points, with zeros on the
            /// diagonal because K is 0 at zero distance. Column and row n hold the constant 1, n+1
            /// the longitude and n+2 the latitude. The lower-right 3×3 block is not written.
            /// </summary>
            private void ComputeCoefficients()
            {
                var matrizA = new Matrix(this.numberOfPoints + 3, this.numberOfPoints + 3);
                for (int i = 0; i < this.numberOfPoints; i++)
                {
                    matrizA[i, i] = 0;

                    for (int j = 0; j < i; j++)
                    {
                        var val = this.K(this.points3d[j].Longitude, this.points3d[j].Latitude, this.points3d[i].Longitude, this.points3d[i].Latitude);
                        matrizA[i, j] = val;
                        matrizA[j, i] = val;
                    }

                    matrizA[i, this.numberOfPoints] = 1;
                    matrizA[this.numberOfPoints, i] = 1;
                    matrizA[i, this.numberOfPoints + 1] = this.points3d[i].Longitude;
                    matrizA[this.numberOfPoints + 1, i] = this.points3d[i].Longitude;
                    matrizA[i, this.numberOfPoints + 2] = this.points3d[i].Latitude;
                    matrizA[this.numberOfPoints + 2, i] = this.points3d[i].Latitude;
                }

                var matrizY = new Matrix(this.numberOfPoints + 3, 1);
                for (int i = 0; i < this.numberOfPoints; i++)
                {
                    matrizY[i, 0] = this.points3d[i].Altitude;
                }

                // The three zero right-hand sides force the weights to sum to zero and to have
                // zero longitude and latitude moments, so the affine part carries the whole linear
                // trend.
                matrizY[this.numberOfPoints, 0] = 0;
                matrizY[this.numberOfPoints + 1, 0] = 0;
                matrizY[this.numberOfPoints + 2, 0] = 0;


                var matrizX = new Matrix(this.numberOfPoints + 3, 1);
                // Solution rows follow the matrix layout: n weights first, then the constant,
                // longitude and latitude coefficients.
                matrizX = matrizA.Invert() * matrizY;

                for (int i = 0; i < this.numberOfPoints; i++)
                {
                    this.lambda[i] = matrizX[i, 0];
                }

                this.beta = matrizX[this.numberOfPoints, 0];
                this.alpha1 = matrizX[this.numberOfPoints + 1, 0];
                this.alpha2 = matrizX[this.numberOfPoints + 2, 0];
            }

            private double GetDistance(double x1, double y1, double x2, double y2)
            {
                var dx = x1 - x2;
                var dy = y1 - y2;
                return Math.Sqrt(dx * dx + dy * dy);
            } 
        }
    }
}
