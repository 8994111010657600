namespace Cybevel.STSProcess
{
    /// <summary>
    /// Return codes of the IL calculations. Every error is negative.
    /// </summary>
    public enum ReturnValue
    {
        NORMAL = 0,
        ERROR = -1,
        ERROR_FUNCTION_VALUE = -2,
        ERROR_SWEEPCOUNT_INVALID = -3,
        ERROR_POWER_DATA = -4,
        ERROR_MONITOR_DATA = -5,
        ERROR_REFERENCEDATA_NOTFOUND = -6,
        ERROR_ILCALCUATION_REFPOWER_NOTRANSFORM = -7,
        ERROR_ILCALCUATION_MISMATCH_REF = -8,
        ERROR_ILCALCUATION_REFMONI_NOTRANSFORM = -9,
    }
}
