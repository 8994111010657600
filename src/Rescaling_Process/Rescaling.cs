/*
 * Rescales the reference and measurement sweep data held by the base class. The mode stored by
 * Set_Rescaling_Setting picks a path, and Cal_RefData_Rescaling or Cal_MeasData_Rescaling then
 * copies sampling rate, averaging time and flags onto the data and monitor collections. They then
 * run offset, index mapping, monitor rescaling and power rescaling in that order, and a negative
 * step result ends the chain. For reference data a last step moves processed monitor arrays onto
 * the data items and clears MonitorRefdata, while measurement monitors stay in MonitorRawdata. The
 * Get_ methods read the processed arrays back by device, slot, channel, range, SOP and sweep keys.
 */
using Cybevel.STSProcess;
using System;
using System.Diagnostics;
using System.Linq;


namespace Cybevel.Rescaling_Process
{
    public abstract class Rescaling : ProcessingData
    {

        /// <summary>
        /// Set only by the two public dispatchers: false for Freerun_SPU, true for
        /// Freerun_Referencemodule and Freerun_TSLMonitor. When true, index and monitor lookups
        /// first try the item's own device in the monitor collection, and the non-TSL offset step
        /// also offsets the monitor collection. The protected pipelines read whatever the last
        /// dispatch left here, starting from false.
        /// </summary>
        private bool monitor_216flag = false;
        /// <summary>
        /// Is original Monitor?
        /// </summary>
        public bool IsOriginalMonitor { get; protected set; } = false;
        /// <summary>
        /// MPM Average time
        /// </summary>
        public double MPMAVG { get; protected set; } = 0.25;
        /// <summary>
        /// Daq Sampling Rate
        /// </summary>
        public double SamplingRate { get; protected set; } = 100000;
        /// <summary>
        /// Rescaling Mode.
        /// </summary>
        public RescalingMode RescalingMode { get; protected set; }
        /// <summary>
        /// Set Rescaling Setting.
        /// </summary>
        /// <param name="mode">Rescaling Mode</param>
        /// <returns>0</returns>
        public int Set_Rescaling_Setting(RescalingMode mode)
        {
            // Only the mode changes here; MPMAVG and IsOriginalMonitor keep the values from an
            // earlier call to the three-argument overload or their defaults.
            this.RescalingMode = mode;
            return 0;
        }
        /// <summary>
        /// Set Rescaling Setting.
        /// </summary>
        public int Set_Rescaling_Setting(RescalingMode mode, double avg, bool isOriginalMonitor)
        {
            // No range check is made on avg; it reaches Refdata and Rawdata unchanged on the next
            // rescaling call.
            this.RescalingMode = mode;
            this.MPMAVG = avg;
            this.IsOriginalMonitor = isOriginalMonitor;
            return 0;
        }
        /// <summary>
        /// Cal Reference Data Rescaling. (Only MPM data was having.)
        /// </summary>
        public int Cal_RefData_Rescaling()
        {
            // The flag is written before dispatching because the offset, index and monitor-copy
            // steps read it. Any mode outside the three handled cases returns -30 and leaves all
            // data untouched.
            switch (RescalingMode)
            {
                case RescalingMode.Freerun_SPU:

                    monitor_216flag = false;
                    return Cal_RefData_Freerun_DAQ_Rescaling();

                case RescalingMode.Freerun_Referencemodule:
                    monitor_216flag = true;
                    return Cal_RefData_Freerun_RefModule_Rescaling();

                case RescalingMode.Freerun_TSLMonitor:
                    monitor_216flag = true;
                    return Cal_RefData_Freerun_TSLMonitor_Rescaling();

                default: return -30;
            }
        }

        /// <summary>
        /// Cal Measurement Data Rescaling. 
        /// </summary>
        public int Cal_MeasData_Rescaling()
        {
            // Same mode mapping and flag values as the reference dispatcher, so both flows see the
            // same monitor lookup rule.
            switch (RescalingMode)
            {
                case RescalingMode.Freerun_SPU:
                    monitor_216flag = false;

                    return Cal_MeasData_Freerun_DAQ_Rescaling();

                case RescalingMode.Freerun_Referencemodule:
                    monitor_216flag = true;

                    return Cal_MeasData_Freerun_RefModule_Rescaling();

                case RescalingMode.Freerun_TSLMonitor:
                    monitor_216flag = true;
                    return Cal_MeasData_Freerun_TSLMonitor_Rescaling();

                default: return -30;
            }
        }

