using System;

namespace Cybevel.STSProcess
{
    static class MatrixExtensions
    {
        /// <summary>
        /// Get Row length.
        /// </summary>
        public static int GetRowLength(this float[,] data)
        {
            return data.GetLength(0);
        }

        /// <summary>
        /// Get Column length.
        /// </summary>
        public static int GetColumnLength(this float[,] data)
        {
            return data.GetLength(1);
        }

        /// <summary>
        /// Get Row length.
        /// </summary>
        public static int GetRowLength(this double[,] data)
        {
            return data.GetLength(0);
        }
        /// <summary>
        /// Get Column length.
        /// </summary>
        public static int GetColumnLength(this double[,] data)
        {
            return data.GetLength(1);
        }

        /// <summary>
        /// Get Row data
        /// </summary>
        /// <param name="data">Matrix</param>
        /// <param name="r">Row count</param>
        public static float[] GetRow(this float[,] data, int r)
        {
            int RowCount = data.GetRowLength();
            int ColumnCount = data.GetColumnLength();

            if (r >= RowCount || r < 0) throw new Exception("Can't find this row.");

            float[] ret = new float[ColumnCount];
            for (int col = 0; col < ColumnCount; col++)
            {
                ret[col] = data[r, col];
            }

            return ret;
        }

        /// <summary>
        /// Get Column data
        /// </summary>
        /// <param name="data">Matrix</param>
        /// <param name="c">Column count</param>
        public static float[] GetColumn(this float[,] data, int c)
        {
            int RowCount = data.GetRowLength();
            int ColumnCount = data.GetColumnLength();

            if (c >= data.GetColumnLength() || c < 0) throw new Exception("Can not find this column.");

            float[] ret = new float[RowCount];
            for (int row = 0; row < RowCount; row++)
            {
                ret[row] = data[row, c];
            }

            return ret;
        }

        /// <summary>
        /// Convert one dimension array elements are converted to a two-dimensional matrix.
        /// </summary>
        /// <param name="data">Arrary</param>
        /// <param name="row">row</param>
        /// <param name="column">column</param>
        public static double[,] ToMatrix(this float[] data, int row, int column)
        {
            // Row-major unpacking: with row 2 and column 3, data[4] goes to buf[1,1]. data must
            // hold at least row*column values.
            double[,] buf = new double[row, column];

            for (int r = 0; r < row; r++)
            {
                for (int c = 0; c < column; c++)
                {
                    buf[r, c] = data[r * column + c];
                }

            }

            return buf;
        }

        /// <summary>
        /// Transpose matrix.
        /// </summary>
        /// <param name="data">Metrix</param>
        public static float[,] Transpose(this float[,] data)
        {
            int RowCount = data.GetRowLength();
            int ColumnCount = data.GetColumnLength();

            float[,] ret = new float[ColumnCount, RowCount];

            for (int row = 0; row < RowCount; row++)
            {
                for (int col = 0; col < ColumnCount; col++)
                {
                    ret[col, row] = data[row, col];
                }
            }

            return ret;
        }

