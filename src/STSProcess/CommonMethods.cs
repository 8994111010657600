using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Cybevel.STSProcess
{
    /// <summary>
    /// Repsent Common Methods
    /// </summary>
    public static class CommonMethods
    {
        /// <summary>
        /// Light Speed (m/s)
        /// </summary>
        public const double LIGHTSPEED = 2.99792458E8;

        /// <summary>
        /// Use to import kernel API for zip memory
        /// </summary>
        /// <param name="process"></param>
        /// <param name="minSize"></param>
        /// <param name="maxSize"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        public static extern int SetProcessWorkingSetSize(IntPtr process, int minSize, int maxSize);

        #region Make Wavelength Table NM

        /// <summary>
        /// Make WaveLength Table by Start Wavelength,Stop Wavelength and WL Step
        /// </summary>
        /// <param name="startwave">start wavelength(nm)</param>
        /// <param name="endwave">stop wavelength(nm)</param>
        /// <param name="stepwave">wavelength step(nm)</param>
        /// <returns></returns>
        internal static double[] Make_Wavelength_Table(double startwave, double endwave, double stepwave)
        {
            // Builds an inclusive table from start toward stop, counting down when start is not
            // below stop. Each entry is start plus n steps rounded to 5 decimals, not a running
            // sum, so float error does not build up. Example: 1550, 1551, 0.25 gives 1550,
            // 1550.25, 1550.5, 1550.75, 1551.
            List<double> Wl_Table = new List<double>();
            double wavelength = startwave;
            int n = 0;

            // Equal start and stop take the descending branch and give a single entry. Step must
            // be positive, otherwise neither loop ends.
            if (startwave < endwave)
            {
                while (wavelength <= endwave)
                {
                    Wl_Table.Add(wavelength);
                    n++;
                    wavelength = Math.Round(stepwave * n + startwave, 5);
                }
            }
            else
            {
                while (wavelength >= endwave)
                {
                    Wl_Table.Add(wavelength);
                    n++;
                    wavelength = Math.Round(startwave - stepwave * n, 5);
                }
            }
            return Wl_Table.ToArray();
        }
        #endregion

        #region Data Calculation
        /// <summary>
        /// Convert 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static float Convert2Decibel(Double value)
        {
            // Zero gives negative infinity and a negative value gives NaN.
            return (float)(10 * Math.Log10(value));
        }

        private static Double Convert2Power(float value)
        {
            // The result passes through float, so it only has float precision despite the double
            // return type.
            return (float)Math.Pow(10, (value / 10));
        }

        /// <summary>
        /// Calculate Data From Voltage (mV) To Deciable(dBm)
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Voltage data(mV)</returns>
        public static float Cal_Voltage_To_dBm(float value)
        {
            return Convert2Decibel(value);
        }

        /// <summary>
        /// Calculate Data From Deciable(dBm)To MilliWatt(mW)
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Deciable (dBm) data</returns>
        public static double Cal_dBm_To_mW(float value)
        {
            return Convert2Power(value);
        }

        /// <summary>
        /// Calculate Data From Deciable(dBm)To Watt(W)
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Deciable (dBm) data</returns>
        public static double Cal_dBm_To_W(float value)
        {
            // dBm minus 30 is dBW, so 0 dBm becomes -30 and then 0.001 W.
            return Convert2Power(value - 30);
        }


        /// <summary>
        /// Calculate Data From Watts(W)ation To Decibel(dBM)
        /// </summary>
        /// <param name="value">watt data(W)</param>
        /// <returns></returns>
        public static float Cal_W_To_dBm(Double value)
        {
            // Watts times 1000 is milliwatts; 0.001 W becomes 1 mW, which is 0 dBm.
            return Convert2Decibel(value * 1000);
        }


        /// <summary>
        /// Calculate Data From MilliWatts(W)ation To Decibel(dBM)
        /// </summary>
        /// <param name="value">watt data(W)</param>
        /// <returns></returns>
        public static float Cal_mW_To_dBm(Double value)
        {
            return Convert2Decibel(value);
        }

        /// <summary>
        /// Calculate Data Value NM To THz
        /// </summary>
        /// <param name="value">Wavelength (nm) data</param>
        /// <returns></returns>
        public static Double Cal_nm_To_THz(Double value)
        {
            // c in m/s over nm times 1000 gives THz. Example: 1550 nm gives 2.99792458E8 / 1.55E6,
            // about 193.41 THz.
            return (LIGHTSPEED / (value * 1000));
        }

        /// <summary>
        /// Calculate Data Value THz To NM 
        /// </summary>
        /// <param name="value">THz  data</param>
        /// <returns></returns>
        public static Double Cal_THz_To_nm(Double value)
        {
            // Same formula as the nm to THz direction because frequency times wavelength equals c.
            // Example: 193.41 THz gives about 1550 nm.
            return (LIGHTSPEED / (value * 1000));
        }
        #endregion

        #region Data Interpolation
        /// <summary>
        /// Straight line through two points; targetX outside them extrapolates. Equal x1 and x2
        /// divide by zero and give infinity or NaN.
        /// </summary>
        public static Double Cal_Interpolation(Double x1, Double y1, Double x2, Double y2, Double targetX)
        {
            var gradientA = (y2 - y1) / (x2 - x1);
            return (gradientA * (targetX - x1) + y1);
        }
        /// <summary>
        /// Only the first two elements of each array are used.
        /// </summary>
        public static Double Cal_Interpolation(Double[] x, Double[] y, Double targetX)
        {
            var gradientA = (y[1] - y[0]) / (x[1] - x[0]);
            return (gradientA * (targetX - x[0]) + y[0]);
        }

        #endregion

        /// <summary>
        /// Reuses destination when the length already matches, otherwise allocates or resizes, so
        /// the caller's reference can change.
        /// </summary>
        internal static void CopyArray<T>(ref T[] destination, T[] source)
        {
            if (destination == null)
            {
                destination = new T[source.Length];
            }
            if (destination.Length != source.Length)
            {
                Array.Resize(ref destination, source.Length);
            }
            Array.Copy(source, destination, source.Length);
        }

        /// <summary>
        /// Runs only in a 32-bit process. Passing -1 for both sizes asks Windows to trim the
        /// working set. Pending messages are pumped first.
        /// </summary>
        internal static void Memory_Zip(IntPtr process)
        {
            if (!Environment.Is64BitProcess)
            {
                Application.DoEvents();
                SetProcessWorkingSetSize(process, -1, -1);
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Rescaling the data set
        /// </summary>
        /// <param name="indexs">index array used to rescale</param>
        /// <param name="data">original data</param>
        /// <param name="calData">out rescaled data</param>
        internal static void RescalingData(float[] indexs, float[] data, out float[] calData)
        {
            //index[i]是浮点数，那么第i个重采样数据点处于原始数据data[j]与data[j+1]中间
            //i = 5.2; j = 5; then data[5.2] = data[5] + (data[6] - data[5]) * (5.2-5)
            calData = new float[indexs.Length];
            float value = 0;
            int _n = 0;
            for (int i = 0; i < calData.Length; i++)
            {
                float index = indexs[i];
                // Indexes below 0 clamp to the first sample. The fraction is then negative, so
                // data[0] is taken as is.
                _n = (int)(Math.Truncate(index));
                if (_n < 0)
                {
                    _n = 0;
                }
                // The fraction is rounded to 5 decimals, so an index such as 5.000001 reads as
                // exactly 5.
                float _k = (float)(Math.Round((index - _n), 5));
                // With 10 samples, index 8.7 interpolates between data[8] and data[9], while 9.0
                // or more takes the last sample.
                if (_n + 1 >= data.Length)
                {
                    value = data[data.Length - 1];
                }
                else if (_k <= 0)
                {
                    value = data[_n];
                }
                else
                {
                    value = (data[_n + 1] - data[_n]) * _k + data[_n];
                }
                calData[i] = value;
            }
        }
    }
}