        #region RefData

        #region Calculation
        /// <summary>
        /// These wrappers translate a mode into the (isSmeMode, isRefModule) pair: Freerun DAQ
        /// passes (false, false).
        /// </summary>
        private int Cal_RefData_Freerun_DAQ_Rescaling()
        {
            return Cal_RefData_Rescaling(false, false);
        }

        private int Cal_MeasData_Freerun_DAQ_Rescaling()
        {
            return Cal_MeasData_Rescaling(false, false);
        }


        /// <summary>
        /// isSmeMode true makes the offset step use -0.25 instead of -0.5.
        /// </summary>
        private int Cal_RefData_SME_DAQ_Rescaling()
        {
            return Cal_RefData_Rescaling(true, false);
        }

        private int Cal_MeasData_SME_DAQ_Rescaling()
        {
            return Cal_MeasData_Rescaling(true, false);
        }

        /// <summary>
        /// isRefModule true sets MonitorUseMPM on both the data and the monitor collection.
        /// </summary>
        private int Cal_RefData_Freerun_RefModule_Rescaling()
        {
            return Cal_RefData_Rescaling(false, true);
        }

        private int Cal_MeasData_Freerun_RefModule_Rescaling()
        {
            return Cal_MeasData_Rescaling(false, true);
        }
        /// <summary>
        /// Routes to the TSLMonitor pipelines, which use their own offset and index methods.
        /// </summary>
        private int Cal_RefData_Freerun_TSLMonitor_Rescaling()
        {
            return Cal_RefData_Rescaling_TSLMonitor(false, true);
        }

        private int Cal_MeasData_Freerun_TSLMonitor_Rescaling()
        {
            return Cal_MeasData_Rescaling_TSLMonitor(false, true);
        }
        private int Cal_RefData_SME_RefModule_Rescaling()
        {
            return Cal_RefData_Rescaling(true, true);
        }

        private int Cal_MeasData_SME_RefModule_Rescaling()
        {
            return Cal_MeasData_Rescaling(true, true);
        }

        /// <summary>
        /// Settings are written before any step because the steps read them; for example
        /// Cal_Ref_MPMIndex_offset picks its offset from Refdata.SmeMode. A negative result stops
        /// the chain and is returned, while a zero or positive one lets the next step run.
        /// </summary>
        protected int Cal_RefData_Rescaling(bool isSmeMode, bool isRefModule)
        {
            Refdata.SmeMode = isSmeMode;

            Refdata.SamplingFrequency = this.SamplingRate;
            Refdata.AverageTime_ms = this.MPMAVG;
            Refdata.MonitorUseMPM = isRefModule;

            MonitorRefdata.MonitorUseMPM = isRefModule;
            MonitorRefdata.OriginalMonitor = this.IsOriginalMonitor;

            MonitorRefdata.SmeMode = isSmeMode;

            int result = Cal_Ref_MPMIndex_offset();
            if (result < 0) return result;

            result = Cal_Ref_Rescaling_Index();
            if (result < 0) return result;

            result = Rescaling_Ref_DAQ();
            if (result < 0) return result;

            result = Rescaling_Ref_MPM();
            if (result < 0) return result;

            // Runs last: it only copies monitor arrays whose index is already Processed, and it
            // clears MonitorRefdata afterwards, so no later step could use the monitor collection.
            result = Set_Ref_MonitorData();
            return result;
        }
        #endregion

        #region Measure 
        /// <summary>
        /// Unlike the reference pipeline, MonitorRawdata.SmeMode is not written, no monitor arrays
        /// are copied onto the data items, and the result of the power step is returned without a
        /// sign check.
        /// </summary>
        protected int Cal_MeasData_Rescaling(bool isSmeMode, bool isRefModule)
        {
            Rawdata.SmeMode = isSmeMode;
            Rawdata.SamplingFrequency = this.SamplingRate;
            Rawdata.AverageTime_ms = this.MPMAVG;
            Rawdata.MonitorUseMPM = isRefModule;

            MonitorRawdata.MonitorUseMPM = isRefModule;
            MonitorRawdata.OriginalMonitor = this.IsOriginalMonitor;

            int result = Cal_Meas_MPMIndex_offset();
            if (result < 0) return result;

            result = Cal_Meas_Rescaling_Index();
            if (result < 0) return result;


            result = Rescaling_Meas_DAQ();
            if (result < 0) return result;

            result = Rescaling_Meas_MPM();

            // Runs after the power step whether or not that step succeeded, and before its result
            // is returned.
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);