        /// <summary>
        /// Multiply matrix
        /// </summary>
        /// <param name="a">matrixA</param>
        /// <param name="b">matrixB</param>
        public static float[,] Multiply(this float[,] a, float[,] b)
        {
            // The test is that a's column count equals b's row count; the operands need not be
            // square despite the message.
            if (a.GetColumnLength() != b.GetRowLength()) throw new Exception("Matrix not a square matrix.");

            float[,] ret = new float[a.GetRowLength(), b.GetColumnLength()];

            double val = 0;

            for (int row = 0; row < a.GetRowLength(); row++)
            {
                for (int col = 0; col < b.GetColumnLength(); col++)
                {
                    for (int i = 0; i < a.GetColumnLength(); i++)
                    {
                        // Each partial sum is rounded back to float at every step, so precision is
                        // float-level, not double.
                        val = ret[row, col] + a[row, i] * b[i, col];
                        ret[row, col] = (float)val;

                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Multiply matrix
        /// </summary>
        /// <param name="a">matrixA</param>
        /// <param name="b">matrixB</param>
        public static double[,] Multiply(this double[,] a, float[,] b)
        {
            if (a.GetColumnLength() != b.GetRowLength()) throw new Exception("Matrix not a square matrix.");

            double[,] ret = new double[a.GetRowLength(), b.GetColumnLength()];

            double val = 0;

            for (int row = 0; row < a.GetRowLength(); row++)
            {
                for (int col = 0; col < b.GetColumnLength(); col++)
                {
                    for (int i = 0; i < a.GetColumnLength(); i++)
                    {
                        val = ret[row, col] + a[row, i] * b[i, col];
                        ret[row, col] = val;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Calculate the inverse matrix using the one-dimensional Gaussian elimination method.
        /// </summary>
        /// <param name="matrix">matrix</param>
        public static double[,] Inverse(this double[,] matrix)
        {
            int RowLength = matrix.GetRowLength();
            int ColumnLength = matrix.GetColumnLength();

            // No square matrix.
            if (RowLength != ColumnLength) throw new Exception("The inverse matrix is not a square matrix");

            // Backup
            double[,] A = (double[,])matrix.Clone();
            // inverse matrix
            double[,] B = new double[RowLength, ColumnLength];

            // Identity matrix setting.
            for (int k = 0; k < ColumnLength; k++)
                B[k, k] = 1;

            // Elimination.
            for (int k = 0; k < ColumnLength; k++)
            {
                // Sweep out the locations leading to 0
                double maxabs = 0;
                // Partial pivoting: the row at or below k with the largest |A[t,k]| becomes the
                // pivot, which limits growth of rounding error.
                int s = k;
                for (int t = k; t < ColumnLength; t++)
                {
                    if (maxabs < Math.Abs(A[t, k]))
                    {
                        maxabs = Math.Abs(A[t, k]);
                        s = t;
                    }
                }

                // the matrix has no inverse matrix
                if (maxabs == 0) throw new Exception("The inverse matrix has no inverse matrix");

                // line changes
                if (s != k)
                {
                    // Whole rows of A and B are swapped together so that B records every row
                    // operation applied to A.
                    for (int i = 0; i < ColumnLength; i++)
                    {
                        double tmp = A[s, i];
                        A[s, i] = A[k, i];
                        A[k, i] = tmp;

                        tmp = B[s, i];
                        B[s, i] = B[k, i];
                        B[k, i] = tmp;
                    }
                }

                // Dissolve by pivot elements.
                for (int i = k + 1; i < ColumnLength; i++) A[k, i] /= A[k, k];
                // A[k,k] itself is never divided here, so it keeps the pivot value used for both
                // of these scalings.
                for (int i = 0; i < ColumnLength; i++) B[k, i] /= A[k, k];

                // inverse matrix calculation.
                for (int i = k + 1; i < ColumnLength; i++)
                {
                    // Gauss-Jordan elimination: rows above and below k are both cleared. Column k
                    // of A is not zeroed, but it is no longer read for columns past k.
                    for (int j = 0; j < k; j++) A[j, i] -= A[j, k] * A[k, i];
                    for (int j = k + 1; j < ColumnLength; j++) A[j, i] -= A[j, k] * A[k, i];
                }
                for (int i = 0; i < ColumnLength; i++)
                {
                    for (int j = 0; j < k; j++) B[j, i] -= A[j, k] * B[k, i];
                    for (int j = k + 1; j < ColumnLength; j++) B[j, i] -= A[j, k] * B[k, i];
                }
            }

            // return inverse matrix
            return B;
        }

        /// <summary>
        /// Calculate the inverse matrix using the single dimension Gaussian elimination method.
        /// </summary>
        /// <param name="matrix">matrix</param>
        public static float[,] Inverse3(this float[,] matrix)
        {
            int RowLength = matrix.GetRowLength();
            int ColumnLength = matrix.GetColumnLength();

            // No square matrix.
            if (RowLength != ColumnLength) throw new Exception("The inverse matrix is not a square matrix");

            // Backup
            float[,] A = (float[,])matrix.Clone();
            // inverse matrix
            float[,] B = new float[RowLength, ColumnLength];

            double val = 0;
            double val2 = 0;

            // Identity matrix setting.
            for (int i = 0; i < RowLength; i++)
            {
                B[i, i] = 1;
            }

            // Elimination.
            for (int i = 0; i < RowLength; i++)
            {
                // Partial pivoting: the row at or below i with the largest |A[t,i]| is swapped
                // into row i, so an invertible matrix such as [[0,1],[1,0]] never divides by 0.
                int s = i;
                for (int t = i + 1; t < RowLength; t++)
                {
                    if (Math.Abs(A[t, i]) > Math.Abs(A[s, i])) s = t;
                }

                // the matrix has no inverse matrix
                if (A[s, i] == 0) throw new Exception("The inverse matrix has no inverse matrix");

                for (int j = 0; j < ColumnLength; j++)
                {
                    float tmp = A[s, j];
                    A[s, j] = A[i, j];
                    A[i, j] = tmp;

                    tmp = B[s, j];
                    B[s, j] = B[i, j];
                    B[i, j] = tmp;
                }

                double p = 1.0f / A[i, i];
                for (int j = 0; j < ColumnLength; j++)
                {
                    val = A[i, j] * p;
                    A[i, j] = (float)val;

                    val2 = B[i, j] * p;
                    B[i, j] = (float)val2;
                }

                for (int k = 0; k < RowLength; k++)
                {
                    if (i == k) continue;
                    // c is read before row k is changed. Row i has already been normalised, so
                    // subtracting c times row i clears A[k,i].
                    double c = A[k, i];
                    for (int j = 0; j < ColumnLength; j++)
                    {
                        val = A[k, j] - A[i, j] * c;
                        A[k, j] = (float)val;

                        val2 = B[k, j] - B[i, j] * c;
                        B[k, j] = (float)val2;
                    }
                }
            }


            // return inverse matrix
            return B;
        }

        /// <summary>
        /// Calculate the inverse matrix using the Gaussian elimination method using simultaneous equations.
        /// </summary>
        /// <param name="matrix">matrix</param>
        public static double[,] Inverse2(this double[,] matrix)
        {
            int RowLength = matrix.GetRowLength();
            int ColumnLength = matrix.GetColumnLength();

            // No square matrix.
            if (RowLength != ColumnLength) throw new Exception("The inverse matrix is not a square matrix");

            // Work matrices with vertical and horizontal lengths of (original matrix size) x 2 + 1.
            double[,] pfMatInv = new double[RowLength * 2 + 1, ColumnLength * 2 + 1];

            // Zero padding for all elements of the working matrix
            for (int row = 0; row < RowLength * 2 + 1; row++)
            {
                for (int col = 0; col < ColumnLength * 2 + 1; col++)
                {
                    pfMatInv[row, col] = 0;
                }
            }

            // Copy the vertical and horizontal length items of the original matrix to the first element of the work matrix.
            for (int row = 0; row < RowLength; row++)
            {
                for (int col = 0; col < ColumnLength; col++)
                {
                    pfMatInv[row, col] = matrix[row, col];
                }
            }

            // Extends the column length of the original matrix to twice and assigns 1 to diagonal element.
            for (int row = 0; row < RowLength; row++)
            {
                // The bound is inclusive, so column 2n is written too. With n = 3, the 1s land at
                // columns 3, 4 and 5 for rows 0, 1 and 2.
                for (int col = ColumnLength; col <= 2 * ColumnLength; col++)
                {
                    if (col - row == RowLength)
                    {
                        // Set 1 to the diagonal component of the extended column.
                        pfMatInv[row, col] = 1.0;
                    }
                    else
                    {
                        // 0 diagonal component
                        pfMatInv[row, col] = 0.0;
                    }
                }
            }

            // Solve the simultaneous equations of row 1, row 2 .. row n.
            for (int k = 0; k < RowLength; k++)
            {
                // Partial pivoting: the row at or below k with the largest |pfMatInv[t,k]| is swapped
                // into row k, so a zero diagonal of an invertible matrix is never divided by.
                int s = k;
                for (int t = k + 1; t < RowLength; t++)
                {
                    if (Math.Abs(pfMatInv[t, k]) > Math.Abs(pfMatInv[s, k])) s = t;
                }

                // the matrix has no inverse matrix
                if (pfMatInv[s, k] == 0) throw new Exception("The inverse matrix has no inverse matrix");

                for (int j = 0; j < 2 * ColumnLength; j++)
                {
                    double tmp = pfMatInv[s, j];
                    pfMatInv[s, j] = pfMatInv[k, j];
                    pfMatInv[k, j] = tmp;
                }

                // All divide number of the k-th row by the diagonal component of the kth row.
                if (pfMatInv[k, k] != 1.0)
                {
                    double lfDiag = pfMatInv[k, k];
                    pfMatInv[k, k] = 1.0;
                    // The division starts at k+1 because A[k,k] was set to 1 directly above.
                    // Columns before k already hold 0 in this row.
                    for (int j = k + 1; j < 2 * ColumnLength; j++) pfMatInv[k, j] /= lfDiag;
                }

                // Convert the kth column components of all rows other than the kth to 0.
                for (int i = 0; i < RowLength; i++)
                {
                    // When processing the kth row, skip this process.
                    if (i != k)
                    {
                        double lfDiag = pfMatInv[i, k];
                        for (int j = 0; j < 2 * ColumnLength; j++) pfMatInv[i, j] -= lfDiag * pfMatInv[k, j];
                    }
                }
            }

            // Only ColumnLength number columns from the column position of ColumnLength is an inverse matrix.
            double[,] pfInvMat = new double[RowLength, ColumnLength];

            for (int row = 0; row < RowLength; row++)
            {
                // The right half, columns n to 2n-1, holds the inverse; the extra last row and
                // column of the work matrix are discarded.
                for (int col = ColumnLength; col < 2 * ColumnLength; col++)
                {
                    pfInvMat[row, col - ColumnLength] = pfMatInv[row, col];
                }
            }

            // return inverse matrix
            return pfInvMat;
        }
    }

}
