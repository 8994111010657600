using Cybevel.STSProcess;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Cybevel.Rescaling_Process
{
    /// <summary>
    /// 生データクラス
    /// </summary>
    public class RawData : List<RawItem>
    {
        /// <summary>
        /// データ制御オブジェクト
        /// </summary>
        private readonly object locker = new object();

        /// <summary>
        /// サンプリング周波数 100000Hz
        /// </summary>
        public double SamplingFrequency { get; internal set; } = 100000;

        /// <summary>
        /// 平均化パラメータ 0.25ms
        /// </summary>
        public double AverageTime_ms { get; internal set; } = 0.25;

        /// <summary>
        /// SMEモード
        /// </summary>
        public bool SmeMode { get; internal set; } = false;

        /// <summary>
        /// モニタでMPM使用
        /// </summary>
        public bool MonitorUseMPM { get; internal set; } = false;

        #region Sets And Gets

        /// <summary>
        /// コレクション追加
        /// </summary>
        /// <param name="device">No</param>
        /// <param name="slot">スロット番号</param>
        /// <param name="channel">チャンネル番号</param>
        /// <param name="range">レンジ番号</param>
        /// <param name="sop">SOP</param>
        /// <param name="count">スイープ回数</param>
        /// <param name="powers">パワーデータ配列</param>
        /// <param name="rescaledPowers">リスケール後パワーデータ配列</param>
        /// <returns>0</returns>
        internal int Add(int device, int slot, int channel, int range, int sop, int count, float[] powers, float[] rescaledPowers = null)
        {
            // メモリの最適化
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);

            // An entry is identified by all six keys, so repeated calls for the same sweep
            // overwrite it rather than append.
            // デバイスで抽出
            RawItem temp = this.FirstOrDefault(q => q.Device == device &&
                                      q.Slot == slot &&
                                      q.Channel == channel &&
                                      q.Range == range &&
                                      q.SOP == sop &&
                                      q.SweepCount == count);
            if (temp == null)
            {
                temp = new RawItem()
                {
                    Device = device,
                    Slot = slot,
                    Channel = channel,
                    Range = range,
                    SOP = sop,
                    SweepCount = count,
                };
                // コレクションに追加
                this.Add(temp);
            }

            // 生データがあるときは、そのまま上書き
            if (powers != null)
            {
                // Setting raw powers also resets the index state to Original, which lets
                // Set_Rescaling_Index accept this entry again.
                temp.PowerDataType = RawItem.RawItemDataType.Original;
                temp.IndexDataType = RawItem.RawItemDataType.Original;
                temp.Powers = powers;
            }

            // データ変更があるときは、そのまま上書き
            if (rescaledPowers != null)
            {
                // Rescaled powers override raw powers passed in the same call, and mark the index
                // as Processed.
                temp.PowerDataType = RawItem.RawItemDataType.Processed;
                temp.IndexDataType = RawItem.RawItemDataType.Processed;
                temp.Powers = rescaledPowers;
            }
            // Monitor state is always set to NoData here, because monitors are held in
            // MonitorData.
            temp.MonitorDataType = RawItem.RawItemDataType.NoData;

            return 0;
        }

        /// <summary>
        /// データ取得
        /// </summary>
        /// <param name="device">No</param>
        /// <param name="slot">スロット番号</param>
        /// <param name="channel">チャンネル番号</param>
        /// <param name="range">レンジ番号</param>
        /// <param name="sop">SOP</param>
        /// <param name="rawItem">生データ</param>
        /// <returns></returns>
        internal int Get(int device, int slot, int channel, int range, int sop, out RawItem rawItem)
        {
            // コレクション取得
            rawItem = this.FirstOrDefault(q => q.Device == device &&
               q.Slot == slot &&
               q.Channel == channel &&
               q.SOP == sop &&
                (range < 0 || q.Range == range));

            //　リターン
            if (rawItem == null)
            {
                // A negative range matches any range, and the sweep count is not compared, so the
                // first entry added for the remaining keys is returned.
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// データ削除
        /// </summary>
        /// <param name="device">No</param>
        /// <param name="slot">スロット番号</param>
        /// <param name="channel">チャンネル番号</param>
        /// <param name="range">レンジ番号</param>
        /// <param name="sop">SOP</param>
        /// <returns></returns>
        internal int Remove(int device, int slot, int channel, int range, int sop)
        {
            // 条件付出力 監視用サイクルターン
            if (this.FirstOrDefault(q =>
                        q.Device == device &&
                        q.Slot == slot &&
                        q.Channel == channel &&
                        q.SOP == sop &&
                        (range < 0 || q.Range == range)) == null)
            {
                // With a negative range, RemoveAll deletes every range for the slot, channel and
                // SOP, across all sweep counts.
                return -30;
            }

            // 条件付削除
            this.RemoveAll(q => q.Device == device &&
                           q.Slot == slot &&
                           q.Channel == channel &&
                           q.SOP == sop &&
                           (range < 0 || q.Range == range));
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
        /// パワーインデックス情報 セット
        /// </summary>
        /// <param name="device">No</param>
        /// <param name="slot">スロット番号</param>
        /// <param name="ch">チャンネル番号</param>
        /// <param name="range">レンジ番号</param>
        /// <param name="sop">SOP</param>
        /// <param name="targetIndex">targetIndex</param>
        /// <returns>0:正常完了(命令を受け入れた)/ -30:致命的なエラー発生</returns>
        public int Set_Rescaling_Index(int device, int slot, int ch, int range, int sop, float[] targetIndex)
        {
            // The lock covers only the methods that take it; Add, Get, Remove and
            // Set_Rescaling_Powers do not take it.
            lock (locker)
            {
                // 条件付き抽出
                var rawItem = this.FirstOrDefault(q => q.Device == device
                    && q.Slot == slot
                    && q.Channel == ch
                    && q.SOP == sop
                    && (range < 0 || q.Range == range));

                // パワーデータが存在するか
                if (rawItem == null || rawItem.Powers == null || rawItem.IndexDataType == RawItem.RawItemDataType.Processed)
                {
                    // An entry whose indices are already Processed is refused with -30, so each
                    // entry is aligned only once until Add resets it.
                    return -30;
                }

                // SMEモード時は何もしない、かつMonitorがMPM使用なら何もしない
                if (SmeMode || MonitorUseMPM)
                {
                    // In SME mode or with the MPM monitor, the target grid is stored unchanged and
                    // shared by reference with the caller.
                    rawItem.MPMIndexs = targetIndex;
                    rawItem.IndexDataType = RawItem.RawItemDataType.Processed;
                }
                else
                {
                    // インデックス0起点に変更
                    rawItem.MPMIndexs = Set_Index_Align(targetIndex);
                    rawItem.IndexDataType = RawItem.RawItemDataType.Processed;
                }
            }
            return 0;
        }

        /// <summary>
        /// パワーインデックス情報 セット(TSL Monitor)
        /// </summary>
        /// <param name="device">No</param>
        /// <param name="slot">スロット番号</param>
        /// <param name="ch">チャンネル番号</param>
        /// <param name="range">レンジ番号</param>
        /// <param name="sop">SOP</param>
        /// <param name="targetIndex">targetIndex</param>
        /// <returns>0:正常完了(命令を受け入れた)/ -30:致命的なエラー発生</returns>
        public int Set_Rescaling_Index_TSLMonitor(int device, int slot, int ch, int range, int sop, float[] targetIndex)
        {
            lock (locker)
            {
                // 条件付き抽出
                var rawItem = this.FirstOrDefault(q => q.Device == device
                    && q.Slot == slot
                    && q.Channel == ch
                    && q.SOP == sop
                    && (range < 0 || q.Range == range));

                // パワーデータが存在するか
                if (rawItem == null || rawItem.Powers == null || rawItem.IndexDataType == RawItem.RawItemDataType.Processed)
                {
                    return -30;
                }

                // For the TSL monitor, the target grid is always stored unchanged, without
                // alignment.
                rawItem.MPMIndexs = targetIndex;
                rawItem.IndexDataType = RawItem.RawItemDataType.Processed;
            }
            return 0;
        }

        /// <summary>
        /// インデックス0起点に変更
        /// </summary>
        /// <param name="data">データ</param>
        /// <returns>変更後データ</returns>
        private float[] Set_Index_Align(float[] data)
        {
            // 平均化にかかる時間
            double RecSec = AverageTime_ms / 1000;

            // 同時にサンプリングするポイント数
            double dNumOfIndex = SamplingFrequency * RecSec;

            // 最初のインデックス
            double InitIndex = 0;

            // バッファ
            var buff = new float[data.Length];

            // Indices are shifted so the first one is 0, then divided by the samples per averaging
            // window. For example, 100000 Hz * 0.25 ms = 25 samples, so 50 becomes (50-0)/25 = 2.
            for (int i = 0; i < buff.Length; i++)
            {
                float index = data[i];

                if (i == 0)
                {
                    InitIndex = index;
                }

                double v = (index - InitIndex) / dNumOfIndex;

                buff[i] = (float)v;
            }

            return buff;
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
            // メモリの最適化
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);

            // オフセットがない場合は無視
            if (offset == 0)
            {
                return 0;
            }

            lock (locker)
            {
                // バッファ preallocate
                var buff = new float[0];

                // ポイントオフセットをかける
                foreach (var item in this)
                {
                    // 対象のコレクションがあった場合
                    if (item.PowerDataType == RawItem.RawItemDataType.Original && item.Powers != null)
                    {
                        // バッファ確保
                        if (buff.Length != item.Powers.Length)
                        {
                            // The buffer is reused across entries and resized only when the power
                            // length changes.
                            Array.Resize<float>(ref buff, item.Powers.Length);
                        }

                        for (int i = 0; i < buff.Length; i++)
                        {
                            if (i == 0)
                            {
                                buff[i] = item.Powers[i];
                            }
                            else
                            {
                                // This applies the same interpolation as MonitorData: the line
                                // through the previous (x=0) and current (x=1) samples, evaluated
                                // at x = 1 + offset.
                                buff[i] = (float)(CommonMethods.Cal_Interpolation(0, item.Powers[i - 1], 1, item.Powers[i], 1 + offset));
                            }
                        }
                        // The copy is made back into the existing Powers array, and the state
                        // stays Original so Set_Rescaling_Powers still picks it up.
                        Array.Copy(buff, item.Powers, buff.Length);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// データのリスケール
        /// </summary>
        /// <returns>0</returns>
        public int Set_Rescaling_Powers()
        {
            // メモリの最適化
            CommonMethods.Memory_Zip(Process.GetCurrentProcess().Handle);
            foreach (var item in this)
            {
                float[] rescaledPowers = null;

                // 目標値が設定されているコレクションがあった場合
                if (item.PowerDataType == RawItem.RawItemDataType.Original && item.Powers != null
                    && item.IndexDataType == RawItem.RawItemDataType.Processed && item.MPMIndexs != null)// 0.25ms average
                {
                    // リスケール
                    CommonMethods.RescalingData(item.MPMIndexs, item.Powers, out rescaledPowers);

                    // Marking powers Processed keeps a second call from resampling the same data
                    // again.
                    item.PowerDataType = RawItem.RawItemDataType.Processed;
                    item.Powers = rescaledPowers;
                }
            }
            return 0;
        }

        #endregion
    }

}
