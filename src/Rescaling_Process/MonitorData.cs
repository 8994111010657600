using Cybevel.STSProcess;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Cybevel.Rescaling_Process
{
    /// <summary>
    /// モニタイデータ
    /// </summary>
    public class MonitorData : List<RawItem>
    {
        /// <summary>
        /// SMEモード
        /// </summary>
        public bool SmeMode { get; internal set; } = false;

        /// <summary>
        /// オリジナルモニター
        /// </summary>
        public bool OriginalMonitor { get; internal set; } = false;

        /// <summary>
        /// モニタでMPM使用
        /// </summary>
        public bool MonitorUseMPM { get; internal set; } = false;

        #region Sets And Gets

        /// <summary>
        /// データ追加
        /// </summary>
        /// <param name="device">No</param>
        /// <param name="count">スイープ回数</param>
        /// <param name="sop">SOP</param>
        /// <param name="triggers">トリガ配列</param>
        /// <param name="monitors">モニタデータ配列</param>
        /// <param name="rescaledMonitors">リスケール後モニタ配列</param>
        /// <returns>0</returns>
        internal int Add(int device, int count, int sop, float[] triggers, float[] monitors, float[] rescaledMonitors = null)
        {
            // Monitor entries are keyed by device, sweep count and SOP only; Range is always -1,
            // so lookups elsewhere must also match Range == -1.
            // デバイスで抽出
            RawItem temp = this.FirstOrDefault(q => q.Device == device && q.SweepCount == count && q.SOP == sop && q.Range == -1);

            // Calling Add again with the same device, count and SOP reuses the existing entry
            // rather than adding a duplicate, so null arrays leave earlier data in place.
            if (temp == null)
            {
                temp = new RawItem()
                {
                    Device = device,
                    Slot = 0,
                    Channel = 1,
                    Range = -1,
                    SOP = sop,
                    SweepCount = count,
                };

                // コレクションに追加
                this.Add(temp);
            }

            // 生データがあるときは、そのまま上書き
            if (triggers != null)
            {
                // Fresh trigger indices reset the index state to Original, so Set_Rescaling_Index
                // will process this entry again.
                temp.IndexDataType = RawItem.RawItemDataType.Original;
                temp.TriggerIndexs = triggers;
            }

            // 生データがあるときは、そのまま上書き
            if (monitors != null)
            {
                temp.MonitorDataType = RawItem.RawItemDataType.Original;
                temp.Monitors = monitors;
            }

            // データ変更があるときは、そのまま上書き
            if (rescaledMonitors != null)
            {
                // Rescaled monitors are applied after raw monitors, so when both are passed the
                // rescaled array wins and the entry is marked Processed.
                temp.MonitorDataType = RawItem.RawItemDataType.Processed;
                temp.Monitors = rescaledMonitors;
            }

            // Powers are cleared on every call, whatever was passed, because this collection holds
            // monitor data only.
            temp.PowerDataType = RawItem.RawItemDataType.NoData;
            temp.Powers = null;

            return 0;
        }

        /// <summary>
        /// データ取得
        /// </summary>
        /// <param name="device">No</param>
        /// <param name="count">スイープ回数</param>
        /// <param name="sop">SOP</param>
        /// <param name="rawItem">生データ</param>
        /// <returns>0/-1</returns>
        internal int Get(int device, int count, int sop, out RawItem rawItem)
        {
            // すべて
            if (count == -1)
            {
                // コレクション取得
                rawItem = this.FirstOrDefault(q => q.Device == device && q.SOP == sop && q.Range == -1);

            }
            // スイープ回数指定
            else
            {
                // コレクション取得
                rawItem = this.FirstOrDefault(q => q.Device == device && q.SOP == sop && q.Range == -1 && q.SweepCount == count);
            }

            //　リターン
            if (rawItem == null)
            {
                // A count of -1 matches the first entry for the device and SOP of any sweep count;
                // with several sweeps stored, only the earliest added is returned.
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// データ削除
        /// </summary>
        /// <param name="device">No</param>
        /// <param name="count">スイープ回数(-1 : すべて)</param>
        /// <param name="sop">SOP</param>
        /// <returns>0/-1</returns>
        internal int Remove(int device, int count, int sop)
        {
            // 条件付出力 監視用サイクルターン
            if (this.FirstOrDefault(q => q.Device == device && q.SOP == sop && q.Range == -1 && q.SweepCount == count) == null)
            {
                // Unlike Remove in RawData, a count of -1 is not treated as a wildcard here; it
                // matches only entries stored with sweep count -1.
                return -30;
            }

            // 条件付削除
            this.RemoveAll(q => q.Device == device && q.SOP == sop && q.Range == -1 && q.SweepCount == count);

            return 0;
        }

        /* Following param relate with each other.
         * SmeMode :    If this mode is True,then use (Cybevel.STSProcess.RawItem.)Powers and Monitors variables as STS scan data.
         *              On the other hand,if this mode is False,then use (Cybevel.STSProcess.RawItem.)RawPowers and RawMonitors variables as STS scan data.
         * MonitorUseMPM :  If this mode is True,then do not have a Monitors(Power meter's monitor PD data,not 3rd tls's monitor PD data) variable.
         *              On the other hand,if this mode is false,then use (Cybevel.STSProcess.RawItem.)Monitors variables as Power meter's monitor PD data.
         * OriginalMonitor :    For PSM00100,this param is True;For 8164090 and 8165090,this Param is both False and use 3rd TLS as power meter's monitor.
         */

        /// <summary>
        /// モニタインデックスセット
        /// </summary>
        /// <param name="targetIndex">目標データ</param>
        /// <returns>0/-30</returns>
        internal int Set_Rescaling_Index(float[] targetIndex)
        {
            // Only entries whose indices are still Original are touched, so calling this twice
            // leaves already processed entries unchanged.
            foreach (var rawItem in this)
            {
                if (rawItem.IndexDataType == RawItem.RawItemDataType.Original && rawItem.TriggerIndexs != null)
                {
                    float[] rescaledData = null;
                    if (OriginalMonitor)// true for 1214_0100.
                    {
                        // With OriginalMonitor set, the monitor's own trigger indices are
                        // resampled onto the target grid; otherwise the target grid is used as it
                        // is.
                        CommonMethods.RescalingData(targetIndex, rawItem.TriggerIndexs, out rescaledData);
                        rawItem.IndexDataType = RawItem.RawItemDataType.Processed;
                        rawItem.TriggerIndexs = rescaledData;
                    }
                    else// false for 8164090/5,3rd TLS as monitor.
                    {
                        rawItem.IndexDataType = RawItem.RawItemDataType.Processed;
                        // The same targetIndex array is shared by reference with the caller and
                        // every matching entry, so changing it later affects them all.
                        rawItem.TriggerIndexs = targetIndex;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// モニタインデックス取得
        /// </summary>
        /// <param name="device">No</param>
        /// <param name="count">スイープ回数</param>
        /// <param name="sop">SOP</param>
        /// <param name="rescalingIndex">リスケール後モニタ配列</param>
        /// <returns>0/-30/-1</returns>
        internal int Get_Rescaling_Index(int device, int count, int sop, out float[] rescalingIndex)
        {
            // 条件付き抽出
            var rawItem = this.FirstOrDefault(q => q.Device == device && q.SOP == sop && q.Range == -1 && q.SweepCount == count);

            // リターン
            if (rawItem == null)
            {
                rescalingIndex = null;
                return -30;
            }

            // Still Original (not yet aligned) is reported as -30, the same as a missing entry; -1
            // is left for any other non-Processed state.
            if (rawItem.IndexDataType == RawItem.RawItemDataType.Original || rawItem.TriggerIndexs == null)
            {
                rescalingIndex = null;
                return -30;
            }

            if (rawItem.IndexDataType != RawItem.RawItemDataType.Processed)
            {
                rescalingIndex = null;
                return -1;
            }

            rescalingIndex = rawItem.TriggerIndexs;

            return 0;
        }

        /// <summary>
        /// モニタインデックスセット(TSL Monitor)
        /// </summary>
        /// <param name="targetIndex">目標データ</param>
        /// <returns>0/-30</returns>
        internal int Set_Rescaling_Index_TSLMonitor(float[] targetIndex)
        {
            foreach (var rawItem in this)
            {
                if (rawItem.IndexDataType == RawItem.RawItemDataType.Original && rawItem.TriggerIndexs != null)
                {

                    float[] rescaledData = null;
                    // The resampled indices go to MPMIndexs, while TriggerIndexs takes the target
                    // grid, so both grids stay available to later steps.
                    CommonMethods.RescalingData(targetIndex, rawItem.TriggerIndexs, out rescaledData);
                    rawItem.IndexDataType = RawItem.RawItemDataType.Processed;
                    rawItem.MPMIndexs = rescaledData;
                    rawItem.TriggerIndexs = targetIndex;
                }
            }
            return 0;
        }

        /// <summary>
        /// モニタインデックス取得(TSL Monitor)
        /// </summary>
        /// <param name="device">No</param>
        /// <param name="count">スイープ回数</param>
        /// <param name="sop">SOP</param>
        /// <param name="rescalingIndex">リスケール後モニタ配列</param>
        /// <returns>0/-30/-1</returns>
        internal int Get_Rescaling_Index_TSLMonitor(int device, int count, int sop, out float[] rescalingIndex)
        {
            // 条件付き抽出
            var rawItem = this.FirstOrDefault(q => q.Device == device && q.SOP == sop && q.Range == -1 && q.SweepCount == count);

            // リターン
            if (rawItem == null)
            {
                rescalingIndex = null;
                return -30;
            }

            if (rawItem.IndexDataType == RawItem.RawItemDataType.Original || rawItem.TriggerIndexs == null)
            {
                rescalingIndex = null;
                return -30;
            }

            if (rawItem.IndexDataType != RawItem.RawItemDataType.Processed)
            {
                rescalingIndex = null;
                return -1;
            }

            // MPMIndexs is returned rather than TriggerIndexs, because
            // Set_Rescaling_Index_TSLMonitor stores the resampled grid there.
            rescalingIndex = rawItem.MPMIndexs;

            return 0;
        }

        /// <summary>
        /// モニタ情報があるデバイス番号取得
        /// </summary>
        /// <returns>デバイス番号(-999 : not found)</returns>
        internal int Get_Monitor_MPM_number()
        {
            foreach (var rawItem in this)
            {
                if (rawItem.Monitors != null)
                {
                    // Returns the device of the first entry in insertion order that holds monitor
                    // data; other entries with monitors are ignored.
                    return rawItem.Device;
                }
            }

            // -999 is the not-found value that callers check for; it cannot clash with the -1 or
            // -30 status codes.
            return -999;
        }

        /// <summary>
        /// モニタデータの存在確認
        /// </summary>
        /// <returns>true/false</returns>
        internal bool Exist_Data(int device, int count, int sop)
        {
            // 条件付き抽出
            var rawItem = this.FirstOrDefault(q => q.Device == device && q.SOP == sop && q.Range == -1 && q.SweepCount == count);

            if (rawItem == null)
            {
                return false;
            }

            if (rawItem.Monitors == null)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Cal And Set

        /// <summary>
        /// Monitor のポイントオフセットを計算(PSM00100用)
        /// </summary>
        /// <param name="offset">オフセット</param>
        /// <returns>0/-30</returns>
        public int Cal_MPM_index_offset(double offset)
        {
            // オフセットがない場合は無視
            if (offset == 0)
            {
                // A zero offset returns success before the MonitorUseMPM check, so it never fails
                // even when the offset would not apply.
                return 0;
            }

            // 対象なし
            if (MonitorUseMPM == false)
            {
                return -30;
            }

            // バッファ preallocate
            var buff = new float[0];

            // ポイントオフセットをかける
            foreach (var item in this)
            {
                // 対象のコレクションがあった場合
                if (item.MonitorDataType == RawItem.RawItemDataType.Original && item.Monitors != null)
                {
                    // バッファ確保
                    if (buff.Length != item.Monitors.Length)
                    {
                        // One buffer is reused across entries and resized only when the length
                        // changes, so entries of equal length share one allocation.
                        Array.Resize<float>(ref buff, item.Monitors.Length);
                    }

                    for (int i = 0; i < buff.Length; i++)
                    {
                        if (i == 0)
                        {
                            // The first sample has no predecessor to interpolate from, so it is
                            // copied as it is.
                            buff[i] = item.Monitors[i];
                        }
                        else
                        {
                            // Each sample is interpolated on the line through the previous (x=0)
                            // and current (x=1) samples at x = 1 + offset. For example, with
                            // offset 0.5, previous 2 and current 4, the result is 5.
                            buff[i] = (float)(CommonMethods.Cal_Interpolation(0, item.Monitors[i - 1], 1, item.Monitors[i], 1 + offset));
                        }
                    }
                    // The copy is made back into the existing Monitors array, so callers holding
                    // that array see the shifted values; MonitorDataType stays Original.
                    Array.Copy(buff, item.Monitors, buff.Length);
                }
            }

            return 0;
        }

        /// <summary>
        /// モニタデータリスケール
        /// </summary>
        /// <returns>0</returns>
        public int Set_Rescaling_Monitor()
        {
            // モニタに MPM 使用
            if (MonitorUseMPM)
            {
                return Set_Rescaling_MPM_Monitor();
            }
            else
            {
                return Set_Rescaling_DAQmx_Monitor();
            }
        }

        /// <summary>
        /// モニタデータリスケール(DAQmx)
        /// </summary>
        /// <returns>0</returns>
        private int Set_Rescaling_DAQmx_Monitor()
        {
            // バッファ preallocate
            var buff = new float[0];

            // メモリの最適化
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);

            // Entries qualify only once indices are Processed and monitors are still Original, so
            // Set_Rescaling_Index must run first and each entry is converted only once.
            foreach (var item in this)
            {
                // 目標値が設定されているコレクションがあった場合
                if (item.IndexDataType == RawItem.RawItemDataType.Processed
                    && item.MonitorDataType == RawItem.RawItemDataType.Original
                    && item.TriggerIndexs != null
                    && item.Monitors != null)
                {
                    // バッファ確保
                    if (buff.Length != item.TriggerIndexs.Length)
                    {
                        Array.Resize<float>(ref buff, item.TriggerIndexs.Length);
                    }

                    // リサンプリング
                    CommonMethods.RescalingData(item.TriggerIndexs, item.Monitors, out buff);

                    // リニア＝＞対数変換
                    for (int i = 0; i < buff.Length; i++)
                    {
                        // The conversion to dBm runs after resampling, so interpolation happens on
                        // linear voltages rather than on dB values.
                        buff[i] = CommonMethods.Cal_Voltage_To_dBm(buff[i]);
                    }
            
                    item.MonitorDataType = RawItem.RawItemDataType.Processed;
                    // ToArray gives each entry its own copy, so later reuse of the buffer cannot
                    // overwrite monitors already stored.
                    item.Monitors = buff.ToArray();
            
                }
            }
            return 0;
        }

        /// <summary>
        /// モニタデータリスケール(MPM)
        /// </summary>
        /// <returns>0</returns>
        private int Set_Rescaling_MPM_Monitor()
        {
            // Unlike the DAQmx path, resampled MPM monitors are stored without conversion to dBm.
            foreach (var item in this)
            {
                // 目標値が設定されているコレクションがあった場合
                if (item.IndexDataType == RawItem.RawItemDataType.Processed
                    && item.MonitorDataType == RawItem.RawItemDataType.Original
                    && item.TriggerIndexs != null
                    && item.Monitors != null)// 0.25ms average
                {
                    float[] rescaledMonitors = null;
                    CommonMethods.RescalingData(item.TriggerIndexs, item.Monitors, out rescaledMonitors);

                    item.MonitorDataType = RawItem.RawItemDataType.Processed;
                    item.Monitors = rescaledMonitors;
                }
            }

            // メモリの最適化
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);
            return 0;
        }
        #endregion
    }
}
