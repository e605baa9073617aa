namespace Pegasus.Common.Constants
{
    /// <summary>
    /// Methods of the protein A205 application.
    /// </summary>
    public enum ProteinA205Type
    {
        None,
        Scopes3To1,
        ScopesNoSubtraction,
        Other
    }
}
