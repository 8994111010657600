using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Cybevel.Rescaling_Process
{
    using STSProcess;

    /// <summary>
    /// This module process function class.
    /// Module process functions are 2 kind of process functions.
    /// 1) Sweep process functions , this function are calculated by 1 wavelength width between calculation data and result data.
    /// 2) Target process functions , this function are calculated by wavelength changeable width between calculation data and result data. 
    /// </summary>
    public abstract class ProcessingData
    {
        /// <summary>
        /// This class has raw data of MPM device.
        /// This is the calculation source of this class.
        /// </summary>
        protected readonly RawData Rawdata = new RawData();

        /// <summary> 
        /// This class has reference data of MPM device. 
        /// This is the calculation source of this class. 
        /// </summary> 
        protected readonly RawData Refdata = new RawData();

        /// <summary>
        /// This class has raw monitor data of MPM device.
        /// This is the calculation source of this class.
        /// </summary>
        protected readonly MonitorData MonitorRawdata = new MonitorData();

        /// <summary> 
        /// This class has monitor data of MPM device. 
        /// This is the calculation source of this class. 
        /// </summary> 
        protected readonly MonitorData MonitorRefdata = new MonitorData();

        /// <summary> Start wavelength of the sweep wavelength table. </summary> 
        public double StartWavelength { get; set; }

        /// <summary> Stop wavelength of the sweep wavelength table. </summary> 
        public double StopWavelength { get; set; }

        /// <summary> Step wavelength of the sweep wavelength table. </summary> 
        public double ActualStepWavelength { get; set; }

        /// <summary> Step wavelength of the target wavelength table. </summary> 
        public double RescalingStepWavelenth { get; set; }

        /// <summary> This is target wavelength table. This wavelength table is the target(converted) wavelength table to calculate rescale index in this class. </summary> 
        protected double[] TargetWavelengths = new double[0];

        /// <summary> This is sweep wavelength table. This wavelength table is the basic wavelength table to calculate rescale index in this class. </summary> 
        protected double[] SweepWavelengths = new double[0];

        /// <summary>
        /// This member is the target index to convert rescling sweep wavelength to target wavelength.
        /// </summary>
        protected float[] targetIndexs = null;

        /// <summary>
        /// Adding reference data of channel unit
        /// </summary>
        /// <param name="loggindata">Logging data</param>
        /// <param name="setting">Logging  data parameter</param>
        /// <returns>The return code shows the status of function.</returns>
        public int Add_Ref_MPMData_CH(float[] loggindata, STSDataStruct setting)
        {
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);
            return Refdata.Add(setting.MPMNumber, setting.SlotNumber, setting.ChannelNumber, setting.RangeNumber, setting.SOP, setting.SweepCount, loggindata.ToArray());
        }

        /// <summary>
        /// Adding measuring data of channel unit
        /// </summary>
        /// <param name="loggindata">Logging data</param>
        /// <param name="setting">Logging  data parameter</param>
        /// <returns>The return code shows the status of function.</returns>
        public int Add_Meas_MPMData_CH(float[] loggindata, STSDataStruct setting)
        {
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);
            return Rawdata.Add(setting.MPMNumber, setting.SlotNumber, setting.ChannelNumber, setting.RangeNumber, setting.SOP, setting.SweepCount, loggindata.ToArray());
        }

        /// <summary>
        /// Adding reference data of slot unit
        /// </summary>
        /// <param name="loggindata"> Logging data</param>
        /// <param name="setting"> Logging  data parameter</param>
        /// <returns> The return code shows the status of function.</returns>
        public int Add_Ref_MPMData_Slot(float[,] loggindata, STSDataStructForSlot setting)
        {
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);
            // One buffer is reused for every channel; ToArray hands each Add its own copy, so
            // later rows do not overwrite earlier ones.
            var tempData = new float[loggindata.GetLength(1)];
            for (var ch = 0; ch < loggindata.GetLength(0); ch++)
            {
                for (var i = 0; i < loggindata.GetLength(1); i++)
                {
                    tempData[i] = loggindata[ch, i];
                }

                // 4th argument is Range number , this data needs dummy.
                Refdata.Add(setting.MPMNumber, setting.SlotNumber, ch + 1, setting.RangeNumber, setting.SOP, setting.SweepCount, tempData.ToArray());
            }
            return STSDLL.NO_ERR;
        }

        /// <summary>
        /// Adding measuring data of slot unit
        /// </summary>
        /// <param name="loggindata"> Logging data</param>
        /// <param name="setting"> Logging  data parameter</param>
        /// <returns> The return code shows the status of function.</returns>
        public int Add_Meas_MPMData_Slot(float[,] loggindata, STSDataStructForSlot setting)
        {
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);
            var tempData = new float[loggindata.GetLength(1)];
            for (var ch = 0; ch < loggindata.GetLength(0); ch++)
            {
                for (var i = 0; i < loggindata.GetLength(1); i++)
                {
                    tempData[i] = loggindata[ch, i];
                }

                // 4th argument is Range number , this data needs dummy.
                Rawdata.Add(setting.MPMNumber, setting.SlotNumber, ch + 1, setting.RangeNumber, setting.SOP, setting.SweepCount, tempData.ToArray());
            }
            return STSDLL.NO_ERR;
        }

        /// <summary>
        /// Adding reference data.  Trigger in and monitor in.
        /// </summary>
        /// <param name="triggerIndex">Trriger input data</param>
        /// <param name="monitorData">Monitor input data</param>
        /// <param name="setting">Measuing setting</param>
        /// <returns>The return code shows the status of function.</returns>
        public int Add_Ref_MonitorData(float[] triggerIndex, float[] monitorData, STSDataStruct setting)
        {
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);
            return MonitorRefdata.Add(setting.MPMNumber, setting.SweepCount, setting.SOP, triggerIndex.ToArray(), monitorData.ToArray());
        }

        /// <summary>
        /// Adding measuring data.  Trigger in and monitor in.
        /// </summary>
        /// <param name="triggerIndex">Trriger input data</param>
        /// <param name="monitorData">Monitor input data</param>
        /// <param name="setting">Measuing setting</param>
        /// <returns>The return code shows the status of function.</returns>
        public int Add_Meas_MonitorData(float[] triggerIndex, float[] monitorData, STSDataStruct setting)
        {
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);
            return MonitorRawdata.Add(setting.MPMNumber, setting.SweepCount, setting.SOP, triggerIndex.ToArray(), monitorData.ToArray());
        }

        /// <summary>
        /// Adding measuring data.  Trigger in and monitor in.
        /// </summary>
        /// <param name="triggerIndex">Trriger input data</param>
        /// <param name="monitorData">Monitor input data</param>
        /// <param name="setting">Measuing setting</param>
        /// <returns>The return code shows the status of function.</returns>
        public int Add_Meas_MonitorData(float[] triggerIndex, float[] monitorData, STSMonitorStruct setting)
        {
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);
            return MonitorRawdata.Add(setting.MPMNumber, setting.SweepCount, setting.SOP, triggerIndex.ToArray(), monitorData.ToArray());
        }

        /// <summary>
        /// Adding reference measuring data.  Power data and monitor in
        /// </summary>
        /// <param name="MPMData">1 sweep measuring data</param>
        /// <param name="monitorData">1 sweep monitor data</param>
        /// <param name="setting">Measuing setting</param>
        /// <returns>The return code shows the status of function.</returns>
        public int Add_Ref_Rawdata(float[] MPMData, float[] monitorData, STSDataStruct setting)
        {
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);

            // Clear all referecne data in channel unit
            Clear_Refdata(setting);

            // Power is stored as processed data with no trigger data; the monitor array is then
            // attached to the same stored item.
            var ret = Refdata.Add(setting.MPMNumber, setting.SlotNumber, setting.ChannelNumber, setting.RangeNumber, setting.SOP, setting.SweepCount, null, MPMData);
            if (ret != STSDLL.NO_ERR) return ret;
            RawItem data;
            // The item just added is fetched back so that its monitor data can be set in place.
            ret = Refdata.Get(setting.MPMNumber, setting.SlotNumber, setting.ChannelNumber, setting.RangeNumber, setting.SOP, out data);
            if (ret != STSDLL.NO_ERR) return ret;
            data.Monitors = monitorData;
            // Marking the monitor as processed records that these values did not come through the
            // trigger-and-monitor path.
            data.MonitorDataType = RawItem.RawItemDataType.Processed;
            return ret;
        }

        /// <summary>
        /// Adding reference measuring data.  Power data only
        /// </summary>
        /// <param name="MPMData">1 sweep measuring data</param>
        /// <param name="setting">Measuing setting</param>
        /// <returns>The return code shows the status of function.</returns>
        public int Add_Ref_Power_Rawdata(float[] MPMData, STSDataStruct setting)
        {
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);

            // Clear reference power data in channel unit
            Clear_Ref_Powerdata(setting);
            return Refdata.Add(setting.MPMNumber, setting.SlotNumber, setting.ChannelNumber, setting.RangeNumber, setting.SOP, setting.SweepCount, null, MPMData);
        }

        /// <summary>
        /// Adding measuring data.  Power data and monitor in
        /// </summary>
        /// <param name="powerData">1 sweep measuring data</param>
        /// <param name="monitorData">1 sweep monitor data</param>
        /// <returns>The return code shows the status of function.</returns>
        public int Add_Meas_Rawdata(float[] powerData, float[] monitorData)
        {
            // Clear all measing data
            Rawdata.Clear();
            MonitorRawdata.Clear();

            var ret = Rawdata.Add(0, 0, 1, 1, 0, 1, null, powerData);
            if (ret != STSDLL.NO_ERR) return ret;
            return MonitorRawdata.Add(0, 1, 0, null, null, monitorData);
        }

        /// <summary>
        /// Adding measuring data. Multi Rnage input
        /// </summary>
        /// <param name="powerData">Power data. Index of dimension 0 has range number. index of dimension 1 has power data.</param>
        /// <param name="monitorData">Monitor data. Index of dimension 0 has range number. index of dimension 1 has monitor power data.</param>
        /// <param name="ranges">this argumen has range number</param>
        /// <returns>The return code shows the status of function.</returns>
        public int Add_Meas_Rawdata_for_Merge(float[,] powerData, float[,] monitorData, int[] ranges)
        {
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);
            // Each range needs one row of power data and one row of monitor data; a row count
            // mismatch is rejected before anything is cleared.
            if (ranges.Length != powerData.GetLength(0) || ranges.Length != monitorData.GetLength(0)) return STSDLL.ERR_BAD_INPUT_PARAMETER;

            var tempMonitorData = new float[monitorData.GetLength(1)];
            var tempPowerData = new float[powerData.GetLength(1)];

            // Clear all measing data
            Rawdata.Clear();
            MonitorRawdata.Clear();

            for (int range = 0; range < ranges.Length; range++)
            {
                for (var i = 0; i < monitorData.GetLength(1); i++)
                {
                    tempMonitorData[i] = monitorData[range, i];
                }

                for (var i = 0; i < powerData.GetLength(1); i++)
                {
                    tempPowerData[i] = powerData[range, i];
                }

                // The loop index is passed as the sweep count, so each range row is stored as its
                // own sweep, keyed by its range number.
                Rawdata.Add(0, 0, 1, ranges[range], 0, range, null, tempPowerData.ToArray());
                // The monitor row uses the same loop index as its sweep count so it pairs with the
                // power row of that range.
                MonitorRawdata.Add(0, range, 0, null, null, tempMonitorData.ToArray());
            }
            return STSDLL.NO_ERR;
        }

        /// <summary>
        /// Clear referecne data in sweep unit.
        /// </summary>
        /// <param name="setting">measuinf condition</param>
        /// <returns>The return code shows the status of function.</returns>
        public int Clear_Refdata(STSDataStruct setting)
        {
            var ret = Clear_Ref_Monitordata(setting.MPMNumber, setting.SweepCount, setting.SOP);
            if (ret != STSDLL.NO_ERR) return ret;
            return Clear_Ref_MPMdata(setting.MPMNumber, setting.SlotNumber, setting.ChannelNumber, setting.RangeNumber, setting.SOP);
        }

        /// <summary> 
        /// Clear referecne power data in sweep unit. 
        /// </summary> 
        /// <param name="setting">measuinf condition</param> 
        /// <returns>The return code shows the status of function.</returns> 
        private int Clear_Ref_Powerdata(STSDataStruct setting)
        {
            return Clear_Ref_MPMdata(setting.MPMNumber, setting.SlotNumber, setting.ChannelNumber, setting.RangeNumber, setting.SOP);
        }

        /// <summary>
        /// Clear measuring data in sweep unit
        /// </summary>
        /// <param name="setting">measuring configuraiton</param>
        /// <returns>The return code shows the status of function.</returns> 
        public int Clear_Measdata(STSDataStruct setting)
        {
            var ret = Clear_Meas_Monitordata(setting.MPMNumber, setting.SweepCount, setting.SOP);
            if (ret != STSDLL.NO_ERR) return ret;
            return Clear_Meas_MPMdata(setting.MPMNumber, setting.SlotNumber, setting.ChannelNumber, setting.RangeNumber, setting.SOP);
        }

        /// <summary>
        /// Clear all referecne data
        /// </summary>
        /// <returns>The return code shows the status of function.</returns>
        public int Clear_Refdata()
        {
            Refdata.Clear();
            MonitorRefdata.Clear();
            return STSDLL.NO_ERR;
        }

        /// <summary> 
        /// Clear all measuring data 
        /// </summary> 
        /// <returns>The return code shows the status of function.</returns> 
        public int Clear_Measdata()
        {
            Rawdata.Clear();
            MonitorRawdata.Clear();
            return STSDLL.NO_ERR;
        }

        /// <summary>
        /// Clear reference monitor data
        /// </summary>
        /// <param name="devnumber">Device number</param>
        /// <param name="count">Sweep count</param>
        /// <param name="SOPnumber">SOP number</param>
        /// <returns>The return code shows the status of function.</returns>
        private int Clear_Ref_Monitordata(int devnumber, int count, int SOPnumber)
        {
            // Nothing to clear when there is no reference monitor data
            if (MonitorRefdata.Count == 0) return STSDLL.NO_ERR;
            return MonitorRefdata.Remove(devnumber, count, SOPnumber);
        }

        /// <summary>
        /// Clear measuring monitor data
        /// </summary>
        /// <param name="devnumber">Device number</param>
        /// <param name="count">Sweep count</param>
        /// <param name="SOPnumber">SOP number</param>
        /// <returns>The return code shows the status of function.</returns>
        private int Clear_Meas_Monitordata(int devnumber, int count, int SOPnumber)
        {
            return MonitorRawdata.Remove(devnumber, count, SOPnumber);
        }

        /// <summary>
        /// Clear reference MPM data
        /// </summary>
        /// <param name="device">Device number</param>
        /// <param name="slot">Slot number</param>
        /// <param name="ch">Channel number</param>
        /// <param name="rangenumber">Range number</param>
        /// <param name="SOPnumber">SOP number</param>
        /// <returns>The return code shows the status of function.</returns>
        private int Clear_Ref_MPMdata(int device, int slot, int ch, int rangenumber, int SOPnumber)
        {
            return Refdata.Remove(device, slot, ch, rangenumber, SOPnumber);
        }

        /// <summary>
        /// Clear measuring MPM data
        /// </summary>
        /// <param name="device">Device number</param>
        /// <param name="slot">Slot number</param>
        /// <param name="ch">Channel number</param>
        /// <param name="rangenumber">Range number</param>
        /// <param name="SOPnumber">SOP number</param>
        /// <returns>The return code shows the status of function.</returns>
        private int Clear_Meas_MPMdata(int device, int slot, int ch, int rangenumber, int SOPnumber)
        {
            return Rawdata.Remove(device, slot, ch, rangenumber, SOPnumber);
        }

        /// <summary>
        /// Make target wavelength table at certain range
        /// </summary>
        /// <param name="startwave">Starg wavelength</param>
        /// <param name="endwave">End wavelength</param>
        /// <param name="targetdatastep">Target wavelength</param>
        /// <returns>The return code shows the status of function.</returns>
        public int Make_Target_Wavelength_Table(double startwave, double endwave, double targetdatastep)
        {
            // A zero or negative step is rejected before the table is built.
            if (targetdatastep <= 0) return STSDLL.ERR_BAD_INPUT_PARAMETER;
            RescalingStepWavelenth = targetdatastep;
            try
            {
                TargetWavelengths = CommonMethods.Make_Wavelength_Table(startwave, endwave, targetdatastep);
            }
            catch
            {
                return STSDLL.ERR_BAD_INPUT_PARAMETER;
            }
            // A new target table makes any cached index invalid.
            targetIndexs = null;
            return STSDLL.NO_ERR;
        }

        /// <summary>
        /// Setting target wavelengt table at user specified
        /// </summary>
        /// <param name="targetdata">User specified wavelegth table</param>
        /// <returns> The return code shows the status of function.</returns>
        public int Set_Target_Wavelength_Table(double[] targetdata)
        {
            if (targetdata == null || targetdata.Length < 2) return STSDLL.ERR_BAD_INPUT_PARAMETER;
            // The step is taken from only the first two entries, and its sign is dropped, so a
            // descending table still gives a positive step.
            RescalingStepWavelenth = Math.Abs(targetdata[1] - targetdata[0]);
            TargetWavelengths = targetdata.ToArray();
            targetIndexs = null;
            return STSDLL.NO_ERR;
        }

        /// <summary>
        /// Make sweept wavelength table at certain range
        /// </summary>
        /// <param name="startwave">Starg wavelength</param>
        /// <param name="endwave">End wavelength</param>
        /// <param name="triggerstep">Trigger wavelength</param>
        /// <returns>The return code shows the status of function.</returns>
        public int Make_Sweep_Wavelength_Table(double startwave, double endwave, double triggerstep)
        {
            // These properties are set even when the step is rejected below.
            ActualStepWavelength = triggerstep;
            StartWavelength = startwave;
            StopWavelength = endwave;
            if (triggerstep <= 0) return STSDLL.ERR_BAD_INPUT_PARAMETER;
            try
            {
                SweepWavelengths = CommonMethods.Make_Wavelength_Table(startwave, endwave, triggerstep);
            }
            catch
            {
                return STSDLL.ERR_BAD_INPUT_PARAMETER;
            }
            targetIndexs = null;
            return STSDLL.NO_ERR;
        }

        /// <summary>
        /// Setting sweept wavelengt table at user specified
        /// </summary>
        /// <param name="wavedata">User specified wavelegth table</param>
        /// <returns>The return code shows the status of function.</returns>
        public int Set_Sweep_Wavelength_Table(double[] wavedata)
        {
            if (wavedata == null || wavedata.Length < 2) return STSDLL.ERR_BAD_INPUT_PARAMETER;
            StartWavelength = wavedata[0];
            StopWavelength = wavedata[wavedata.Length - 1];
            // The step comes from only the first two entries, made positive with Abs for
            // descending tables.
            ActualStepWavelength = Math.Abs(wavedata[1] - wavedata[0]);
            SweepWavelengths = wavedata.ToArray();
            targetIndexs = null;
            return STSDLL.NO_ERR;
        }

        /// <summary> 
        /// To read target wavelength table 
        /// </summary> 
        /// <returns>The return code shows the status of function.</returns> 
        public int Get_Target_Wavelength_Table(ref double[] wavelengths)
        {
            // The caller receives the table through CopyArray instead of a reference to the stored
            // array.
            CommonMethods.CopyArray(ref wavelengths, TargetWavelengths);
            return STSDLL.NO_ERR;
        }

        /// <summary>
        /// To make target index by target and swept wavelength data.
        ///  Target index is the wavelength change width from swept wavelength to target wavelength
        /// </summary>
        /// <returns>The return code shows the status of function.</returns> 
        protected int Make_Target_Index()
        {
            // The result is cached: once built, the index table is reused until a wavelength table
            // is replaced, since every table setter resets targetIndexs to null.
            if (targetIndexs != null) return STSDLL.NO_ERR;

            // At least two entries are needed in each table to define a direction and an interval.
            if (TargetWavelengths == null || TargetWavelengths.Length < 2 || SweepWavelengths == null || SweepWavelengths.Length < 2) return STSDLL.ERR_BAD_INPUT_PARAMETER;

            var startIndex = 0;
            var targetWaveTemp = TargetWavelengths[0];
            var nowWaveTemp = SweepWavelengths[0];
            var preWaveTemp = SweepWavelengths[0];
            var interval = 0.0;

            bool sweepUp;
            bool targetUp;

            // Direction is judged only from the first and last entries; equal ends count as
            // descending.
            if (SweepWavelengths[0] < SweepWavelengths[SweepWavelengths.Length - 1]) sweepUp = true;
            else sweepUp = false;

            if (TargetWavelengths[0] < TargetWavelengths[TargetWavelengths.Length - 1]) targetUp = true;
            else targetUp = false;

            // Opposite directions cannot be mapped by the forward-only search below, so they are
            // rejected.
            if (sweepUp != targetUp) return STSDLL.ERR_BAD_INPUT_PARAMETER;

            targetIndexs = new float[TargetWavelengths.Length];

            for (var targetCount = 0; targetCount < targetIndexs.Length; targetCount++)
            {
                if (targetUp)
                {
                    targetWaveTemp = TargetWavelengths[targetCount];
                    // The search resumes at the last matched sweep sample, so both tables must run
                    // in the same direction and be monotonic; targets beyond the last sweep sample
                    // keep the last sweep index found.
                    for (var sweepcount = startIndex; sweepcount < SweepWavelengths.Length; sweepcount++)
                    {
                        nowWaveTemp = SweepWavelengths[sweepcount];
                        if (nowWaveTemp >= targetWaveTemp)
                        {
                            startIndex = sweepcount;
                            break;
                        }
                        preWaveTemp = nowWaveTemp;
                    }
                    // Rounding to 5 decimals keeps floating-point noise in the sweep step from
                    // turning a zero interval into a tiny divisor.
                    interval = Math.Round(nowWaveTemp - preWaveTemp, 5);
                    // The first target and exact matches take the whole index; a zero interval
                    // would otherwise divide by zero.
                    if (nowWaveTemp == targetWaveTemp || interval == 0 || targetCount == 0)
                    {
                        targetIndexs[targetCount] = startIndex;
                    }
                    else
                    {
                        // Linear interpolation between the sample before and the one at
                        // startIndex. Example: sweep 1550.000, 1550.010, target 1550.004,
                        // startIndex 1 gives 0 + 0.004 / 0.010 = 0.4.
                        targetIndexs[targetCount] = (float)((startIndex - 1) + (targetWaveTemp - preWaveTemp) / interval);
                    }
                }
                else
                {
                    targetWaveTemp = TargetWavelengths[targetCount];
                    for (var sweepcount = startIndex; sweepcount < SweepWavelengths.Length; sweepcount++)
                    {
                        nowWaveTemp = SweepWavelengths[sweepcount];
                        if (nowWaveTemp <= targetWaveTemp)
                        {
                            startIndex = sweepcount;
                            break;
                        }
                        preWaveTemp = nowWaveTemp;
                    }
                    // Interval is taken as previous minus current so it stays positive on a
                    // descending sweep.
                    interval = Math.Round(preWaveTemp - nowWaveTemp, 5);
                    if (nowWaveTemp == targetWaveTemp || interval == 0 || targetCount == 0)
                    {
                        targetIndexs[targetCount] = startIndex;
                    }
                    else
                    {
                        // Descending mirror of the ascending interpolation: the fraction is
                        // measured from the previous, higher sweep sample downward.
                        targetIndexs[targetCount] = (float)((startIndex - 1) + (preWaveTemp - targetWaveTemp) / interval);
                    }
                }
            }
            return STSDLL.NO_ERR;
        }
    }
}
