using System.Collections.Generic;
using System.Linq;

namespace Cybevel.STSProcess
{
    /// <summary>
    /// Holds per-module dB thresholds for merging ranges. For each module they descend, and range N
    /// spans thres[N-1] down to thres[N].
    /// </summary>
    internal class Range_Threshold
    {
        /// <summary>
        /// used to indicate Range1 and Range2 merge threshold
        /// </summary>
        public const double MPM_10_Range_Threshold_Range1 = 5;
        /// <summary>
        /// used to indicate Range2 and Range3 merge threshold
        /// </summary>
        public const double MPM_10_Range_Threshold_Range2 = -2;
        /// <summary>
        /// Used to indicate Range3 and Range4 merge threshold
        /// </summary>
        public const double MPM_10_Range_Threshold_Range3 = -14;
        /// <summary>
        /// Used to indicate Range4 and Range5 merge threshold
        /// </summary>
        public const double MPM_10_Range_Threshold_Range4 = -28;
        /// <summary>
        /// Used to indicate Range5 and Range6 merge threshold
        /// </summary>
        public const double MPM_10_Range_Threshold_Range5 = -40;
        /// <summary>
        /// Used to indicate Range1 and Range2 merge threshold
        /// </summary>
        public const double MPM_211_Range_Threshold_Range1 = 10;
        /// <summary>
        /// Used to indicate Range2 and Range3 merge threshold
        /// </summary>
        public const double MPM_211_Range_Threshold_Range2 = 0;
        /// <summary>
        /// Used to indicate Range3 and Range4 merge threshold
        /// </summary>
        public const double MPM_211_Range_Threshold_Range3 = -10;
        /// <summary>
        /// Used to indicate Range4 and Range5 merge threshold
        /// </summary>
        public const double MPM_211_Range_Threshold_Range4 = -20;
        /// <summary>
        /// Used to indicate Range5 and Range6 merge threshold
        /// </summary>
        public const double MPM_211_Range_Threshold_Range5 = -30;
        public const double MPM_212_Range_Threshold_Range1 = 10;
        public const double MPM_212_Range_Threshold_Range2 = 0;
        public const double MPM_212_Range_Threshold_Range3 = -10;
        public const double MPM_212_Range_Threshold_Range4 = -20;
        public const double MPM_212_Range_Threshold_Range5 = -30;
        public const double MPM_213_Range_Threshold_Range1 = 10;
        public const double MPM_213_Range_Threshold_Range2 = 0;
        public const double MPM_213_Range_Threshold_Range3 = -10;
        public const double MPM_213_Range_Threshold_Range4 = -20;

        private Module_Type _type;
        public Range_Threshold(Module_Type type)
        { _type = type; }
        /// <summary>
        /// MPM_215 returns an empty list with success. Unknown types return an error and an empty
        /// list.
        /// </summary>
        public int GetRanges(out int[] ranges)
        {
            switch (_type)
            {
                case Module_Type.MPM_10:
                case Module_Type.MPM_211:
                case Module_Type.MPM_212:
                case Module_Type.MPM_217:
                    ranges = new int[] { 1, 2, 3, 4, 5 };
                    break;
                case Module_Type.MPM_213:
                    ranges = new int[] { 1, 2, 3, 4 };
                    break;
                case Module_Type.MPM_215:
                    ranges = new int[] { };
                    break;
                default:
                    ranges = new int[] { };
                    return (int)ReturnValue.ERROR_FUNCTION_VALUE;
            }
            return (int)ReturnValue.NORMAL;
        }

        /// <summary>
        /// Merge all the data with different range(must at the same sweep count and have the same wavelength, length)
        /// </summary>
        /// <param name="rawData"></param>
        /// <param name="mergeMonitor"></param>
        /// <param name="mergePower"></param>
        /// <returns></returns>
        public int MergeData(Dictionary<int, float[,]> rawData, out float[] mergeMonitor, out float[] mergePower)
        {
            // Sorted by range key so the lowest range seeds the merge and higher ranges follow in
            // order.
            List<KeyValuePair<int, float[,]>> _rawData_List = rawData.ToList();
            _rawData_List.Sort((a, b) => { return a.Key.CompareTo(b.Key); });

            mergeMonitor = null;
            mergePower = null;
            double maxPower = 0;
            double minPower = 0;

            // The first range supplies both monitor and power. Later ranges only replace power, so
            // the monitor always stays from the lowest range.
            foreach (KeyValuePair<int, float[,]> _data in _rawData_List)
            {
                if (mergeMonitor == null || mergePower == null)
                {
                    mergeMonitor = new float[_data.Value.GetLength(1)];
                    mergePower = new float[_data.Value.GetLength(1)];
                    for (int i = 0; i < mergeMonitor.Length; i++)
                    {
                        mergeMonitor[i] = _data.Value[0, i];
                        mergePower[i] = _data.Value[1, i];
                    }
                }
                else
                {
                    // A range key outside the module's table aborts the whole merge.
                    if (GetRangeThreshold(_data.Key, out maxPower, out minPower) < 0)
                    {
                        return (int)ReturnValue.ERROR_FUNCTION_VALUE;
                    }
                    for (int i = 0; i < mergeMonitor.Length; i++)
                    {
                        // A point keeps its value while at or above this range's upper threshold.
                        // Below it, this range's reading replaces it, and a later range may
                        // replace it again. Example for MPM_211: range 2 has upper threshold 0, so
                        // -5 from range 1 is replaced by the range 2 reading.
                        if (mergePower[i] < maxPower)
                        {
                            mergePower[i] = _data.Value[1, i];
                        }
                    }
                }
            }
            return (int)ReturnValue.NORMAL;
        }

