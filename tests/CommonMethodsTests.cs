/*
 * Checks the unit conversion and interpolation helpers against hand-worked values; 0.001 W is 0
 * dBm and 1550 nm is about 193.414 THz.
 */
using Cybevel.STSProcess;
using Xunit;

namespace STSProcess.Tests
{
    public class CommonMethodsTests
    {
        [Fact]
        public void UnitConversions()
        {
            Assert.Equal(0, CommonMethods.Cal_W_To_dBm(0.001), 5);
            Assert.Equal(10, CommonMethods.Cal_mW_To_dBm(10), 5);
            Assert.Equal(10, CommonMethods.Cal_dBm_To_mW(10), 5);
            Assert.Equal(0.001, CommonMethods.Cal_dBm_To_W(0), 7);
            Assert.Equal(193.414, CommonMethods.Cal_nm_To_THz(1550), 3);
            // Converting to THz and back must return 1550 to nine places.
            Assert.Equal(1550, CommonMethods.Cal_THz_To_nm(CommonMethods.Cal_nm_To_THz(1550)), 9);
        }

        [Fact]
        public void Interpolation()
        {
            // 3 lies on the line through (0, 1) and (2, 5) at 1.
            Assert.Equal(3, CommonMethods.Cal_Interpolation(0, 1, 2, 5, 1));
            // 0 lies below the first point, so the line through (1, 1) and (2, 3) is extended: 1 -
            // 2 = -1.
            Assert.Equal(-1, CommonMethods.Cal_Interpolation(new double[] { 1, 2, 9 }, new double[] { 1, 3, 0 }, 0));
        }
    }
}
