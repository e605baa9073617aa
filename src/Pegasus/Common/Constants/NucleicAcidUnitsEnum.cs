namespace Pegasus.Common.Constants
{
    /// <summary>
    /// Nucleic acid concentration units: ng/µL, µg/mL, µg/µL.
    /// </summary>
    public enum NucleicAcidUnitsEnum
    {
        Ng,
        Ugmg,
        Ug
    }
}