        /// <summary>
        /// Range 1 gets thres[0] as max and thres[1] as min. The trailing MinValue makes the last
        /// real range open-ended. Valid ranges are 1 to 5 for MPM_10, MPM_211, MPM_212 and MPM_217,
        /// and 1 to 4 for MPM_213.
        /// </summary>
        public int GetRangeThreshold(int range, out double maxPower, out double minPower)
        {
            double[] thres = null;
            switch (_type)
            {
                case Module_Type.MPM_10:
                    thres = new double[] { MPM_10_Range_Threshold_Range1, 
                        MPM_10_Range_Threshold_Range2, 
                        MPM_10_Range_Threshold_Range3,
                        MPM_10_Range_Threshold_Range4,
                        MPM_10_Range_Threshold_Range5, 
                        double.MinValue };
                    break;
                case Module_Type.MPM_211:
                case Module_Type.MPM_212:
                case Module_Type.MPM_217:
                    thres = new double[] { MPM_211_Range_Threshold_Range1, 
                        MPM_211_Range_Threshold_Range2, 
                        MPM_211_Range_Threshold_Range3,
                        MPM_211_Range_Threshold_Range4,
                        MPM_211_Range_Threshold_Range5, 
                        double.MinValue };
                    break;
                case Module_Type.MPM_213:
                    thres = new double[] { MPM_213_Range_Threshold_Range1,
                        MPM_213_Range_Threshold_Range2,
                        MPM_213_Range_Threshold_Range3,
                        MPM_213_Range_Threshold_Range4,
                        double.MinValue };
                    break;
                // MPM_215 has no limits, so any range is accepted.
                case Module_Type.MPM_215:
                    maxPower = double.MaxValue;
                    minPower = double.MinValue;
                    return (int)ReturnValue.NORMAL;
                default:
                    break;
            }
            if (thres == null || range >= thres.Length || range < 1)
            {
                maxPower = double.MaxValue;
                minPower = double.MinValue;
                return (int)ReturnValue.ERROR_FUNCTION_VALUE;
            }
            maxPower = thres[range - 1];
            minPower = thres[range];
            return (int)ReturnValue.NORMAL;
        }
    }
    /// <summary>
    /// raw item for STSRawdata
    /// </summary>
    public class RawItem
    {
        /// <summary>
        /// The IL calculations accept only Processed data and reject NoData and Original.
        /// </summary>
        internal enum RawItemDataType
        {
            NoData = -1,
            Original = 0,
            Processed = 10,
        }
        /// <summary>
        /// device number
        /// </summary>
        public int Device { get; set; }
        /// <summary>
        /// slot number
        /// </summary>
        public int Slot { get; set; }
        /// <summary>
        /// channel number
        /// </summary>
        public int Channel { get; set; }
        /// <summary>
        /// range number
        /// </summary>
        public int Range { get; set; }
        /// <summary>
        /// SOP state
        /// </summary>
        public int SOP { get; set; }
        /// <summary>
        /// sweep count
        /// </summary>
        public int SweepCount { get; set; }
        /// <summary>
        /// trigger index data set
        /// </summary>
        public float[] TriggerIndexs { get; set; }
        /// <summary>
        /// power meter index data set
        /// </summary>
        public float[] MPMIndexs { get; set; }
        /// <summary>
        /// monitor data set
        /// </summary>
        public float[] Monitors { get; set; }
        /// <summary>
        /// power data set
        /// </summary>
        public float[] Powers { get; set; }


        internal RawItemDataType IndexDataType { get; set; } = RawItemDataType.NoData;
        internal RawItemDataType MonitorDataType { get; set; } = RawItemDataType.NoData;
        internal RawItemDataType PowerDataType { get; set; } = RawItemDataType.NoData;

    }
}
