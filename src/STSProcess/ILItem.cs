/*
 * Plain holder pairing one IL data array with its device, slot, channel, range and SOP.
 */
namespace Cybevel.STSProcess
{
    class ILItem
    {
        public int Device { get; set; }
        public int Slot { get; set; }
        public int Channel { get; set; }
        public int Range { get; set; }
        public int SOP { get; set; }
        public float[] ILData { get; set; }
    }
}
