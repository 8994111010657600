/*
 * Checks both matrix inverses against a known inverse, for a matrix where plain elimination meets
 * a zero pivot.
 */
using Cybevel.STSProcess;
using Xunit;

namespace STSProcess.Tests
{
    public class MatrixExtensionsTests
    {
        [Fact]
        public void Inverses_PivotPastAZeroDiagonal()
        {
            // Eliminating the first column leaves 0 on the second diagonal.
            var matrix = new double[,] { { 1, 2, 3 }, { 2, 4, 5 }, { 3, 5, 6 } };
            // Multiplying the matrix by this gives the identity; its first row times the first
            // column is 1 - 6 + 6 = 1.
            var inverse = new double[,] { { 1, -3, 2 }, { -3, 3, -1 }, { 2, -1, 0 } };
            var floats = new float[3, 3];
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++) floats[r, c] = (float)matrix[r, c];
            }
            // The double inverse is checked to nine places; the float inverse is checked to four.
            var inverse2 = matrix.Inverse2();
            var inverse3 = floats.Inverse3();
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++)
                {
                    Assert.Equal(inverse[r, c], inverse2[r, c], 9);
                    Assert.Equal(inverse[r, c], inverse3[r, c], 4);
                }
            }
        }
    }
}
