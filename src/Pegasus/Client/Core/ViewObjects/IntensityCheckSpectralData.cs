namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// One intensity check spectrum (UV, visible or bias) with its pass/fail result.
    /// </summary>
    public class IntensityCheckSpectralData : SpectralDataInfo
    {
        public string SpectrumType { get; set; }

        /// <summary>
        /// "Pass" or "Fail", or the stored status on the older key layout.
        /// </summary>
        public string PassFailStatus { get; set; }

        public string PassFailDisplayStatus { get; set; }

        public string PassFailMessage { get; set; }
    }
}
