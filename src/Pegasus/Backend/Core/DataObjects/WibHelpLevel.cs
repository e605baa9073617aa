namespace Pegasus.Backend.Core.DataObjects
{
    /// <summary>
    /// A help level of a WIB result, read from the stored HelpLevels list; the project reads
    /// none of its fields.
    /// </summary>
    public class WibHelpLevel
    {
    }
}
