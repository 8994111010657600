namespace Cybevel.STSProcess
{
    /// <summary>
    /// Power meter module type; selects the range table and merge thresholds.
    /// </summary>
    public enum Module_Type
    {
        MPM_10,
        MPM_211,
        MPM_212,
        MPM_213,
        MPM_215,
        MPM_217,
    }
}