            return result;
        }
        #endregion
        /// <summary>
        /// Whatever the arguments, MonitorRefdata gets OriginalMonitor false and SmeMode true. Only
        /// Refdata is offset, index mapping uses the TSLMonitor methods, and the monitor rescale,
        /// power rescale and monitor copy steps are shared with the non-TSL path.
        /// </summary>
        protected int Cal_RefData_Rescaling_TSLMonitor(bool isSmeMode, bool isRefModule)
        {
            Refdata.SmeMode = isSmeMode;

            Refdata.SamplingFrequency = this.SamplingRate;
            Refdata.AverageTime_ms = this.MPMAVG;
            Refdata.MonitorUseMPM = isRefModule;

            MonitorRefdata.MonitorUseMPM = isRefModule;
            MonitorRefdata.OriginalMonitor = false;

            MonitorRefdata.SmeMode = true;

            int result = Cal_Ref_MPMIndex_offset_TSLMonitor();
            if (result < 0) return result;

            result = Cal_Ref_Rescaling_Index_TSLMonitor();
            if (result < 0) return result;

            result = Rescaling_Ref_DAQ();
            if (result < 0) return result;

            result = Rescaling_Ref_MPM();
            if (result < 0) return result;

            result = Set_Ref_MonitorData();
            return result;
        }
        /// <summary>
        /// Measurement counterpart of the TSLMonitor reference pipeline; it also forces
        /// OriginalMonitor false on MonitorRawdata and offsets only Rawdata.
        /// </summary>
        protected int Cal_MeasData_Rescaling_TSLMonitor(bool isSmeMode, bool isRefModule)
        {
            Rawdata.SmeMode = isSmeMode;
            Rawdata.SamplingFrequency = this.SamplingRate;
            Rawdata.AverageTime_ms = this.MPMAVG;
            Rawdata.MonitorUseMPM = isRefModule;

            MonitorRawdata.MonitorUseMPM = isRefModule;
            MonitorRawdata.OriginalMonitor = false;

            MonitorRefdata.SmeMode = true;

            int result = Cal_Meas_MPMIndex_offset_TSLMonitor();
            if (result < 0) return result;

            result = Cal_Meas_Rescaling_Index_TSLMonitor();
            if (result < 0) return result;


            result = Rescaling_Meas_DAQ();
            if (result < 0) return result;

            result = Rescaling_Meas_MPM();

            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);

