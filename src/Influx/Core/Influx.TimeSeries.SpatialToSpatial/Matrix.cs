namespace FendaVia.Influx.TimeSeries.SpatialToSpatial
{
    using System;
    using System.Linq;

    /// <summary>
    /// Yet another matrix class !!
    /// </summary>
    public class Matrix
    {
        /// <summary>
        /// Matrix data.
        /// </summary>
        private readonly double[,] matrix;

        /// <summary>
        /// Initializes a new instance of the <see cref="Matrix"/> class.
        /// </summary>
        /// <param name="rowCount">Rows count.</param>
        /// <param name="columnCount">Columns count.</param>
        public Matrix(int rowCount, int columnCount)
        {
            this.Rows = rowCount;
            this.Columns = columnCount;
            // Zero sizes are accepted; a negative size makes the array allocation throw.
            this.matrix = new double[rowCount, columnCount];
        }

        /// <summary>
        /// Gets rows count.
        /// </summary>
        public int Rows { get; private set; }

        /// <summary>
        /// Gets columns count.
        /// </summary>
        public int Columns { get; private set; }

        /// <summary>
        /// Matrix data indexer.
        /// </summary>
        /// <param name="row">Desired row index.</param>
        /// <param name="column">Desired column index.</param>
        /// <returns>Returns item at the given index.</returns>
        public double this[int row, int column]
        {
            get => this.matrix[row, column];
            set => this.matrix[row, column] = value;
        }

        /// <summary>
        /// Matrix multiplication operator.
        /// </summary>
        /// <param name="lmtx">Left matrix.</param>
        /// <param name="rmtx">Right matrix.</param>
        /// <returns>Returns the multiplication result of two matrices.</returns>
        public static Matrix operator *(Matrix lmtx, Matrix rmtx)
        {
            if (lmtx.Columns != rmtx.Rows)
            {
                throw new NotSupportedException(TimeSeriesResources.InvalidMatrixOperation);
            }

            // Result is Rows of the left by Columns of the right.
            Matrix mres = new Matrix(lmtx.Rows, rmtx.Columns);

            for (int i = 0; i < lmtx.Rows; i++)
            {
                for (int j = 0; j < rmtx.Columns; j++)
                {
                    for (int k = 0; k < rmtx.Rows; k++)
                    {
                        // mres starts at zero, so += sums the products. rmtx.Rows equals
                        // lmtx.Columns here, so k covers the shared dimension. For example, 2x3
                        // times 3x4 gives 2x4.
                        mres[i, j] += lmtx[i, k] * rmtx[k, j];
                    }
                }
            }

            return mres;
        }

        /// <summary>
        /// Matrix - vector subtraction operator.
        /// </summary>
        /// <param name="lmtx">Left matrix.</param>
        /// <param name="rmtx">Right vector.</param>
        /// <returns>Returns the result of a matrix - vector operation.</returns>
        public static Matrix operator -(Matrix lmtx, double[] rmtx)
        {
            if (lmtx.Rows != rmtx.Length)
            {
                throw new NotSupportedException(TimeSeriesResources.InvalidMatrixOperation);
            }

            Matrix mtx = new Matrix(lmtx.Rows, lmtx.Columns);

            for (int i = 0; i < lmtx.Rows; i++)
            {
                for (int j = 0; j < lmtx.Columns; j++)
                {
                    // rmtx[i] is taken from every column of row i, so the vector holds one value
                    // per row.
                    mtx[i, j] = lmtx[i, j] - rmtx[i];
                }
            }

            return mtx;
        }

        /// <summary>
        /// Division operator for a matrix per a vector.
        /// </summary>
        /// <param name="lmtx">Left matrix.</param>
        /// <param name="rmtx">Right vector.</param>
        /// <returns>Returns the result of a matrix division.</returns>
        public static Matrix operator /(Matrix lmtx, double[] rmtx)
        {
            if (lmtx.Rows != rmtx.Length)
            {
                throw new NotSupportedException(TimeSeriesResources.InvalidMatrixOperation);
            }

            // Only an exact zero is rejected, and it is rejected before any output is allocated;
            // very small divisors still pass.
            if (rmtx.Any(e => e == 0))
            {
                throw new NotSupportedException();
            }

            Matrix mtx = new Matrix(lmtx.Rows, lmtx.Columns);

            for (int i = 0; i < lmtx.Rows; i++)
            {
                for (int j = 0; j < lmtx.Columns; j++)
                {
                    // Each row i is divided by its own rmtx[i].
                    mtx[i, j] = lmtx[i, j] / rmtx[i];
                }
            }

            return mtx;
        }

        /// <summary>
        /// Gets the max value of the matrix.
        /// </summary>
        /// <returns>Returns the maximum value of the matrix.</returns>
        public double GetMaxValue()
        {
            // Seeded from [0, 0], so a matrix with zero rows or columns throws
            // IndexOutOfRangeException. A NaN entry makes the result NaN.
            double val = this[0, 0];
            for (int i = 0; i < this.Rows; i++)
            {
                for (int j = 0; j < this.Columns; j++)
                {
                    val = Math.Max(val, this[i, j]);
                }
            }

            return val;
        }

        /// <summary>
        /// Clone the current matrix.
        /// </summary>
        /// <returns>Returns a clone of the current matrix.</returns>
        public Matrix Clone()
        {
            // Every value is copied into a new array, so later edits to either matrix do not
            // affect the other.
            Matrix mtx = new Matrix(this.Rows, this.Columns);

            for (int i = 0; i < this.Rows; i++)
            {
                for (int j = 0; j < this.Columns; j++)
                {
                    mtx[i, j] = this[i, j];
                }
            }

            return mtx;
        }

        /// <summary>
        /// Reset to identity.
        /// </summary>
        public void Reset()
        {
            // Only a square matrix can hold an identity.
            if (this.Rows != this.Columns)
            {
                throw new MatrixException(TimeSeriesResources.MatrixIsNotIdentity);
            }

            for (int i = 0; i < this.Rows; i++)
            {
                for (int j = 0; j < this.Rows; j++)
                {
                    if (j == i)
                    {
                        this[j, i] = 1;
                    }
                    else
                    {
                        this[j, i] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Add the value of a line to another one with the desired coefficient.
        /// </summary>
        /// <param name="nLigneCible">Desired line to be updated.</param>
        /// <param name="nSecondeLigne">Desired base line for sum operation.</param>
        /// <param name="dMultiple">Desired multiplying coefficient.</param>
        public void AddLine(int nLigneCible, int nSecondeLigne, double dMultiple)
        {
            for (int i = 0; i < this.Columns; i++)
            {
                // If both indexes are the same, the row is scaled by (1 + dMultiple).
                this[nLigneCible, i] = this[nLigneCible, i] + (this[nSecondeLigne, i] * dMultiple);
            }
        }

        /// <summary>
        /// Swap two lines.
        /// </summary>
        /// <param name="ligne1">Desired first line index.</param>
        /// <param name="ligne2">Desired second line index.</param>
        public void SwapRow(int ligne1, int ligne2)
        {
            for (int i = 0; i < this.Columns; i++)
            {
                double tmp = this[ligne1, i];
                this[ligne1, i] = this[ligne2, i];
                this[ligne2, i] = tmp;
            }
        }

        /// <summary>
        /// Multiplies a line by a desired coefficient.
        /// </summary>
        /// <param name="row">Desired line to multiply with.</param>
        /// <param name="factor">Desired multiplying coefficient.</param>
        public void MultiplyRow(int row, double factor)
        {
            for (int i = 0; i < this.Columns; i++)
            {
                this[row, i] *= factor;
            }
        }

        /// <summary>
        /// Invert the matrix.
        /// </summary>
        /// <returns>Returns the matrix representing the invert of a given matrix.</returns>
        public Matrix Invert()
        {
            try
            {
                Matrix identity = new Matrix(this.Rows, this.Columns);
                identity.Reset();
                // Eliminate on a copy so this instance stays unchanged.
                Matrix resolution = this.Clone();

                for (int i = 0; i < this.Rows; i++)
                {
                    if (resolution[i, i] == 0)
                    {
                        for (int j = i + 1; j < resolution.Rows; j++)
                        {
                            if (resolution[j, i] == 0)
                            {
                                continue;
                            }

                            resolution.SwapRow(i, j);
                            identity.SwapRow(i, j);
                        }
                    }

                    // Still zero after the row search, so no usable pivot exists in this column.
                    if (resolution[i, i] == 0)
                    {
                        throw new MatrixException(TimeSeriesResources.InvertMatrixComputationError);
                    }

                    // Identity must be scaled before resolution, because the factor reads
                    // resolution[i, i], which becomes 1 once resolution is scaled. With a pivot of
                    // 4, both rows are scaled by 0.25.
                    identity.MultiplyRow(i, 1 / resolution[i, i]);
                    resolution.MultiplyRow(i, 1 / resolution[i, i]);
                    for (int j = i + 1; j < resolution.Rows; j++)
                    {
                        // Identity is updated first, since -resolution[j, i] is zero once
                        // resolution's row j has been reduced.
                        identity.AddLine(j, i, -resolution[j, i]);
                        resolution.AddLine(j, i, -resolution[j, i]);
                    }

                    // Rows above the pivot are cleared too, so resolution ends as the identity and
                    // identity ends as the inverse.
                    for (int j = i - 1; j >= 0; j--)
                    {
                        // Same order as the loop above: the coefficient has to be read before
                        // resolution's row j changes.
                        identity.AddLine(j, i, -resolution[j, i]);
                        resolution.AddLine(j, i, -resolution[j, i]);
                    }
                }

                return identity;
            }
            catch (Exception)
            {
                // Any failure, including a non-square matrix rejected by Reset, reaches the caller
                // as MatrixException with this one message.
                throw new MatrixException(TimeSeriesResources.InvertMatrixComputationError);
            }
        }
    }
}
