namespace Cybevel.STSProcess
{
    /// <summary>
    /// Return codes of the data loading and wavelength table methods.
    /// </summary>
    public static class STSDLL
    {
        public const int NO_ERR = 0;
        public const int ERR_BAD_INPUT_PARAMETER = -10;
    }
}
