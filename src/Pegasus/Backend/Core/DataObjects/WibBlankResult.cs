namespace Pegasus.Backend.Core.DataObjects
{
    /// <summary>
    /// The WIB result of the blank check.
    /// </summary>
    public class WibBlankResult : WibAnalysisResult
    {
    }
}
