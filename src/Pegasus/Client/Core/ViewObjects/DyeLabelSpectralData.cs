namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// Data of a sample labelled with up to two dyes, measured at an analytical wavelength.
    /// </summary>
    public class DyeLabelSpectralData : SpectralDataInfo
    {
        public Dye Dye1 { get; set; }

        public Dye Dye2 { get; set; }

        public double Dye1Concentration { get; set; }

        public double Dye2Concentration { get; set; }

        public double Dye1Absorbance { get; set; }

        public double Dye2Absorbance { get; set; }

        /// <summary>
        /// The absorbance at the analytical wavelength.
        /// </summary>
        public double AnalysisAbsorbance { get; set; }

        public string AnalysisCorrectionString { get; set; }
    }
}
