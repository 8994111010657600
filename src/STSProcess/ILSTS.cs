/*
 * Computes IL curves point by point as measured power minus reference power, corrected by the
 * change in monitor reading: (measPower − refPower) − (measMonitor − refMonitor). Input comes from
 * the Rawdata, MonitorRawdata and Refdata collections of the Rescaling base, and every array used
 * must already be in the Processed state. The single-sweep Cal_IL writes straight into the
 * caller's array. Cal_IL(), Cal_IL_Merge and Cal_IL_Merge_for_2SOP clear and refill ilList, and
 * Get_IL_Data and Get_IL_Merge_Data only copy from it, so a calculation must run before a read.
 * The merge variants stitch the ranges of one channel together through Range_Threshold.MergeData
 * and store the result with Range -1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Cybevel.Rescaling_Process;

namespace Cybevel.STSProcess
{
    public class ILSTS : Rescaling
    {
        /// <summary>
        /// Holds the results of the last list-filling calculation. Each such method clears it
        /// first, so an early error return leaves only the items added before the failure.
        /// </summary>
        private readonly List<ILItem> ilList = new List<ILItem>();

        /// <summary>
        /// Calculate IL data for single sweep.
        /// </summary>
        /// <param name="ilData">il data set</param>
        /// <returns></returns>
        public int Cal_IL(ref float[] ilData)
        {
            // Fails before any lookup when no power sweeps are loaded.
            if (Rawdata.Count < 1)
            {
                return (int)ReturnValue.ERROR_SWEEPCOUNT_INVALID;
            }
            RawItem powerItem = null;
            // With more than one item, the item picked by Get with these fixed arguments is
            // preferred. If that gives null, the first item is used instead.
            if (Rawdata.Count > 1)
            {
                Rawdata.Get(1, 1, 1, -1, 1, out powerItem);
            }
            if (powerItem == null)
            {
                powerItem = Rawdata.FirstOrDefault();
            }
            // Power data must have been resampled into the Processed state. Original or NoData
            // arrays are rejected rather than computed.
            if (powerItem.PowerDataType != RawItem.RawItemDataType.Processed)
            {
                //power data need to be resampling
                return (int)ReturnValue.ERROR_POWER_DATA;
            }

            RawItem moniItem = null;
            if (MonitorRawdata.Count < 1)
            {
                return (int)ReturnValue.ERROR_SWEEPCOUNT_INVALID;
            }
            // The monitor item is chosen the same way as the power item: a Get lookup when several
            // exist, otherwise the first one.
            if (MonitorRawdata.Count > 1)
            {
                MonitorRawdata.Get(1, 1, 1, out moniItem);
            }
            if (moniItem == null)
            {
                moniItem = MonitorRawdata.FirstOrDefault();
            }
            if (moniItem.MonitorDataType != RawItem.RawItemDataType.Processed)
            {
                //monitor data need to be resampling
                return (int)ReturnValue.ERROR_MONITOR_DATA;
            }

            float[] _ilData = null;
            // The result goes into a local array first, so the caller's ilData is touched only on
            // success.
            int _re = Cal_IL(powerItem, moniItem, out _ilData);
            if (_re < 0)
            {
                return _re;
            }
            // CopyArray allocates ilData when it is null and resizes it when the length differs,
            // so callers may pass null or an array of any size.
            CommonMethods.CopyArray(ref ilData, _ilData);

            return _re;
        }

        /// <summary>
        /// Calculate IL data
        /// </summary>
        /// <returns></returns>
        public int Cal_IL()
        {
            // Clearing first means Get_IL_Data afterwards sees only this run's results.
            ilList.Clear();
            if (Rawdata.Count < 1)
            {
                return (int)ReturnValue.ERROR_SWEEPCOUNT_INVALID;
            }

            RawItem moniItem = null;
            int _re = 0;
            //calculate all the data in STSRawdata,Included the 0SOP data
            int MoniMPM = MonitorRawdata.Get_Monitor_MPM_number();
            foreach (RawItem item in Rawdata)
            {
                // Each item is checked inside the loop, so a bad item part-way through returns
                // with ilList holding only the earlier items.
                if (item.PowerDataType != RawItem.RawItemDataType.Processed)
                {
                    //power data need to be resampling
                    return (int)ReturnValue.ERROR_POWER_DATA;
                }

                // The monitor is matched by device, sweep count and SOP. On a nonzero status or a
                // null result, the lookup is retried with the monitor device number.
                _re = MonitorRawdata.Get(item.Device, item.SweepCount, item.SOP, out moniItem);
                if (_re != 0 || moniItem == null)
                {
                    _re = MonitorRawdata.Get(MoniMPM, item.SweepCount, item.SOP, out moniItem);
                }
                if (_re != 0 || moniItem == null)
                {
                    return (int)ReturnValue.ERROR_SWEEPCOUNT_INVALID;
                }
                if (moniItem.MonitorDataType != RawItem.RawItemDataType.Processed)
                {
                    //monitor data need to be resampling
                    return (int)ReturnValue.ERROR_MONITOR_DATA;
                }

                float[] _il;
                _re = Cal_IL(item, moniItem, out _il);
                if (_re < 0)
                {
                    return _re;
                }
                // The item keeps its own Range, so Get_IL_Data finds it by the exact range number
                // and not by -1.
                ilList.Add(new ILItem()
                {
                    Device = item.Device,
                    Slot = item.Slot,
                    Channel = item.Channel,
                    Range = item.Range,
                    SOP = item.SOP,
                    ILData = _il,
                });
            }
            // Returns the status of the last computed item. If Rawdata held items, that status was
            // not negative.
            return _re;
        }

        /// <param name="rawItem"></param>
        /// <param name="ilData"></param>
        /// <returns></returns>
        private int Cal_IL(RawItem rawItem, RawItem moniItem, out float[] ilData)
        {
            // ilData stays null on every error path below.
            ilData = null;
            //get the reference data
            RawItem refItem = null;
            // The reference must match all five keys, the range included. A negative status and a
            // null item are both treated as not found.
            if (Refdata.Get(rawItem.Device, rawItem.Slot, rawItem.Channel, rawItem.Range, rawItem.SOP, out refItem) < 0 || refItem == null)
            {
                return (int)ReturnValue.ERROR_REFERENCEDATA_NOTFOUND;
            }
            if (refItem.PowerDataType != RawItem.RawItemDataType.Processed)
            {
                return (int)ReturnValue.ERROR_ILCALCUATION_REFPOWER_NOTRANSFORM;
            }
            // A length mismatch here means the reference and the measurement were sampled
            // differently, so the point-by-point subtraction would misalign.
            if (refItem.Powers.Length != rawItem.Powers.Length)
            {
                //the power array length mismatch between measure and reference
                //may caused by using wrong reference data
                return (int)ReturnValue.ERROR_ILCALCUATION_MISMATCH_REF;
            }

            if (refItem == null || refItem.Monitors == null)
            {
                return (int)ReturnValue.ERROR_REFERENCEDATA_NOTFOUND;
            }
            if (refItem.MonitorDataType != RawItem.RawItemDataType.Processed)
            {
                return (int)ReturnValue.ERROR_ILCALCUATION_REFMONI_NOTRANSFORM;
            }
            // Together with the earlier check, this makes all four arrays the same length:
            // measured and reference powers, measured and reference monitors.
            if (refItem.Monitors.Length != moniItem.Monitors.Length || refItem.Powers.Length != refItem.Monitors.Length)
            {
                //the power array length mismatch between measure and reference
                //may caused by using wrong reference data
                return (int)ReturnValue.ERROR_ILCALCUATION_MISMATCH_REF;
            }

            // All checks passed, so the four arrays can be combined index by index.
            ilData = Cal_IL(rawItem.Powers, moniItem.Monitors, refItem.Powers, refItem.Monitors);
            return (int)ReturnValue.NORMAL;
        }



        /// <summary>
        /// The output length comes from refPower, so the other three arrays must be at least as
        /// long. For example, measPower −20.5, refPower −3.0, measMonitor −1.2 and refMonitor −1.0
        /// give (−17.5) − (−0.2) = −17.3.
        /// </summary>
        private float[] Cal_IL(float[] measPower, float[] measMonitor, float[] refPower, float[] refMonitor)
        {
            // Memory_Zip acts only in a 32-bit process. There it pumps messages, trims the working
            // set and forces a collection; in a 64-bit process it does nothing.
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);
            float[] ilData = new float[refPower.Length];
            for (int i = 0; i < ilData.Length; i++)
            {
                // Rounding to five decimals keeps results consistent with the five-decimal
                // rounding used elsewhere in this code.
                ilData[i] = (float)Math.Round(measPower[i] - refPower[i] - (measMonitor[i] - refMonitor[i]), 5);
            }
            return ilData;
        }




        /// <summary>
        /// Calculate IL data of the merge data
        /// </summary>
        /// <param name="measPower">two dimension matrix of power data at different range and wavelength</param>
        /// <param name="measMonitor">two dimension matrix of monitor data at different range and wavelength</param>
        /// <param name="refPower">reference power data array</param>
        /// <param name="refMonitor">reference monitor data array</param>
        /// <returns></returns>
        private int Cal_IL_Merge(float[,] measPower, float[,] measMonitor, float[] refPower, float[] refMonitor, int[] ranges, Module_Type type, ref float[] ilData)
        {
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);
            // Shape rules: each matrix has one row per entry in ranges, both matrices have the
            // same column count, and that count equals the length of both reference arrays.
            if (ranges.Length != measPower.GetLength(0) ||
                ranges.Length != measMonitor.GetLength(0) ||
                measPower.GetLength(1) != measMonitor.GetLength(1) ||
                refPower.Length != refMonitor.Length ||
                measPower.GetLength(1) != refPower.Length
                )
            {
                return (int)ReturnValue.ERROR_FUNCTION_VALUE;
            }
            Dictionary<int, float[,]> rawData = new Dictionary<int, float[,]>();
            float[,] _rangeData;
            for (int i = 0; i < ranges.Length; i++)
            {
                // Each range becomes a 2×N block, with row 0 for monitor and row 1 for power,
                // keyed by range number. This is the layout MergeData reads. A repeated range
                // value overwrites the earlier block.
                _rangeData = new float[2, refMonitor.Length];
                for (int j = 0; j < refMonitor.Length; j++)
                {
                    _rangeData[0, j] = measMonitor[i, j];
                    _rangeData[1, j] = measPower[i, j];
                }
                rawData[ranges[i]] = _rangeData;
            }

            Range_Threshold rt = new Range_Threshold(type);
            float[] mergedMoni = null;
            float[] mergedPower = null;
            // MergeData sorts the ranges in ascending order and seeds the result from the lowest
            // one. Each higher range then replaces every point whose merged power is below that
            // range's upper threshold. The merged monitor comes only from the lowest range. An
            // unknown range number makes it fail.
            if (rt.MergeData(rawData, out mergedMoni, out mergedPower) < 0)
            {
                return (int)ReturnValue.ERROR;
            }
            float[] _ilData = Cal_IL(mergedPower, mergedMoni, refPower, refMonitor);
            CommonMethods.CopyArray(ref ilData, _ilData);
            return (int)ReturnValue.NORMAL;
        }

        /// <summary>
        /// Produces one merged curve per device, slot, channel and SOP group, combining all the
        /// ranges measured for that group.
        /// </summary>
        public int Cal_IL_Merge(Module_Type type)
        {
            ilList.Clear();
            if (Rawdata.Count < 1)
            {
                return (int)ReturnValue.ERROR_SWEEPCOUNT_INVALID;
            }

            //create a list of every item group with SlotNumber,MPMnumber,ChannelNumber but different range number
            //for each itme in the list,find all the item with STSMPMnumber and STSSlotnumber and STSchannelnumber items in Rawdata
            List<STSDataStruct> analysisCon = new List<STSDataStruct>();
            // Collects the distinct device, slot, channel and SOP combinations. Range is left out,
            // so every range of one channel falls into one group.
            STSDataStruct _data = new STSDataStruct();
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);
            //find all the same condition in Rawdata and check sweepcount
            foreach (RawItem item in Rawdata)
            {
                _data.MPMNumber = item.Device;
                _data.SlotNumber = item.Slot;
                _data.ChannelNumber = item.Channel;
                _data.SOP = item.SOP;
                if (!analysisCon.Contains(_data))
                {
                    analysisCon.Add(_data);
                }
            }
            int _re = 0;
            RawItem _moniData_Temp = null;
            Range_Threshold rt = new Range_Threshold(type);
            foreach (STSDataStruct item in analysisCon)
            {
                // Gathers every Rawdata item of the current group, keyed by range. A second item
                // with the same range overwrites the first.
                Dictionary<int, float[,]> _moniPower = new Dictionary<int, float[,]>();
                int _MoniMPM = MonitorRawdata.Get_Monitor_MPM_number();
                foreach (RawItem _item in Rawdata)
                {
                    if (item.MPMNumber == _item.Device && item.SlotNumber == _item.Slot && item.ChannelNumber == _item.Channel && item.SOP == _item.SOP)
                    {
                        if (_item.PowerDataType != RawItem.RawItemDataType.Processed)
                        {
                            //power data need to be resampling
                            return (int)ReturnValue.ERROR_POWER_DATA;
                        }

                        // Same monitor lookup with fallback as in Cal_IL(), but a miss here
                        // returns ERROR_FUNCTION_VALUE.
                        _re = MonitorRawdata.Get(_item.Device, _item.SweepCount, _item.SOP, out _moniData_Temp);
                        if (_re != 0 || _moniData_Temp == null)
                        {
                            _re = MonitorRawdata.Get(_MoniMPM, _item.SweepCount, _item.SOP, out _moniData_Temp);
                        }
                        if (_re != 0 || _moniData_Temp == null)
                        {
                            return (int)ReturnValue.ERROR_FUNCTION_VALUE;
                        }
                        if (_moniData_Temp.MonitorDataType != RawItem.RawItemDataType.Processed)
                        {
                            //monitor data need to be resampling
                            return (int)ReturnValue.ERROR_MONITOR_DATA;
                        }
                        // The column count comes from the monitor array, and power is read at the
                        // same index, so the power array must be at least as long.
                        float[,] _rangeData = new float[2, _moniData_Temp.Monitors.Length];
                        for (int i = 0; i < _moniData_Temp.Monitors.Length; i++)
                        {
                            _rangeData[0, i] = _moniData_Temp.Monitors[i];
                            _rangeData[1, i] = _item.Powers[i];
                        }
                        _moniPower[_item.Range] = _rangeData;
                    }
                }

                float[] mergedMoni = null;
                float[] mergedPower = null;
                // Range thresholds depend on the Module_Type given to rt. For MPM_211, range 2
                // replaces merged points below 0 and range 3 replaces points below −10.
                if (rt.MergeData(_moniPower, out mergedMoni, out mergedPower) < 0)
                {
                    return (int)ReturnValue.ERROR;
                }

                //get the reference data
                RawItem _ref = null;
                // The reference is looked up with range argument -1, the same value that merged
                // results carry in their Range field.
                if (Refdata.Get(item.MPMNumber, item.SlotNumber, item.ChannelNumber, -1, item.SOP, out _ref) < 0 || _ref == null)
                {
                    return (int)ReturnValue.ERROR_REFERENCEDATA_NOTFOUND;
                }
                if (_ref.PowerDataType != RawItem.RawItemDataType.Processed)
                {
                    return (int)ReturnValue.ERROR_ILCALCUATION_REFPOWER_NOTRANSFORM;
                }
                if (_ref == null || _ref.Monitors == null)
                {
                    return (int)ReturnValue.ERROR_REFERENCEDATA_NOTFOUND;
                }
                if (_ref.MonitorDataType != RawItem.RawItemDataType.Processed)
                {
                    return (int)ReturnValue.ERROR_ILCALCUATION_REFMONI_NOTRANSFORM;
                }
                // The merged arrays take their length from the lowest range's block, so the
                // reference must match that length.
                if (_ref.Monitors.Length != mergedMoni.Length || _ref.Powers.Length != mergedPower.Length || _ref.Powers.Length != _ref.Monitors.Length)
                {
                    //the power array length mismatch between measure and reference
                    //may caused by using wrong reference data
                    return (int)ReturnValue.ERROR_ILCALCUATION_MISMATCH_REF;
                }

                float[] _il = Cal_IL(mergedPower, mergedMoni, _ref.Powers, _ref.Monitors);
                // Range -1 marks a merged result. Get_IL_Merge_Data searches only for this value.
                ilList.Add(new ILItem()
                {
                    Device = item.MPMNumber,
                    Slot = item.SlotNumber,
                    Channel = item.ChannelNumber,
                    Range = -1,
                    SOP = item.SOP,
                    ILData = _il,
                });

            }
            return _re;
        }

        /// <summary>
        /// After calculating for each STS item, ILSTS contains a data list(use for GUI analysis).
        /// The list contains all the STS without the range, which means they can be mearged from multi range.
        /// We use this method to get each STS item from the list.
        /// </summary>
        /// <param name="ilData"></param>
        /// <param name="setting"></param>
        /// <returns></returns>
        public int Get_IL_Data(ref float[] ilData, STSDataStruct setting)
        {
            // All five keys must match. After a merge run, only a RangeNumber of -1 finds
            // anything. When nothing matches, ilData is left unchanged and ERROR is returned.
            var _ilItem = ilList.FirstOrDefault(q =>
                            q.Device == setting.MPMNumber
                            && q.Slot == setting.SlotNumber
                            && q.Channel == setting.ChannelNumber
                            && q.Range == setting.RangeNumber
                            && q.SOP == setting.SOP);
            if (_ilItem == null)
            {
                return (int)ReturnValue.ERROR;
            }
            CommonMethods.CopyArray(ref ilData, _ilItem.ILData);
            return (int)ReturnValue.NORMAL;
        }

        /// <summary>
        /// Calculate IL data of the merge data
        /// </summary>
        /// <param name="type">type of MPM</param>
        /// <returns></returns>
        public int Cal_IL_Merge_for_2SOP(Module_Type type)
        {
            // Works like Cal_IL_Merge, except that groups with SOP above 1 borrow the higher-range
            // blocks measured at SOP 0.
            ilList.Clear();
            if (Rawdata.Count < 1)
            {
                return (int)ReturnValue.ERROR_SWEEPCOUNT_INVALID;
            }

            //create a list of every item group with SlotNumber,MPMnumber,ChannelNumber but different range number
            //for each itme in the list,find all the item with STSMPMnumber and STSSlotnumber and STSchannelnumber items in Rawdata
            List<STSDataStruct> analysisCon = new List<STSDataStruct>();
            STSDataStruct _data = new STSDataStruct();
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);
            //find all the same condition in Rawdata and check sweepcount
            foreach (RawItem item in Rawdata)
            {
                _data.MPMNumber = item.Device;
                _data.SlotNumber = item.Slot;
                _data.ChannelNumber = item.Channel;
                _data.SOP = item.SOP;
                if (!analysisCon.Contains(_data))
                {
                    analysisCon.Add(_data);
                }
            }

            // Groups are ordered by device, slot and channel. LINQ's OrderBy is stable, so the SOP
            // groups of one channel keep the order in which they first appear in Rawdata. The
            // carry-over below relies on that order.
            analysisCon = analysisCon.OrderBy(e => e.MPMNumber).ThenBy(e => e.SlotNumber).ThenBy(e => e.ChannelNumber).ThenBy(e => e.RangeNumber).ToList();
            int _re = 0;
            RawItem _moniData_Temp = null;
            Range_Threshold rt = new Range_Threshold(type);
            
            // Carries range blocks from an SOP 0 group to later groups. It is never reset between
            // channels, so it holds the blocks of the most recently processed SOP 0 group.
            Dictionary<int, float[,]> _range_for_0SOP = new Dictionary<int, float[,]>();
            
            foreach (STSDataStruct item in analysisCon)
            {
                Dictionary<int, float[,]> _moniPower = new Dictionary<int, float[,]>();
                int _MoniMPM = MonitorRawdata.Get_Monitor_MPM_number();

                
                foreach (RawItem _item in Rawdata)
                {
                    if (item.MPMNumber == _item.Device && item.SlotNumber == _item.Slot && item.ChannelNumber == _item.Channel && item.SOP == _item.SOP)
                    {
                        if (_item.PowerDataType != RawItem.RawItemDataType.Processed)
                        {
                            //power data need to be resampling
                            return (int)ReturnValue.ERROR_POWER_DATA;
                        }

                        _re = MonitorRawdata.Get(_item.Device, _item.SweepCount, _item.SOP, out _moniData_Temp);
                        if (_re != 0 || _moniData_Temp == null)
                        {
                            _re = MonitorRawdata.Get(_MoniMPM, _item.SweepCount, _item.SOP, out _moniData_Temp);
                        }
                        if (_re != 0 || _moniData_Temp == null)
                        {
                            return (int)ReturnValue.ERROR_FUNCTION_VALUE;
                        }
                        if (_moniData_Temp.MonitorDataType != RawItem.RawItemDataType.Processed)
                        {
                            //monitor data need to be resampling
                            return (int)ReturnValue.ERROR_MONITOR_DATA;
                        }
                        float[,] _rangeData = new float[2, _moniData_Temp.Monitors.Length];
                        for (int i = 0; i < _moniData_Temp.Monitors.Length; i++)
                        {
                            _rangeData[0, i] = _moniData_Temp.Monitors[i];
                            _rangeData[1, i] = _item.Powers[i];
                        }
                        _moniPower[_item.Range] = _rangeData;
                    }
                }

                // At SOP 0, every range except range 1 is saved for reuse. The SOP 0 group itself
                // is merged from all of its own ranges.
                if (item.SOP == 0)
                {
                    //keep every range except Range 1
                    foreach (var keyValue in _moniPower.Where(e => e.Key != 1))
                    {
                        _range_for_0SOP[keyValue.Key] = keyValue.Value;
                    }
                }
                else if (item.SOP > 1)
                {
                    foreach(var keyValue in _range_for_0SOP)
                    {
                        _moniPower[keyValue.Key] = keyValue.Value;
                    }
                }

                float[] mergedMoni = null;
                float[] mergedPower = null;
                // The result depends on the SOP 0 group being processed before this group.
                // Otherwise the carry-over is empty or comes from another channel.
                if (rt.MergeData(_moniPower, out mergedMoni, out mergedPower) < 0)
                {
                    return (int)ReturnValue.ERROR;
                }

                //get the reference data
                RawItem _ref = null;
                // Each SOP gets its own reference, even when its higher ranges came from the SOP 0
                // sweep.
                if (Refdata.Get(item.MPMNumber, item.SlotNumber, item.ChannelNumber, -1, item.SOP, out _ref) < 0 || _ref == null)
                {
                    return (int)ReturnValue.ERROR_REFERENCEDATA_NOTFOUND;
                }
                if (_ref.PowerDataType != RawItem.RawItemDataType.Processed)
                {
                    return (int)ReturnValue.ERROR_ILCALCUATION_REFPOWER_NOTRANSFORM;
                }
                if (_ref == null || _ref.Monitors == null)
                {
                    return (int)ReturnValue.ERROR_REFERENCEDATA_NOTFOUND;
                }
                if (_ref.MonitorDataType != RawItem.RawItemDataType.Processed)
                {
                    return (int)ReturnValue.ERROR_ILCALCUATION_REFMONI_NOTRANSFORM;
                }
                if (_ref.Monitors.Length != mergedMoni.Length || _ref.Powers.Length != mergedPower.Length || _ref.Powers.Length != _ref.Monitors.Length)
                {
                    //the power array length mismatch between measure and reference
                    //may caused by using wrong reference data
                    return (int)ReturnValue.ERROR_ILCALCUATION_MISMATCH_REF;
                }

                float[] _il = Cal_IL(mergedPower, mergedMoni, _ref.Powers, _ref.Monitors);
                ilList.Add(new ILItem()
                {
                    Device = item.MPMNumber,
                    Slot = item.SlotNumber,
                    Channel = item.ChannelNumber,
                    Range = -1,
                    SOP = item.SOP,
                    ILData = _il,
                });
            }
            return _re;
        }

        /// <summary>
        /// Reads only merged results, since Range is fixed at -1. The device, slot, channel and SOP
        /// must match exactly. On a miss it returns ERROR and leaves ilData untouched.
        /// </summary>
        public int Get_IL_Merge_Data(ref float[] ilData, STSDataStructForMerge setting)
        {
            var _ilItem = ilList.FirstOrDefault(q =>
                            q.Device == setting.MPMNumber
                            && q.Slot == setting.SlotNumber
                            && q.Channel == setting.ChannelNumber
                            && q.Range == -1
                            && q.SOP == setting.SOP);
            if (_ilItem == null)
            {
                return (int)ReturnValue.ERROR;
            }
            CommonMethods.CopyArray(ref ilData, _ilItem.ILData);
            return (int)ReturnValue.NORMAL;
        }
    }
}
