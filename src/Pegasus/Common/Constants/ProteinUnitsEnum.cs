namespace Pegasus.Common.Constants
{
    /// <summary>
    /// Protein concentration units: mg/mL, µg/mL.
    /// </summary>
    public enum ProteinUnitsEnum
    {
        Mg,
        Ug
    }
}
