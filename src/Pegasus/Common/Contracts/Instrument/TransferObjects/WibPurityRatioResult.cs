using Pegasus.Backend.Core.DataObjects;

namespace Pegasus.Common.Contracts.Instrument.TransferObjects
{
    /// <summary>
    /// The WIB result of a purity ratio check (A260/A230 or A260/A280).
    /// </summary>
    public class WibPurityRatioResult : WibAnalysisResult
    {
    }
}
