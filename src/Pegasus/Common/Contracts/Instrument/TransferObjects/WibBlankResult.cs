using Pegasus.Backend.Core.DataObjects;

namespace Pegasus.Common.Contracts.Instrument.TransferObjects
{
    /// <summary>
    /// The WIB result of the blank check.
    /// </summary>
    public class WibBlankResult : WibAnalysisResult
    {
    }
}
