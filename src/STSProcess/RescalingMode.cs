namespace Cybevel.STSProcess
{
    /// <summary>
    /// Where the monitor data comes from: the DAQ (SPU), a reference MPM module or the TSL monitor.
    /// </summary>
    public enum RescalingMode
    {
        Freerun_SPU,
        Freerun_Referencemodule,
        Freerun_TSLMonitor,
    }
}
