using Pegasus.Backend.Core.DataObjects;

namespace Pegasus.Common.Contracts.Instrument.TransferObjects
{
    /// <summary>
    /// The WIB result of the bubbles check.
    /// </summary>
    public class WibBubblesResult : WibAnalysisResult
    {
    }
}
