namespace Cybevel.STSProcess
{
    /// <summary>
    /// Selects data by MPM, slot, channel, range, SOP and sweep count.
    /// </summary>
    public struct STSDataStruct
    {
        public int MPMNumber { get; set; }
        public int SlotNumber { get; set; }
        public int ChannelNumber { get; set; }
        public int RangeNumber { get; set; }
        public int SOP { get; set; }
        public int SweepCount { get; set; }
    }

    /// <summary>
    /// Selects merged IL data, which has no range and no sweep count.
    /// </summary>
    public struct STSDataStructForMerge
    {
        public int MPMNumber { get; set; }
        public int SlotNumber { get; set; }
        public int ChannelNumber { get; set; }
        public int SOP { get; set; }
    }

    /// <summary>
    /// Selects data by slot and has no channel field.
    /// </summary>
    public struct STSDataStructForSlot
    {
        public int MPMNumber { get; set; }
        public int SlotNumber { get; set; }
        public int RangeNumber { get; set; }
        public int SOP { get; set; }
        public int SweepCount { get; set; }
    }

    /// <summary>
    /// Monitor lookups use only MPMNumber, SweepCount and SOP; SlotNumber and ChannelNumber are
    /// carried but not read in Rescaling.
    /// </summary>
    public struct STSMonitorStruct
    {
        public int MPMNumber { get; set; }
        public int SlotNumber { get; set; }
        public int ChannelNumber { get; set; }
        public int SOP { get; set; }
        public int SweepCount { get; set; }
    }
}
