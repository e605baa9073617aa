namespace Pegasus.Common.Constants
{
    /// <summary>
    /// Sample types of the microarray application.
    /// </summary>
    public enum MicroArrayTypeEnum
    {
        DsDNA,
        Rna,
        SsDNA,
        OligoDNA,
        OligoRNA,
        CustomFactor
    }
}
