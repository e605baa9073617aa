namespace Pegasus.Common.Constants
{
    /// <summary>
    /// Dye concentration units: pmol/µL, µM, mM.
    /// </summary>
    public enum DyeUnitsEnum
    {
        PmolL,
        Um,
        Mm
    }
}
