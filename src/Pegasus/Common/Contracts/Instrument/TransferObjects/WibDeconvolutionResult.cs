using Pegasus.Backend.Core.DataObjects;

namespace Pegasus.Common.Contracts.Instrument.TransferObjects
{
    /// <summary>
    /// The WIB result of the nucleic acid deconvolution: the pure and contaminant spectra and concentrations.
    /// </summary>
    public class WibDeconvolutionResult : WibAnalysisResult
    {
    }
}