            return result;
        }



        /// <summary>
        /// After Make_Target_Index succeeds, targetIndexs is handed to the monitor collection. Each
        /// reference item that has powers, is not NoData and is not yet index-Processed then
        /// receives the index array of its monitor entry. The first nonzero result breaks the loop
        /// and is returned; if no item qualifies, the Make_Target_Index result is returned.
        /// </summary>
        protected int Cal_Ref_Rescaling_Index()
        {
            int result = Make_Target_Index();
            if (result < 0) return result;

            // Counts items already given indices; its only use is to let the fallback key be
            // chosen once.
            int RawDataCount = 0;
            int SearchKey = 0;
            float[] indexs = null;
            MonitorRefdata.Set_Rescaling_Index(targetIndexs);
            foreach (RawItem rawObj in Refdata)
            {
                if (rawObj.Powers != null)
                {
                    if (rawObj.PowerDataType == RawItem.RawItemDataType.NoData) continue;
                    if (rawObj.IndexDataType == RawItem.RawItemDataType.Processed) continue;

                    // Example: with the flag set and monitor entries only for device 1, an item of
                    // device 1 uses key 1. A later item of device 2 finds no entry, and since
                    // RawDataCount is already 1 it keeps key 1. With the flag clear, the first
                    // item takes the first monitor entry's device and every later item reuses it.
                    if (monitor_216flag && MonitorRefdata.Exist_Data(rawObj.Device, rawObj.SweepCount, rawObj.SOP))
                    {
                        SearchKey = rawObj.Device;
                    }
                    else if (RawDataCount == 0)
                    {
                        // With no monitor entry the lookup below fails and returns its error.
                        SearchKey = MonitorRefdata.FirstOrDefault()?.Device ?? 0;
                    }


                    result = MonitorRefdata.Get_Rescaling_Index(SearchKey, rawObj.SweepCount, rawObj.SOP, out indexs);
                    // A break leaves the items after this one without indices and returns this
                    // code.
                    if (result != 0) break;

                    result = Refdata.Set_Rescaling_Index(rawObj.Device, rawObj.Slot, rawObj.Channel, rawObj.Range, rawObj.SOP, indexs);
                    if (result != 0) break;
                    RawDataCount++;
                }
            }
            return result;
        }

        /// <summary>
        /// Same item filter and key choice as the reference version, applied to Rawdata and
        /// MonitorRawdata.
        /// </summary>
        protected int Cal_Meas_Rescaling_Index()
        {

            int result = Make_Target_Index();
            if (result < 0) return result;

            MonitorRawdata.Set_Rescaling_Index(targetIndexs);
            float[] indexs = null;

            int SearchKey = 0;

            int RawDataCount = 0;
            foreach (RawItem rawObj in Rawdata)
            {
                if (rawObj.Powers != null)
                {
                    if (rawObj.PowerDataType == RawItem.RawItemDataType.NoData) continue;

                    if (rawObj.IndexDataType == RawItem.RawItemDataType.Processed) continue;

                    if (monitor_216flag && MonitorRawdata.Exist_Data(rawObj.Device, rawObj.SweepCount, rawObj.SOP))
                    {
                        SearchKey = rawObj.Device;
                    }
                    else if (RawDataCount == 0)
                    {
                        SearchKey = MonitorRawdata.FirstOrDefault()?.Device ?? 0;
                    }


                    result = MonitorRawdata.Get_Rescaling_Index(SearchKey, rawObj.SweepCount, rawObj.SOP, out indexs);
                    if (result != 0) break;
                    result = Rawdata.Set_Rescaling_Index(rawObj.Device, rawObj.Slot, rawObj.Channel, rawObj.Range, rawObj.SOP, indexs);
                    if (result != 0) break;
                    RawDataCount++;
                }
            }

            // Runs after the loop even when it ended on an error, before that error is returned.
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);

            return result;
        }

        /// <summary>
        /// Same loop as Cal_Ref_Rescaling_Index, but both the monitor lookup and the data update go
        /// through the TSLMonitor methods.
        /// </summary>
        protected int Cal_Ref_Rescaling_Index_TSLMonitor()
        {
            int result = Make_Target_Index();
            if (result < 0) return result;

            int RawDataCount = 0;
            int SearchKey = 0;
            float[] indexs = null;

            MonitorRefdata.Set_Rescaling_Index_TSLMonitor(targetIndexs);
            foreach (RawItem rawObj in Refdata)
            {
                if (rawObj.Powers != null)
                {
                    if (rawObj.PowerDataType == RawItem.RawItemDataType.NoData) continue;

                    if (rawObj.IndexDataType == RawItem.RawItemDataType.Processed) continue;

                    if (monitor_216flag && MonitorRefdata.Exist_Data(rawObj.Device, rawObj.SweepCount, rawObj.SOP))
                    {
                        SearchKey = rawObj.Device;
                    }
                    else if (RawDataCount == 0)
                    {
                        SearchKey = MonitorRefdata.FirstOrDefault()?.Device ?? 0;
                    }

                    result = MonitorRefdata.Get_Rescaling_Index_TSLMonitor(SearchKey, rawObj.SweepCount, rawObj.SOP, out indexs);
                    if (result != 0) break;

                    result = Refdata.Set_Rescaling_Index_TSLMonitor(rawObj.Device, rawObj.Slot, rawObj.Channel, rawObj.Range, rawObj.SOP, indexs);
                    if (result != 0) break;
                    RawDataCount++;
                }
            }
            return result;
        }

        /// <summary>
        /// Measurement form of the TSLMonitor index loop, ending with the same Memory_Zip call as
        /// the other measurement paths.
        /// </summary>
        protected int Cal_Meas_Rescaling_Index_TSLMonitor()
        {
            int result = Make_Target_Index();
            if (result < 0) return result;

            MonitorRawdata.Set_Rescaling_Index_TSLMonitor(targetIndexs);

            float[] indexs = null;
            int SearchKey = 0;
            int RawDataCount = 0;
            foreach (RawItem rawObj in Rawdata)
            {
                if (rawObj.Powers != null)
                {
                    if (rawObj.PowerDataType == RawItem.RawItemDataType.NoData) continue;

                    if (rawObj.IndexDataType == RawItem.RawItemDataType.Processed) continue;

                    if (monitor_216flag && MonitorRawdata.Exist_Data(rawObj.Device, rawObj.SweepCount, rawObj.SOP))
                    {
                        SearchKey = rawObj.Device;
                    }
                    else if (RawDataCount == 0)
                    {
                        SearchKey = MonitorRawdata.FirstOrDefault()?.Device ?? 0;
                    }

                    result = MonitorRawdata.Get_Rescaling_Index_TSLMonitor(SearchKey, rawObj.SweepCount, rawObj.SOP, out indexs);
                    if (result != 0) break;

                    result = Rawdata.Set_Rescaling_Index_TSLMonitor(rawObj.Device, rawObj.Slot, rawObj.Channel, rawObj.Range, rawObj.SOP, indexs);
                    if (result != 0) break;
                    RawDataCount++;
                }
            }
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);
            return result;
        }

        /// <summary>
        /// The offset is -0.25 in SME mode and -0.5 otherwise. Example: Freerun_Referencemodule has
        /// SmeMode false and the flag set, so -0.5 is applied to Refdata and then to
        /// MonitorRefdata. A nonzero result from the data collection returns before the monitor
        /// collection is touched.
        /// </summary>
        protected int Cal_Ref_MPMIndex_offset()
        {

            int result = 0;
            double offset = 0;

            if (Refdata.SmeMode)
                offset = -0.25;
            else
                offset = -0.5;

            result = Refdata.Cal_MPM_index_offset(offset);
            if (result != 0) return result;

            if (monitor_216flag)
            {
                result = MonitorRefdata.Cal_MPM_index_offset(offset);
            }

            return result;
        }

        /// <summary>
        /// Same offset rule as the reference version, applied to Rawdata and, when the flag is set,
        /// to MonitorRawdata.
        /// </summary>
        protected int Cal_Meas_MPMIndex_offset()
        {

            int result = 0;
            double offset = 0;

            if (Rawdata.SmeMode)
                offset = -0.25;
            else
                offset = -0.5;

            result = Rawdata.Cal_MPM_index_offset(offset);
            if (result != 0) return result;

            if (monitor_216flag)
            {
                result = MonitorRawdata.Cal_MPM_index_offset(offset);
            }
            return result;
        }

        /// <summary>
        /// The monitor collection is never offset here, even though the TSLMonitor mode sets the
        /// flag.
        /// </summary>
        protected int Cal_Ref_MPMIndex_offset_TSLMonitor()
        {

            int result = 0;
            double offset = 0;

            if (Refdata.SmeMode)
                offset = -0.25;
            else
                offset = -0.5;

            result = Refdata.Cal_MPM_index_offset(offset);

            return result;
        }

        protected int Cal_Meas_MPMIndex_offset_TSLMonitor()
        {

            int result = 0;
            double offset = 0;

            if (Rawdata.SmeMode)
                offset = -0.25;
            else
                offset = -0.5;

            result = Rawdata.Cal_MPM_index_offset(offset);

            return result;
        }

        /// <summary>
        /// The MPM steps rescale the power arrays of the data collection, while the DAQ steps
        /// rescale the monitor collection.
        /// </summary>
        protected int Rescaling_Ref_MPM()
        {
            return Refdata.Set_Rescaling_Powers();
        }

        protected int Rescaling_Ref_DAQ()
        {
            return MonitorRefdata.Set_Rescaling_Monitor();
        }


        protected int Rescaling_Meas_MPM()
        {
            return Rawdata.Set_Rescaling_Powers();
        }

        protected int Rescaling_Meas_DAQ()
        {
            return MonitorRawdata.Set_Rescaling_Monitor();
        }


        #endregion

        #region Get Data
        /// <summary>
        /// SweepCount in setting is ignored for this lookup. The powers are passed to CopyArray
        /// before the monitor checks, so a -1110 or -1111 from the monitor part can still leave
        /// rawData written. The monitor read here is the array Set_Ref_MonitorData placed on the
        /// item.
        /// </summary>
        public int Get_Ref_RawData(STSDataStruct setting, ref float[] rawData, ref float[] monitor)
        {
            RawItem rawObj = null;

            if (Refdata.Get(setting.MPMNumber, setting.SlotNumber, setting.ChannelNumber, setting.RangeNumber, setting.SOP, out rawObj) < 0)
                return -1110;

            if (rawObj == null)
                return -1110;

            if (rawObj.PowerDataType != RawItem.RawItemDataType.Processed)
                return -1111;

            CommonMethods.CopyArray(ref rawData, rawObj.Powers);




            if (rawObj.Monitors == null)
                return -1110;

            if (rawObj.MonitorDataType != RawItem.RawItemDataType.Processed)
                return -1111;


            CommonMethods.CopyArray(ref monitor, rawObj.Monitors);

            return 0;
        }

        /// <summary>
        /// Returns -1110 when no item matches and -1111 when its powers are not Processed.
        /// </summary>
        public int Get_Ref_Power_Rawdata(STSDataStruct setting, ref float[] powerdata)
        {
            RawItem rawObj = null;

            if (Refdata.Get(setting.MPMNumber, setting.SlotNumber, setting.ChannelNumber, setting.RangeNumber, setting.SOP, out rawObj) < 0)
                return -1110;

            if (rawObj == null)
                return -1110;

            if (rawObj.PowerDataType != RawItem.RawItemDataType.Processed)
                return -1111;

            CommonMethods.CopyArray(ref powerdata, rawObj.Powers);

            return 0;
        }

        /// <summary>
        /// A missing item or a missing monitor array both give -1110.
        /// </summary>
        public int Get_Ref_Monitor_Rawdata(STSDataStruct setting, ref float[] monitor)
        {
            RawItem rawObj = null;

            if (Refdata.Get(setting.MPMNumber, setting.SlotNumber, setting.ChannelNumber, setting.RangeNumber, setting.SOP, out rawObj) < 0)
                return -1110;

            if (rawObj == null || rawObj.Monitors == null)
                return -1110;

            if (rawObj.MonitorDataType != RawItem.RawItemDataType.Processed)
                return -1111;

            CommonMethods.CopyArray(ref monitor, rawObj.Monitors);
            return 0;
        }

        public int Get_Ref_Monitor_Rawdata_ArrayRefType(STSDataStruct setting, ref float[] monitor)
        {
            RawItem rawObj = null;

            if (Refdata.Get(setting.MPMNumber, setting.SlotNumber, setting.ChannelNumber, setting.RangeNumber, setting.SOP, out rawObj) < 0)
                return -1110;

            if (rawObj == null || rawObj.Monitors == null)
                return -1110;

            if (rawObj.MonitorDataType != RawItem.RawItemDataType.Processed)
                return -1111;

            // Unlike the other getters, which go through CopyArray, this hands out the item's own
            // array, so the caller's writes change the stored monitor data.
            monitor = rawObj.Monitors;
            return 0;
        }

        /// <summary>
        /// Powers come from Rawdata by device, slot, channel, range and SOP, while the monitor
        /// comes from MonitorRawdata by device, sweep and SOP. Both parts report -1113 for a failed
        /// lookup and -1114 for data that is not Processed.
        /// </summary>
        public int Get_Meas_RawData(STSDataStruct setting, ref float[] rawData, ref float[] monitor)
        {
            RawItem rawObj = null;
            int result = Rawdata.Get(setting.MPMNumber, setting.SlotNumber, setting.ChannelNumber, setting.RangeNumber, setting.SOP, out rawObj);

            if (result < 0 || rawObj == null)
                return -1113;

            if (rawObj.PowerDataType != RawItem.RawItemDataType.Processed)
                return -1114;

            CommonMethods.CopyArray(ref rawData, rawObj.Powers);
            RawItem rawObj2 = null;
            int SearchKey = 0;
            // If the requested MPM has no monitor entry, the first monitor item that Exist_Data
            // confirms supplies the device. Example: a request for MPM 3 with entries only for
            // device 1 reads device 1 with the requested sweep and SOP. If none is confirmed, the
            // key stays 0.
            if (!MonitorRawdata.Exist_Data(setting.MPMNumber, setting.SweepCount, setting.SOP))
            {
                foreach (var item in MonitorRawdata)
                {
                    if (MonitorRawdata.Exist_Data(item.Device, item.SweepCount, item.SOP))
                    {
                        SearchKey = item.Device;
                        break;
                    }
                }
                result = MonitorRawdata.Get(SearchKey, setting.SweepCount, setting.SOP, out rawObj2);
            }
            else
            {
                result = MonitorRawdata.Get(setting.MPMNumber, setting.SweepCount, setting.SOP, out rawObj2);
            }

            if (result != 0 || rawObj2 == null)
                return -1113;

            if (rawObj2.MonitorDataType != RawItem.RawItemDataType.Processed)
                return -1114;


            CommonMethods.CopyArray(ref monitor, rawObj2.Monitors);

            return 0;
        }

        public int Get_Meas_Power_Rawdata(STSDataStruct setting, ref float[] powerdata)
        {
            RawItem rawObj = null;

            if (Rawdata.Get(setting.MPMNumber, setting.SlotNumber, setting.ChannelNumber, setting.RangeNumber, setting.SOP, out rawObj) < 0)
                return -1113;

            if (rawObj == null)
                return -1113;

            if (rawObj.PowerDataType != RawItem.RawItemDataType.Processed)
                return -1114;

            CommonMethods.CopyArray(ref powerdata, rawObj.Powers);

            return 0;
        }

        /// <summary>
        /// Uses the same fallback device search as Get_Meas_RawData; SlotNumber and ChannelNumber
        /// of setting are not used.
        /// </summary>
        public int Get_Meas_Monitor_Rawdata(STSMonitorStruct setting, ref float[] monitor)
        {
            int result = 0;
            RawItem rawObj = null;
            int SearchKey = 0;
            if (!MonitorRawdata.Exist_Data(setting.MPMNumber, setting.SweepCount, setting.SOP))
            {
                foreach (var item in MonitorRawdata)
                {
                    if (MonitorRawdata.Exist_Data(item.Device, item.SweepCount, item.SOP))
                    {
                        SearchKey = item.Device;
                        break;
                    }
                }
                result = MonitorRawdata.Get(SearchKey, setting.SweepCount, setting.SOP, out rawObj);
            }
            else
            {
                result = MonitorRawdata.Get(setting.MPMNumber, setting.SweepCount, setting.SOP, out rawObj);
            }

            if (result != 0 || rawObj == null)
                return -1113;

            if (rawObj.MonitorDataType != RawItem.RawItemDataType.Processed)
                return -1114;


            CommonMethods.CopyArray(ref monitor, rawObj.Monitors);

            return 0;
        }


        #endregion

        #region Overwrite monitor data

        /// <summary>
        /// Attaches processed monitor arrays to reference items whose powers are Processed and
        /// whose monitor is not yet, choosing the monitor key by the same rule as the index loops.
        /// The array reference itself is assigned, so items that map to the same key share one
        /// array.
        /// </summary>
        protected int Set_Ref_MonitorData()
        {
            int result = 0;

            int RawDataCount = 0;
            int SearchKey = 0;

            foreach (RawItem rawObj in Refdata)
            {
                // すでにrescalingしたIndexは除外
                if (rawObj.Powers != null)
                {
                    if (rawObj.PowerDataType != RawItem.RawItemDataType.Processed) continue;
                    if (rawObj.MonitorDataType == RawItem.RawItemDataType.Processed) continue;

                    if (monitor_216flag && MonitorRefdata.Exist_Data(rawObj.Device, rawObj.SweepCount, rawObj.SOP))
                    {
                        SearchKey = rawObj.Device;
                    }
                    else if (RawDataCount == 0)
                    {
                        SearchKey = MonitorRefdata.FirstOrDefault()?.Device ?? 0;
                    }

                    RawItem obj = null;
                    result = Refdata.Get(rawObj.Device, rawObj.Slot, rawObj.Channel, rawObj.Range, rawObj.SOP, out obj);

                    // error
                    if (result != 0)
                        break;
                    RawItem objMonitor = null;

                    result = MonitorRefdata.Get(SearchKey, rawObj.SweepCount, rawObj.SOP, out objMonitor);

                    // error
                    if (result != 0)
                        break;

                    // A monitor entry without an array or with an index that is not Processed is
                    // skipped without counting, so while RawDataCount is 0 the next item
                    // recomputes the fallback key.
                    if (objMonitor.Monitors != null)
                    {
                        if (objMonitor.IndexDataType != RawItem.RawItemDataType.Processed) continue;
                        obj.Monitors = objMonitor.Monitors;
                        obj.MonitorDataType = RawItem.RawItemDataType.Processed;

                        RawDataCount++;
                    }
                }
            }

            // Runs after the loop even when it broke on an error, so monitor data is then found
            // only on Refdata items.
            MonitorRefdata.Clear();

            return result;
        }


        #endregion
    }
}
