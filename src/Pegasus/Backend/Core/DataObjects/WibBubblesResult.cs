namespace Pegasus.Backend.Core.DataObjects
{
    /// <summary>
    /// The WIB result of the bubbles check.
    /// </summary>
    public class WibBubblesResult : WibAnalysisResult
    {
    }
}
