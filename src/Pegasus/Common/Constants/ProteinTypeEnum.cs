namespace Pegasus.Common.Constants
{
    /// <summary>
    /// Protein types of the protein A280 and proteins and labels applications.
    /// </summary>
    public enum ProteinTypeEnum
    {
        None,
        Protein1,
        Bsa,
        Igg,
        Lysozyme,
        OtherProtein,
        OtherProteinE1
    }
}
